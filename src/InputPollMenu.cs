using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu for changing an input setting. Polls for any button press of the user's choosing.
/// </summary>
public class InputPollMenu : Menu
{
    // Currently polling for secondary key or not (primary)
    private bool pollingSecondary = false;

    public Text message;

    private string inputName;

    /// <summary>
    /// Get which input we are polling for.
    /// </summary>
    public override void Activate()
    {
        base.Activate();
        if (menuManager != null)
        {
            // Activation data holds the input name and the primary/secondary flag set by
            // ControlsMenu.
            inputName = menuManager.GetMenuActivationData().stringData;
            pollingSecondary = menuManager.GetMenuActivationData().boolData;
        }

        message.text = "Press a button for: <b>" + inputName + "</b>\nOr press <i>Esc</i> to remove the input setting";
    }

    public override void PopMenu()
    {
        if (menuManager != null)
        {
            // False tells ControlsMenu to refresh labels rather than reset all settings.
            menuManager.SetMenuReturnData(new MenuData(false));
        }

        base.PopMenu();
    }

    protected override void OnActivationEnd()
    {
        base.OnActivationEnd();

        var input = PersistentManager.GetPersistentComponent<InputManager>();
        if (input != null) {
            if (pollingSecondary) {
                // The InputManager calls back when a binding is captured, closing this menu.
                input.PollSecondaryAction(inputName, () => PopMenu());
            }
            else {
                input.PollPrimaryAction(inputName, () => PopMenu());
            }
        }
    }

}
