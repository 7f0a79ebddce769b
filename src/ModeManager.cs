/*
 * Switches the active gameplay Mode, either behind a black fade or at once. A teleport target and
 * activation data can be staged through the setters before a switch. Both are used by the next
 * activation and then cleared. The execution order value of 100 makes this component's Awake run
 * after scripts with the default order of 0.
 */
using UnityEngine;

[DefaultExecutionOrder(100)]
public class ModeManager : MonoBehaviour
{
    [System.NonSerialized]
    public Mode currentMode;

    private BlackFadeTransition fadeTransition;
    private ObjectTeleporter teleporter;

    private TeleportSetup activeTeleport = null;

    /// <summary>
    /// Held until the next DoActivation, which passes it to the mode and then sets it back to null.
    /// </summary>
    private Object activationData = null;

    public Events.ModeEvent modeChangeEvent;

    private void Awake()
    {
        currentMode = GetComponent<MainGameplay>();

        fadeTransition = FindObjectOfType<BlackFadeTransition>();
        teleporter = FindObjectOfType<ObjectTeleporter>();
    }

    // Public-facing function to call
    public void ActivateMode(Mode mode)
    {
        // Asking for the current mode does nothing, so any staged teleport and activation data
        // wait for a later switch.
        if (mode == currentMode) return;
        
        if (fadeTransition != null)
        {
            // The actual switch runs in the callback that Transition is given, not right away.
            fadeTransition.Transition(() => DoActivation(mode));
        }
        else
        {
            DoActivation(mode);
        }
    }

    public void ActivateModeWithoutTransition(Mode mode)
    {
        if (mode == currentMode) return;

        DoActivation(mode);
    }

    private void DoActivation(Mode mode)
    {
        if(currentMode != null && currentMode.active)
        {
            currentMode.Deactivate();
        }

        // Teleport before activation to handle TimeAttack mode initial model spawn
        if(teleporter != null && activeTeleport != null)
        {
            teleporter.TeleportObjects(activeTeleport);
            SetActiveTeleport(null);
        }

        // Do activation
        currentMode = mode;
        // The data is set on the mode before Activate runs, so the mode can read it both from the
        // argument and from the field.
        currentMode.activationData = activationData;
        currentMode.Activate(activationData);
        activationData = null;
        
        modeChangeEvent.Invoke(mode);
    }

    public void SetActiveTeleport(TeleportSetup teleport)
    {
        activeTeleport = teleport;
    }

    public void SetActivationData(Object data)
    {
        activationData = data;
    }
}
