/*
 * Binds the controls menu's UI to InputManager. On Start, and whenever a submenu returns, it
 * copies each action's bindings and the static camera and dead-zone settings into texts, toggles
 * and sliders. Its setters write changes straight back to those static fields. Binding buttons are
 * rewired on each return so they push either InputPollMenu or Input2DMenu, with the action name
 * and a primary/secondary flag as activation data. A true boolean in the return data resets all
 * input settings first, and settings are saved through InputManager only when this menu pops.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class MenuInputItem {
    public string inputName;
    public Text primary;
    public Text secondary;
    public Button primaryButton;
    public Button secondaryButton;
    public bool is2D;
}

/// <summary>
/// Menu for changing various control settings.
/// </summary>
public class ControlsMenu : Menu {

    public MenuInputItem[] inputs;

    public InputPollMenu pollMenu;
    public Input2DMenu pollMenu2D;

    public Toggle camForwardGrappleToggle;

    public Toggle camAutoRotateToggle;
    public Toggle cameraZoomScrollWheelToggle;

    public Toggle invertCameraXToggle;
    public Toggle invertCameraYToggle;

    public Slider cameraMouseSensitivitySlider;
    public Slider cameraStickSensitivitySlider;

    public Slider cameraZoomSpeedMouseSlider;
    public Slider cameraZoomSpeedGamepadSlider;

    public Slider inputDeadZoneSlider;

    private void Start()
    {
        UpdateControls();
    }

    /// <summary>
    /// Without an InputManager the binding labels keep their old text, but the toggles and sliders
    /// are still filled from the static fields. If a name matches both a regular and a 2D action,
    /// the 2D strings are written last and win.
    /// </summary>
    private void UpdateControls()
    {
        var input = PersistentManager.GetPersistentComponent<InputManager>();
        if (input != null) {
            for (int i = 0; i < inputs.Length; i++) {
                var action = input.FindAction(inputs[i].inputName);
                if (action != null) {
                    inputs[i].primary.text = action.ToStringPrimary();
                    inputs[i].secondary.text = action.ToStringSecondary();
                }
                var action2D = input.FindAction2D(inputs[i].inputName);
                if (action2D != null) {
                    inputs[i].primary.text = action2D.ToStringPrimary();
                    inputs[i].secondary.text = action2D.ToStringSecondary();
                }
            }
        }

        // Assigning isOn and value raises each control's change event, so any setter hooked to it
        // receives the same value back.
        camForwardGrappleToggle.isOn = InputManager.camForwardGrapple;

        camAutoRotateToggle.isOn = InputManager.camAutoRotateEnabled;
        cameraZoomScrollWheelToggle.isOn = InputManager.cameraZoomScrollWheel;

        invertCameraXToggle.isOn = InputManager.invertCameraX;
        invertCameraYToggle.isOn = InputManager.invertCameraY;

        cameraMouseSensitivitySlider.value = InputManager.cameraMouseSensitivity;
        cameraStickSensitivitySlider.value = InputManager.cameraStickSensitivity;

        cameraZoomSpeedMouseSlider.value = InputManager.cameraZoomSpeedMouse;
        cameraZoomSpeedGamepadSlider.value = InputManager.cameraZoomSpeedGamepad;

        inputDeadZoneSlider.value = InputManager.inputDeadZone;
    }

    private void ResetControls()
    {
        var input = PersistentManager.GetPersistentComponent<InputManager>();
        if (input != null)
        {
            // ResetSettings runs before the refresh so the UI shows the defaults; with no
            // InputManager nothing changes.
            input.ResetSettings();
            UpdateControls();
        }
    }

    protected override void OnActivationEnd()
    {
        base.OnActivationEnd();

        // Update controls data from new menu return value
        if (menuManager != null)
        {
            // The submenu that just returned decides the refresh: InputPollMenu returns false,
            // which only reloads the labels, while a true value resets every input setting first.
            if (menuManager.GetMenuReturnData().boolData)
            {
                ResetControls();
            }
            else
            {
                UpdateControls();
            }

            // Listeners are added on every activation end, after the earlier ones are removed, so
            // each button keeps one listener however often a submenu returns.
            if (pollMenu != null && pollMenu2D != null)
            {
                for (int i = 0; i < inputs.Length; i++)
                {
                    inputs[i].primaryButton.onClick.RemoveAllListeners();
                    inputs[i].secondaryButton.onClick.RemoveAllListeners();
                    if (!inputs[i].is2D)
                    {
                        // Copying the name into a local declared inside the loop body gives each
                        // lambda its own value; capturing i instead would read the shared loop
                        // counter, equal to inputs.Length by click time, and index past the array.
                        string name = inputs[i].inputName;
                        inputs[i].primaryButton.onClick.AddListener(() => PushInputPollMenu(pollMenu, name, false));
                        inputs[i].secondaryButton.onClick.AddListener(() => PushInputPollMenu(pollMenu, name, true));
                    }
                    else
                    {
                        string name = inputs[i].inputName;
                        inputs[i].primaryButton.onClick.AddListener(() => PushInput2DMenu(pollMenu2D, name, false));
                        inputs[i].secondaryButton.onClick.AddListener(() => PushInput2DMenu(pollMenu2D, name, true));
                    }
                }
            }
        }
    }

    public override void PushMenu(Menu menu)
    {
        if (menuManager != null) {
            if (menu is ConfirmationMenu) {
                // The message is stored before base.PushMenu so it is in place when the
                // confirmation menu activates and reads it.
                menuManager.SetMenuActivationData(new MenuData("Are you sure you want to reset all input settings to their default values?"));
            }
        }

        base.PushMenu(menu);
    }

    /// <summary>
    /// Push given input menu onto menu stack.
    /// </summary>
    /// <param name="inputName"> Name of input being polled for. </param>
    public void PushInputPollMenu(Menu menu, string inputName, bool pollSecondary)
    {
        if (menuManager != null)
        {
            if (menu is InputPollMenu)
            {
                // InputPollMenu.Activate reads stringData as the action name and boolData as the
                // secondary flag.
                menuManager.SetMenuActivationData(new MenuData(inputName, pollSecondary));
            }
        }

        // base.PushMenu is called directly, bypassing this class's override and its confirmation
        // message.
        base.PushMenu(menu);
    }

    /// <summary>
    /// Push given 2D input menu onto menu stack.
    /// </summary>
    /// <param name="inputName"> Name of 2D input being polled for. </param>
    public void PushInput2DMenu(Menu menu, string inputName, bool pollSecondary)
    {
        if (menuManager != null)
        {
            if (menu is Input2DMenu)
            {
                menuManager.SetMenuActivationData(new MenuData(inputName, pollSecondary));
            }
        }

        base.PushMenu(menu);

    }

    public override void PopMenu()
    {
        var input = PersistentManager.GetPersistentComponent<InputManager>();
        if (input != null)
        {
            // The setters only change static InputManager fields; this save on closing is the only
            // place in this menu where they are persisted.
            input.SaveSettings();
        }

        base.PopMenu();
    }

    /// <summary>
    /// Each setter takes effect immediately, with no range check here.
    /// </summary>
    public void SetCamForwardGrapple(bool val)
    {
        InputManager.camForwardGrapple = val;
    }

    public void SetCamAutoRotate(bool val)
    {
        InputManager.camAutoRotateEnabled = val;
    }

    public void SetCameraZoomScrollWheel(bool val)
    {
        InputManager.cameraZoomScrollWheel = val;
    }

    public void SetInvertCameraX(bool val)
    {
        InputManager.invertCameraX = val;
    }

    public void SetInvertCameraY(bool val)
    {
        InputManager.invertCameraY = val;
    }
     
    public void SetCameraMouseSensitivity(float val)
    {
        InputManager.cameraMouseSensitivity = val;
    }

    public void SetCameraStickSensitivity(float val)
    {
        InputManager.cameraStickSensitivity = val;
    }

    public void SetCameraZoomSpeedMouse(float val)
    {
        InputManager.cameraZoomSpeedMouse = val;
    }

    public void SetCameraZoomSpeedGamepad(float val)
    {
        InputManager.cameraZoomSpeedGamepad = val;
    }

    public void SetInputDeadZone(float val)
    {
        InputManager.inputDeadZone = val;
    }

}
