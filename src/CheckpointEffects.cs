/*
 * Animates a checkpoint's light cone by scaling its local z axis between 0 and 1 in a coroutine.
 * AnimateLight starts a run only when no run is in progress and the cone is not already at the
 * target. The cone is shown before it grows and hidden once it has shrunk to zero. With animSpeed
 * 1, a full turn-on takes about one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CheckpointEffects : MonoBehaviour
{
    public GameObject lightCone;
    private Transform lightConeTr;

    public UnityEvent activateEvent;

    // 0: idle
    // 1: turning on
    // -1: turning off
    private int animState = 0;
    private float animProgress = 0f;

    public float animSpeed = 1f;

    private void Awake()
    {
        lightConeTr = lightCone.transform;
        // The cone starts hidden, so an unlit checkpoint shows nothing.
        lightCone.SetActive(false);
    }

    public void AnimateLight(bool turningOn)
    {
        // Calls made during a run are ignored, and so is turning on a cone already at full size or
        // turning off one already at zero.
        if (animState == 0 &&
            ((turningOn && animProgress < 1) ||
            (!turningOn && animProgress > 0)))
        {
            animState = turningOn ? 1 : -1;

            if (turningOn)
            {
                animProgress = 0f;
            }
            else
            {
                animProgress = 1f;
            }

            StartCoroutine(LightCycle());
        }
    }

    private IEnumerator LightCycle()
    {
        if (animState == 1)
        {
            lightCone.SetActive(true);
        }

        while(animState != 0)
        {
            if (lightConeTr == null)
            {
                lightConeTr = lightCone.transform;
            }

            // The target check comes before the step, so the loop runs one more frame at the
            // clamped end value and then exits.
            if ((animState == 1 && animProgress >= 1f) ||
                (animState == -1 && animProgress <= 0f))
            {
                animState = 0;
            }

            // For example, animSpeed 2 at 60 frames per second moves progress by about 0.033 per
            // frame.
            animProgress = Mathf.Clamp01(animProgress + animState * animSpeed * Time.deltaTime);

            lightConeTr.localScale = new Vector3(1, 1, animProgress);

            yield return null;
        }

        if (animProgress <= 0f)
        {
            lightCone.SetActive(false);
        }
    }
}
