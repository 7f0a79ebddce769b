/*
 * Rebinds one 2D input, named in the activation data, as its primary or secondary binding. The
 * player can pick an axis option through SetInput, or start a four-key sequence that records
 * right, left, up and down in turn before SetKeyInput stores them with the axis set to None.
 * Pressing Escape instead makes EscapeCheck call SetInput(0). Every path ends in PopMenu, which
 * stops the running coroutines and sets the return data.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu for changing a 2D input setting. Polls for any button press of the user's choosing.
/// </summary>
public class Input2DMenu : Menu {
    // Currently polling for secondary key or not (primary)
    private bool pollingSecondary = false;

    public Text message;

    private string inputName;

    private KeyCode right;
    private KeyCode left;
    private KeyCode up;
    private KeyCode down;

    public GameObject inputPanel;
    public Text keyText;

    /// <summary>
    /// Get which input we are polling for.
    /// </summary>
    public override void Activate()
    {
        // The panel and key text are reset here because an earlier key sequence may have left the
        // panel hidden.
        if (inputPanel != null) {
            inputPanel.SetActive(true);
        }
        if (keyText != null) {
            keyText.gameObject.SetActive(false);
        }

        base.Activate();
        if (menuManager != null)
        {
            // Read after base.Activate; without a menuManager the name and flag from the previous
            // activation remain.
            inputName = menuManager.GetMenuActivationData().stringData;
            pollingSecondary = menuManager.GetMenuActivationData().boolData;
        }

        message.text = "Select an input option for: <b>" + inputName + "</b>\nOr press <i>Esc</i> to remove the input setting";
    }

    protected override void OnActivationEnd()
    {
        base.OnActivationEnd();

        // Escape is watched only after activation ends, and the watch lasts until PopMenu stops
        // it.
        StartCoroutine(EscapeCheck());
    }

    public override void PopMenu()
    {
        // Stopping coroutines first keeps EscapeCheck or an unfinished key sequence from calling
        // SetInput or SetKeyInput after the menu has closed.
        StopAllCoroutines();
        if (menuManager != null)
        {
            menuManager.SetMenuReturnData(new MenuData());
        }

        base.PopMenu();
    }


    /// <summary>
    /// Set input to given designated value.
    /// </summary>
    /// <param name="i"> Input value to set. </param>
    public void SetInput(int i)
    {
        var input = PersistentManager.GetPersistentComponent<InputManager>();
        if (input != null)
        {
            if (pollingSecondary)
            {
                input.SetSecondaryAction2D(inputName, (InputManager.Input2D)i);
                // Value 0, which the Escape path also sends, additionally clears the four
                // direction keys.
                if (i == 0) {
                    input.SetSecondaryAction2DKeys(inputName, KeyCode.None, KeyCode.None, KeyCode.None, KeyCode.None);
                }
            }
            else
            {
                input.SetPrimaryAction2D(inputName, (InputManager.Input2D)i);
                if (i == 0) {
                    input.SetPrimaryAction2DKeys(inputName, KeyCode.None, KeyCode.None, KeyCode.None, KeyCode.None);
                }
            }
        }

        PopMenu();
    }

    public void SetKeyInput()
    {
        var input = PersistentManager.GetPersistentComponent<InputManager>();
        if (input != null) {
            if (pollingSecondary) {
                input.SetSecondaryAction2D(inputName, InputManager.Input2D.None);
                // The axis is set to None so the four keys, passed as right, left, up, down,
                // become the binding's source.
                input.SetSecondaryAction2DKeys(inputName, right, left, up, down);
            }
            else {
                input.SetPrimaryAction2D(inputName, InputManager.Input2D.None);
                input.SetPrimaryAction2DKeys(inputName, right, left, up, down);
            }
        }

        PopMenu();
    }

    /// <summary>
    /// Waits for escape and removes the input setting when it is pressed.
    /// </summary>
    private IEnumerator EscapeCheck()
    {
        // Wait until escape (to remove key bind) is pressed
        yield return new WaitWhile(() => !Input.GetKey(KeyCode.Escape));
        SetInput(0);
    }

    public void StartKeyPollSequence()
    {
        if (inputPanel != null) {
            inputPanel.SetActive(false);
        }
        if (keyText != null) {
            keyText.gameObject.SetActive(true);
        }
        // Keys start as None so the progress text shows unset directions, e.g. (D, None, None,
        // None) after the first key.
        right = left = up = down = KeyCode.None;
        StartCoroutine(KeyPollSequence());
    }

    private IEnumerator KeyPollSequence()
    {
        UpdateKeyText("Right");
        // WaitForSecondsRealtime ignores Time.timeScale, so the delay also passes at a time scale
        // of zero.
        yield return new WaitForSecondsRealtime(0.1f);  // Short delay for releasing key
        bool set = false;
        // Each loop polls once per frame and moves on only when PollKey returns something other
        // than None; the four loops differ only in label and target field.
        while (!set) {
            KeyCode kc = InputManager.PollKey();
            if (kc != KeyCode.None) {
                right = kc;
                set = true;
            }
            yield return null;
        }
        UpdateKeyText("Left");
        set = false;
        while (!set) {
            KeyCode kc = InputManager.PollKey();
            if (kc != KeyCode.None) {
                left = kc;
                set = true;
            }
            yield return null;
        }
        UpdateKeyText("Up");
        set = false;
        while (!set) {
            KeyCode kc = InputManager.PollKey();
            if (kc != KeyCode.None) {
                up = kc;
                set = true;
            }
            yield return null;
        }
        UpdateKeyText("Down");
        set = false;
        while (!set) {
            KeyCode kc = InputManager.PollKey();
            if (kc != KeyCode.None) {
                down = kc;
                set = true;
            }
            yield return null;
        }
        // Reached only after all four keys are set; the PopMenu inside SetKeyInput stops this
        // coroutine.
        SetKeyInput();
    }

    private void UpdateKeyText(string direction)
    {
        if (keyText != null) {
            keyText.gameObject.SetActive(true);
            // The brackets list keys in the order right, left, up, down, matching SetKeyInput's
            // arguments.
            keyText.text = "Press any key for: <b>" + direction + "</b>\n<i>(" + right + ", " + left + ", " + up + ", " + down + ")</i>";
        }
    }

}
