/*
 * Shows a "talk" prompt above this object while the player is within radius during unpaused
 * MainGameplay with the overlay closed. On the interact press, it fires interactEvent once. The
 * prompt canvas is turned to match the main camera's rotation every frame. The prompt text is
 * rebuilt from the bound keys of the "Interact" action each frame. When no such action exists, the
 * button check falls back to InputSimple.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Interactable : MonoBehaviour
{
    private Transform tr;

    public UnityEvent interactEvent;

    public float radius = 3f;

    private InputManager im;
    private InputAction interactAction;

    private PlayerManager pm;
    private ModeManager mm;
    public GameObject interactCanvas;
    private Text interactText;
    private Transform mainCam;

    private void Awake()
    {
        tr = transform;
        // The InputManager must already exist as a persistent component, and a main camera must
        // exist when Awake runs.
        im = PersistentManager.GetPersistentComponent<InputManager>();
        interactAction = im.GetInputActionClamped("Interact");
        pm = FindObjectOfType<PlayerManager>();
        mm = FindObjectOfType<ModeManager>();
        interactText = interactCanvas.GetComponentInChildren<Text>();
        mainCam = Camera.main.transform;
    }

    private bool GetInteractButtonDown()
    {
        // A missing clamped action falls back to InputSimple for reading the button.
        return interactAction == null ? InputSimple.GetInteractButtonDown() : interactAction.GetInputDown();
    }

    private void Update()
    {
        // Every condition must hold for the prompt to show; if any of them fails, the else branch
        // hides the canvas.
        if (!LevelStateManager.paused && !SteamOverlay.OverlayActive &&
            mm != null && mm.currentMode is MainGameplay &&
            pm != null && pm.GetPlayer() != null && Vector3.Distance(pm.GetPlayer().rb.position, tr.position) <= radius)
        {
            if (!interactCanvas.activeSelf)
            {
                interactCanvas.SetActive(true);
            }

            interactCanvas.transform.rotation = mainCam.rotation;

            if (interactAction != null)
            {
                // Both binding strings are read through InputActionClamped, the type the action
                // was fetched as in Awake.
                string primaryText = (interactAction as InputActionClamped).ToStringPrimary();
                string secondaryText = (interactAction as InputActionClamped).ToStringSecondary();
                // When both bindings read the same, the key is shown only once.
                if (primaryText != secondaryText)
                {
                    interactText.text = "Push <b>" + primaryText + "</b> or <b>" + secondaryText + "</b> to talk";
                }
                else
                {
                    interactText.text = "Push <b>" + primaryText + "</b> to talk";
                }
            }

            if (GetInteractButtonDown() &&
                pm.GetPlayer() != null && pm.GetPlayer().canInteract)
            {
                interactEvent.Invoke();
                // Disabling the component stops Update, so the event cannot fire again until the
                // component is re-enabled.
                enabled = false;
            }
        }
        else if (interactCanvas.activeSelf)
        {
            interactCanvas.SetActive(false);
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
