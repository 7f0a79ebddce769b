/*
 * A Mode that plays dialogue. Activate locks the player, camera input and enemies, then starts the
 * conversation once BlurPause finishes, or at once if there is none. StartConversation copies
 * pieces into a working list. Each AdvanceConversation either finishes the current typing or runs
 * PieceTransition for the next piece. That coroutine seats the cameras, sets layers, emotes, item
 * and names, then types the text. At the end of the list, or after a long skip hold, TryDeactivate
 * may push a confirmation menu before deactivating. EndConversation then fires a fallback event
 * one frame later unless a confirmation was shown. Update keeps ConversationMenu open exactly
 * while the mode is active.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class ConversationManager : Mode
{
    /// <summary>
    /// Last emote played per side, so an emote is replayed only on change. The reset to None at
    /// start makes the first piece always play, since pieces default to Neutral.
    /// </summary>
    private Conversation.EmoteAnim lastEmote0 = Conversation.EmoteAnim.None;
    private Conversation.EmoteAnim lastEmote1 = Conversation.EmoteAnim.None;

    /// <summary>
    /// Filled in Awake, keyed by profile. Two actors with the same profile leave only the last one
    /// found.
    /// </summary>
    Dictionary<ConversationActorProfile, ConversationActor> actors = new Dictionary<ConversationActorProfile, ConversationActor>();
    ConversationActor actor0;
    ConversationActor actor1;
    public Transform actor0Cam;
    public Transform actor1Cam;
    public Transform itemCam;
    public float skipHoldDuration = 1f;
    private float skipHoldTime = 0f;
    /// <summary>
    /// Fraction of the hold completed, e.g. 0.5 s held with a 1 s duration gives 0.5.
    /// </summary>
    public float skipHoldTimeNormalized { get { return skipHoldTime / skipHoldDuration; } }
    /// <summary>
    /// A fresh press after activation is required, so a button still held from before the
    /// conversation opened doesn't count toward skipping.
    /// </summary>
    private bool skipButtonPressedSinceActivation = false;
    private bool typingDialogue = false;
    private bool skipTypingDialogue = false;

    private ConversationPiece currentPiece;
    /// <summary>
    /// Starts at -1 so the first AdvanceConversation lands on piece 0.
    /// </summary>
    private int pieceIndex;
    List<ConversationPiece> currentConversation = new List<ConversationPiece>();
    GameObject currentItem;

    private Conversation startConvo;

    ConversationMenu uiController;

    MenuManager menuManager;
    PlayerManager pm;
    public UnityEvent conversationEndEventFallback;
    public CameraSimple mainCam;
    EnemyManager em;

    BlurPause blurPause;

    ConfirmationsContainer confirmations;
    /// <summary>
    /// Set once a confirmation menu has been pushed. It suppresses the fallback end event and
    /// ConversationMenu input.
    /// </summary>
    [System.NonSerialized]
    public bool confirmationProcessed = false;

    /// <summary>
    /// True when there is no BlurPause or its transition has finished.
    /// </summary>
    bool blurPauseDone { get { return blurPause == null || blurPause.progress >= 1; } }

    void Awake()
    {
        pm = FindObjectOfType<PlayerManager>();
        ConversationActor[] foundActors = FindObjectsOfType<ConversationActor>();

        foreach (ConversationActor a in foundActors)
        {
            actors[a.profile] = a;
        }

        uiController = FindObjectOfType<ConversationMenu>();
        menuManager = FindObjectOfType<MenuManager>();
        em = FindObjectOfType<EnemyManager>();

        if (uiController != null)
        {
            // Gives the menu its back-reference for advancing and for the skip fill.
            uiController.cm = this;
        }

        blurPause = FindObjectOfType<BlurPause>();
        confirmations = FindObjectOfType<ConfirmationsContainer>();
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    public override void Activate(Object activationData = null)
    {
        base.Activate();

        // Data that isn't a Conversation is ignored, leaving startConvo as it was.
        if (activationData != null && activationData is Conversation)
        {
            startConvo = activationData as Conversation;
        }

        skipHoldTime = 0;
        confirmationProcessed = false;

        if (mainCam != null)
        {
            mainCam.SetInputEnabled(false);
        }

        if (pm != null)
        {
            pm.SetRespawnOverridden(true);
            pm.GetPlayer().onlyInstantRespawn = true;
            pm.GetPlayer().SetMoveLock(true);
        }

        if (em != null)
        {
            em.SetEnemyState(false);
            em.DeactivateAllEnemiesNow();
        }

        if (blurPause != null)
        {
            // Clearing listeners first keeps repeated activations from stacking StartConversation
            // calls.
            blurPause.ActivationEndEvent.RemoveAllListeners();
            blurPause.ActivationEndEvent.AddListener(() => StartConversation(startConvo));
            blurPause.Activate();
        }
        else
        {
            StartConversation(startConvo);
        }
    }

    public override void Deactivate()
    {
        base.Deactivate();

        EndConversation();

        if (blurPause != null)
        {
            blurPause.DeactivationEndEvent.RemoveAllListeners();
            blurPause.DeactivationEndEvent.AddListener(() =>
            {
                if (em != null)
                {
                    em.SetEnemyState(true);
                }
            });
            blurPause.Deactivate();
        }
        else
        {
            if (em != null)
            {
                em.SetEnemyState(true);
            }
        }
    }

    IEnumerator TryDeactivate()
    {
        if (uiController != null)
        {
            // Shown at most once per activation, and only when the key is non-empty and
            // registered.
            if (!confirmationProcessed && !string.IsNullOrEmpty(startConvo.confirmationKey) && confirmations != null && confirmations.confirmations.ContainsKey(startConvo.confirmationKey))
            {
                ConfirmationItem item = confirmations.confirmations[startConvo.confirmationKey];
                uiController.menuManager.PushConfirmationMenu(item.confirmationText, item.positiveEvent, item.negativeEvent);
                confirmationProcessed = true;
            }

            // Waits a frame for the menu push, then until the conversation menu is active again.
            // Update re-pushes it once no ConfirmationMenu is on top.
            yield return null;
            yield return new WaitUntil(() => uiController.active);
        }
        Deactivate();
    }

    private void Update()
    {
        // Pausing or the Steam overlay freezes everything here, including the skip timer.
        if (LevelStateManager.paused || SteamOverlay.OverlayActive)
        {
            return;
        }

        if (uiController != null)
        {
            // Pops the menu when the mode is inactive. Pushes it when the mode is active, the blur
            // has finished, nothing is activating and no confirmation is open.
            if (!active && uiController.active)
            {
                uiController.PopMenu();
            }
            else if (active && !uiController.active && !uiController.activating && blurPauseDone && !(menuManager.GetActiveMenu() is ConfirmationMenu))
            {
                menuManager.PushConversationMenu();
            }
        }

        if (active)
        {
            if (Input.GetButtonDown("Submit") || Input.GetMouseButtonDown(0))
            {
                skipButtonPressedSinceActivation = true;
            }

            if ((Input.GetButton("Submit") || Input.GetMouseButton(0)) && skipButtonPressedSinceActivation)
            {
                skipHoldTime += Time.deltaTime;
            }
            else
            {
                skipHoldTime = 0;
            }

            // After more than skipHoldDuration of continuous holding, typing and transitions are
            // stopped and the conversation is wrapped up.
            if (skipHoldTime > skipHoldDuration)
            {
                skipHoldTime = 0;
                StopAllCoroutines();
                StartCoroutine(TryDeactivate());
            }
        }
        else
        {
            // Reset while inactive so the next activation needs a fresh press.
            skipButtonPressedSinceActivation = false;
        }
    }

    public void StartConversation(Conversation convo)
    {
        // The three conversation cameras render only between StartConversation and
        // EndConversation.
        actor0Cam.GetComponent<Camera>().enabled = true;
        actor1Cam.GetComponent<Camera>().enabled = true;
        itemCam.GetComponent<Camera>().enabled = true;

        menuManager.PushConversationMenu();

        pieceIndex = -1;
        lastEmote0 = Conversation.EmoteAnim.None;
        lastEmote1 = Conversation.EmoteAnim.None;

        // Drops earlier pieces. Clearing typingDialogue ensures the first AdvanceConversation
        // moves to a piece instead of counting as a typing skip.
        currentConversation.Clear();
        typingDialogue = false;

        AppendConversation(convo);
        AdvanceConversation();
     }

    public void EndConversation()
    {
        actor0Cam.GetComponent<Camera>().enabled = false;
        actor1Cam.GetComponent<Camera>().enabled = false;
        itemCam.GetComponent<Camera>().enabled = false;

        // Resets every known actor, not only the current participants.
        foreach (ConversationActor actor in actors.Values)
        {
            actor.GetComponent<CharacterAnimation>().EmoteAnimationEnd();
            actor.GetComponent<CharacterAnimation>().StopTalking();

            F.TryResetRendererLayers(actor.gameObject);
        }

        if (currentItem != null)
        {
            Destroy(currentItem);
        }

        StopAllCoroutines();
        // Cancels typing or pending deactivation before scheduling the end event.
        StartCoroutine(ConversationEndDelay());
    }

    IEnumerator ConversationEndDelay()
    {
        yield return null;
        // Skipped when a confirmation menu was pushed during this activation.
        if (!confirmationProcessed)
        {
            conversationEndEventFallback.Invoke();
        }
    }

    public void AppendConversation(Conversation convo)
     {
         currentConversation.AddRange(convo.pieces);
     }

     /// <summary>
     /// Inserted pieces play only if pieceIndex hasn't passed them. For example, at index 2 of
     /// [a,b,c,d], inserting three pieces gives [x,y,z,a,b,c,d], and the next advance plays a.
     /// </summary>
     public void AppendConversationAtStart(Conversation convo)
     {
         currentConversation.InsertRange(0, convo.pieces);
     }

     public void AdvanceConversation()
     {
         // The first press while text is typing reveals it fully; the next press advances.
         if (typingDialogue && !skipTypingDialogue)
         {
             skipTypingDialogue = true;
         }
         else
         {
             pieceIndex++;
             if (pieceIndex < currentConversation.Count)
             {
                 currentPiece = currentConversation[pieceIndex];

                 StopAllCoroutines();
                 StartCoroutine(PieceTransition());
             }
             else
             {
                 StopAllCoroutines();
                 // Past the last piece, the conversation heads to deactivation.
                 StartCoroutine(TryDeactivate());
             }
         }
     }

    IEnumerator PieceTransition()
    {
        ConversationActor prevActor0 = actor0;
        ConversationActor prevActor1 = actor1;

        // Each piece's profiles must match an actor found in Awake, because the dictionary indexer
        // throws otherwise.
        actor0 = actors[currentPiece.actor0];
        actor1 = actors[currentPiece.actor1];

        if (prevActor0 != null)
        {
            // The previous actors' layers are reset before reassigning, so an actor that switches
            // sides ends up on the right layer.
            F.TryResetRendererLayers(prevActor0.gameObject);
        }

        if (prevActor1 != null)
        {
            F.TryResetRendererLayers(prevActor1.gameObject);
        }

        if (actor0 != prevActor0)
        {
            // The left camera sits exactly on the actor's camSetup.
            actor0Cam.SetParent(actor0.camSetup, false);
            actor0Cam.localPosition = Vector3.zero;
            actor0Cam.localRotation = Quaternion.identity;
        }

        F.TryChangeRendererLayers(actor0.gameObject, LayerInfo.conversationParticipantLeftLayer);

        if (actor1 != prevActor1)
        {
            // The right camera mirrors camSetup across its parent's x axis. A camSetup at local
            // (0.5, 1.6, 2) puts the camera at (-0.5, 1.6, 2) in parent space, and the forward x
            // is negated the same way.
            actor1Cam.SetParent(actor1.camSetup, false);
            Vector3 localPos = actor1Cam.parent.localPosition;
            actor1Cam.position = actor1Cam.parent.parent.TransformPoint(-localPos.x, localPos.y, localPos.z);
            Vector3 localForward = actor1Cam.parent.localRotation * Vector3.forward;
            actor1Cam.rotation = Quaternion.LookRotation(actor1Cam.parent.parent.TransformDirection(-localForward.x, localForward.y, localForward.z), actor1Cam.parent.rotation * Vector3.up);
        }

        F.TryChangeRendererLayers(actor1.gameObject, LayerInfo.conversationParticipantRightLayer);

        if (lastEmote0 != currentPiece.emote0)
        {
            actor0.GetComponent<CharacterAnimation>().PlayEmote(Conversation.EmoteToAnimation(currentPiece.emote0));
            lastEmote0 = currentPiece.emote0;
        }

        if (lastEmote1 != currentPiece.emote1)
        {
            actor1.GetComponent<CharacterAnimation>().PlayEmote(Conversation.EmoteToAnimation(currentPiece.emote1));
            lastEmote1 = currentPiece.emote1;
        }

        if (currentItem != null)
        {
            Destroy(currentItem);
        }

        if (currentPiece.item != null)
        {
            currentItem = Instantiate(currentPiece.item, itemCam);
            // The item is placed 10 units in front of the item camera.
            currentItem.transform.localPosition = Vector3.forward * 10;
            currentItem.transform.localRotation = Quaternion.identity;

            F.TryChangeRendererLayers(currentItem, LayerInfo.conversationItemLayer);
        }

        if (uiController != null)
        {
            uiController.actorName0.text = actor0.profile.actorName;
            uiController.actorName1.text = actor1.profile.actorName;

            // Speaker 0 is the left actor; any other value means the right one.
            if (currentPiece.speaker == 0)
            {
                uiController.actorName0.enabled = true;
                uiController.actorName1.enabled = false;

                // A silent piece still types its text but doesn't animate talking.
                if (!currentPiece.silent)
                {
                    actor0.GetComponent<CharacterAnimation>().StartTalking();
                }
            }
            else
            {
                uiController.actorName0.enabled = false;
                uiController.actorName1.enabled = true;

                if (!currentPiece.silent)
                {
                    actor1.GetComponent<CharacterAnimation>().StartTalking();
                }
            }

            int dialogueProgress = 0;
            skipTypingDialogue = false;
            typingDialogue = true;
            // Reveals one character per 0.02 s. A 5-character line shows lengths 0 to 5 over six
            // steps. A skip jumps straight to the full text and exits after that step.
            YieldInstruction dialogueTypeTime = new WaitForSeconds(0.02f);
            while (dialogueProgress <= currentPiece.dialogue.Length)
            {
                if (skipTypingDialogue)
                {
                    dialogueProgress = currentPiece.dialogue.Length;
                }

                // The Min keeps Substring in range after a skip pushes progress to Length.
                uiController.dialogue.text = currentPiece.dialogue.Substring(0, Mathf.Min(dialogueProgress, currentPiece.dialogue.Length));
                dialogueProgress++;
                yield return dialogueTypeTime;
            }

            typingDialogue = false;

            if (currentPiece.speaker == 0)
            {
                actor0.GetComponent<CharacterAnimation>().StopTalking();
            }
            else
            {
                actor1.GetComponent<CharacterAnimation>().StopTalking();
            }
        }

        yield return null;
     }
}
