using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Screen-space black transitions. Used to hide jarring cuts between 
/// screens. Handled as a queue.
/// </summary>
public class BlackFadeTransition : MonoBehaviour
{
    /// <summary>
    /// visual components
    /// </summary>
    private PostProcessVolume volume;
    /// <summary>
    /// Created at runtime and placed in a quick volume; OnDestroy destroys the volume and its
    /// profile.
    /// </summary>
    private ColorGrading colorGrading;

    /// <summary>
    /// how fast to transition
    /// </summary>
    public float rate = 1f;

    /// <summary>
    /// progress of the fade to black, from 0 to 1
    /// </summary>
    private float progress = 0f;

    /// <summary>
    /// how pronounced the fade on the black is
    /// </summary>
    public float fadePower = 2f;

    /// <summary>
    /// exposure and contrast on the black fade
    /// </summary>
    public float exposure, contrast;
    /// <summary>
    /// queue of transition events
    /// </summary>
    private Queue<System.Action> transitions = new Queue<System.Action>();

    /// <summary>
    /// whether this transition is in the process
    /// </summary>
    [System.NonSerialized]
    public bool transitioning = false;

    /// <summary>
    /// initialize post processing volume
    /// </summary>
    private void Start()
    {
        colorGrading = ScriptableObject.CreateInstance<ColorGrading>();
        colorGrading.enabled.Override(true);
        colorGrading.postExposure.Override(exposure);
        colorGrading.contrast.Override(contrast);
        // Priority 1 on the given layer; the volume stays off until a transition begins.
        volume = PostProcessManager.instance.QuickVolume(LayerInfo.PostProcessingExcludeConversationsLayer,
            1f, colorGrading);
        volume.enabled = false;
    }

    /// <summary>
    /// run transition if possible
    /// </summary>
    private void Update()
    {
        // Transitions run one at a time, in the order they were queued.
        if (!transitioning && transitions.Count > 0)
        {
            StartCoroutine(TransitionRoutine(transitions.Dequeue()));
        }

        if (volume.enabled)
        {
            // The power shapes the curve, e.g. progress 0.5 with power 2 gives weight 0.25.
            volume.weight = Mathf.Pow(progress, fadePower);
        }
    }

    /// <summary>
    /// destroys the post processing profile
    /// </summary>
    private void OnDestroy()
    {
        RuntimeUtilities.DestroyVolume(volume, true, true);
    }

    /// <summary>
    /// add a transition event
    /// </summary>
    /// <param name="endEvent">event triggered at the end of the transition to black </param>
    public void Transition(System.Action endEvent)
    {
        transitions.Enqueue(endEvent);
    }

    /// <summary>
    /// transitions in and out of black, ending with the given end event
    /// </summary>
    /// <param name="endEvent">action to trigger at the end of the blackout stage</param>
    private IEnumerator TransitionRoutine(System.Action endEvent)
    {
        transitioning = true;
        volume.enabled = true;
        progress = 0f;
        // It takes 1/rate seconds to reach full black, e.g. rate 2 means 0.5s.
        while (progress < 1f)
        {
            progress = Mathf.Clamp01(progress + rate * Time.deltaTime);
            yield return null;
        }
        // Runs at full black, so a scene change happens out of view; then the screen fades back
        // in.
        endEvent?.Invoke();
        while (progress > 0f)
        {
            progress = Mathf.Clamp01(progress - rate * Time.deltaTime);
            yield return null;
        }
        volume.enabled = false;
        // Cleared only after the fade-in, so the next queued transition waits for it.
        transitioning = false;
    }
}
