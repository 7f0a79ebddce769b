/*
 * Menu showing speaker names, typed dialogue and the skip-hold fill. Clicks are forwarded to
 * ConversationManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConversationMenu : Menu
{
    public Text actorName0;
    public Text actorName1;
    public Text dialogue;
    public Image skipFiller;

    [System.NonSerialized]
    public ConversationManager cm;

    public override void Activate()
    {
        base.Activate();

        skipFiller.fillAmount = 0;
    }

    protected override void Update()
    {
        base.Update();

        // Input is ignored once a confirmation has been pushed, and while the menu is
        // transitioning.
        if (cGroup.interactable && cm != null && !cm.confirmationProcessed)
        {
            if ((Input.GetButtonDown("Submit") || Input.GetMouseButtonDown(0)) && !activating && !deactivating)
            {
                cm.AdvanceConversation();
            }

            // The fill stays hidden until a quarter of the hold, e.g. 0.25 s of a 1 s duration, so
            // short advance presses don't show it.
            skipFiller.enabled = cm.skipHoldTimeNormalized > 0.25f;
            skipFiller.fillAmount = cm.skipHoldTimeNormalized;
        }
    }
}
