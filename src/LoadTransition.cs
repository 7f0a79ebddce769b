using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Plays a spinning, scaling mask over a black overlay to enter or leave a scene; progress is
/// static so it carries across scenes.
/// </summary>
public class LoadTransition : MonoBehaviour {

    // Transition progress gained per second
    public float transitionRate = 1f;
    public float spinAmountIn = 1000f;
    public float spinAmountOut = 1000f;
    public float maskScaleMax = 1f;
    public Transform black;
    public Transform mask;
    public GameObject cam;

    // Willl work in all future scenes
    public static float transitionProgress = 0f;
    // Currently transitioning between scenes
    public static bool transitioning = false;

    private bool willLoad = true;

    public bool transitionInOnAwake = false;
    public UnityEvent outEndEvent;
    public UnityEvent outEndEventNoLoad;

    public UnityEvent beganTransitionIn;
    public UnityEvent beganTransitionOut;

    public UnityEvent endedTransitionIn;
    public UnityEvent endedTransitionOut;

    private bool queuedOut = false;
    private bool queuedLoad = false;

    /// <summary>
    /// Determines if this script should transition scenes when spawning.
    /// </summary>
    private void Awake()
    {
        if (transitionInOnAwake) {
            TransitionIn();
        }
    }

    /// <summary>
    /// Whether or not we are transitioning.
    /// </summary>
    /// <returns> Currently transitioning. </returns>
    public bool IsTransitioning()
    {
        return transitioning;
    }

    /// <summary>
    /// Do the transition into the scene.
    /// </summary>
    public void TransitionIn()
    {
        // A transition in requested while another runs is dropped, not queued.
        if (!transitioning) {
            StartCoroutine(TransitionInCycle());
        }
    }

    /// <summary>
    /// Do the transition out of the scene.
    /// </summary>
    public void TransitionOut(bool loading)
    {
        // willLoad is set even when queued; the queued load flag is replayed when the running
        // transition in ends.
        willLoad = loading;
        if (!transitioning) {
            StartCoroutine(TransitionOutCycle());
        }
        else {
            queuedOut = true;
            queuedLoad = loading;
        }
    }

    /// <summary>
    /// Do the transition out of the scene and load a new scene.
    /// </summary>
    public void TransitionOut()
    {
        TransitionOut(true);
    }

    /// <summary>
    /// Cycle to fade out black overlay into active scene (for transition into scene).
    /// </summary>
    private IEnumerator TransitionInCycle()
    {
        transitioning = true;

        // Initial values
        mask.localScale = Vector3.one * maskScaleMax;
        // Waits one frame after setting the scale before showing the objects so they never appear
        // at an old scale.
        yield return null;

        // Enable transition object and camera for transition in settings
        mask.gameObject.SetActive(true);
        black.gameObject.SetActive(true);
        cam.SetActive(true);

        // Reset progress
        transitionProgress = 0f;

        // For beginning event
        bool invokedBeginning = false;

        // Transition in scene until fully transitioned
        while (transitionProgress < 1f)
        {
            // Starting transition event
            if(!invokedBeginning && transitionProgress > 0.01f) {
                beganTransitionIn.Invoke();
                invokedBeginning = true;
            }

            yield return null;

            // Update transition based on progress (exponential transition)
            mask.localScale = Vector3.one * maskScaleMax * Mathf.Pow(transitionProgress, 4);
            mask.localEulerAngles = Vector3.back * spinAmountIn * Mathf.Pow(1 - transitionProgress, 2);

            // Increment progress
            transitionProgress += transitionRate * Time.unscaledDeltaTime;
        }

        // Set progress fully just to make sure
        transitionProgress = 1f;

        // Disable transition objects and camera
        black.gameObject.SetActive(false);
        mask.gameObject.SetActive(false);
        cam.SetActive(false);

        // Cleared before the end event so listeners can start a new transition.
        transitioning = false;

        endedTransitionIn.Invoke();

        // If there is a queued transition out, do it immediately
        if(queuedOut) {
            // A pending transition out starts as soon as this one finishes.
            TransitionOut(queuedLoad);
        }
    }

    /// <summary>
    /// Cycle to fade in black overlay into new scene (for transition out of scene).
    /// </summary>
    private IEnumerator TransitionOutCycle()
    {
        transitioning = true;

        // Initial values
        mask.localScale = Vector3.zero;
        yield return null;

        // Enable transition object and camera for transition out settings
        mask.gameObject.SetActive(true);
        black.gameObject.SetActive(true);
        cam.SetActive(true);

        // Reset progress
        transitionProgress = 1f;

        // For beginning event
        bool invokedBeginning = false;

        // Transition out of scene until fully transitioned (opposite of IN cycle)
        while (transitionProgress > 0f)
        {
            // Starting transition event
            if (!invokedBeginning && transitionProgress < 0.99f) {
                beganTransitionOut.Invoke();
                invokedBeginning = true;
            }

            yield return null;

            // Update transition based on progress (exponential transition)
            mask.localScale = Vector3.one * maskScaleMax * Mathf.Pow(transitionProgress, 4);
            mask.localEulerAngles = Vector3.forward * spinAmountOut * Mathf.Pow(1 - transitionProgress, 2);

            // Decrement progress
            transitionProgress -= transitionRate * Time.unscaledDeltaTime;
        }

        // Set progress fully just to make sure
        transitionProgress = 0f;

        transitioning = false;

        // A frame passes before and after the end event, likely letting listeners react before the
        // load event.
        yield return null;

        endedTransitionOut.Invoke();

        yield return null;

        // Cleared here so a finished transition out does not trigger again later.
        queuedOut = false;

        // Actually end transition and load new scene
        if (willLoad) {
            outEndEvent.Invoke();
        }
        else {
            outEndEventNoLoad.Invoke();
            // Without a load, the scene transitions back in straight away.
            TransitionIn();
        }
    }

}
