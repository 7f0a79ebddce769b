using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// confirmation menu sends back events
/// </summary>
public class ConfirmationMenu : Menu
{
    /// <summary>
    /// Message to check with the player (can have rich text markup
    /// </summary>
    public Text message;

    /// <summary>
    /// behaviors for positive and negative confirmation
    /// </summary>
    private UnityEvent positiveEvent, negativeEvent;

    /// <summary>
    /// sets the confirm back to false when we start
    /// </summary>
    private bool confirmValue = false;

    /// <summary>
    /// prepare to do as the previous menu wants to do by storing the given event behaviors
    /// </summary>
    public override void Activate()
    {
        // The base runs first, then the data is read from menuManager.
        base.Activate();
        confirmValue = false;
        // retrieve the string we want from confirmation
        if (menuManager != null)
        {
            MenuData data = menuManager.GetMenuActivationData();
            message.text = data.stringData;
            // Events are replaced only when menuManager exists; otherwise the previous events are
            // kept.
            positiveEvent = data.positiveEvent;
            negativeEvent = data.negativeEvent;
        }
    }

    /// <summary>
    /// just before we leave, send the warning to the next menu
    /// </summary>
    public override void PopMenu()
    {
        // set data
        if (menuManager != null)
        {
            // Return data is set before the events run and before the menu pops, so listeners can
            // read it.
            menuManager.SetMenuReturnData(new MenuData(confirmValue));
        }
        if (confirmValue)
        {
            // Null events are skipped.
            positiveEvent?.Invoke(); // determine what to do by event
        }
        else
        {
            negativeEvent?.Invoke();
        }
        base.PopMenu();
    }

    /// <summary>
    /// set the value we want the menu to return (confirm or not)
    /// </summary>
    /// <param name="b">confirm or no</param>
    public void SetConfirmValue(bool b)
    {
        // Only stores the choice; callers must call PopMenu to act on it.
        confirmValue = b;
    }
}
