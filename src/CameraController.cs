/*
 * Drives its transform from a CameraMover, blending from the previous mover to the current one
 * over a normalized time t in FixedUpdate. TransitionTo swaps movers and flags both as
 * transitioning. When t reaches 1 the flags clear and the previous mover is dropped. Movers only
 * publish a position and rotation; this class does the actual placement.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    private Transform tr;
    public CameraMover curMover;
    private CameraMover prevMover;

    /// <summary>
    /// t below 0 means no blend is running; values from 0 to 1 are the blend's progress.
    /// </summary>
    private float t = -1;
    private float tRate = 1;

    private void Awake()
    {
        tr = transform;
    }

    private void FixedUpdate()
    {
        if(t >= 0)
        {
            // With tRate 2 and a 0.02 s fixed step, t rises by 0.04 per step, so the blend takes
            // 25 steps, or 0.5 s.
            t += Time.fixedDeltaTime * tRate;
            if(t >= 1)
            {
                t = -1;
                if(prevMover != null)
                {
                    prevMover.transitioning = false;
                    prevMover = null;
                }
                if(curMover != null)
                {
                    curMover.transitioning = false;
                }
            }
        }

        if (curMover != null)
        {
            if(prevMover != null && t >= 0)
            {
                tr.position = Vector3.Lerp(prevMover.position, curMover.position, F.QuadraticSmooth(t));
                tr.rotation = Quaternion.Slerp(prevMover.rotation, curMover.rotation, F.QuadraticSmooth(t));
            }
            else
            {
                tr.position = curMover.position;
                tr.rotation = curMover.rotation;
            }
        }
    }

    public void TransitionTo(CameraMover mover, float rate, bool instant)
    {
        // Selecting the current mover again is ignored and leaves any running blend alone.
        if (mover == curMover) return;
        // A mover dropped from a blend still running resumes its own updates.
        if (prevMover != null && t >= 0) prevMover.transitioning = false;
        prevMover = curMover;
        curMover = mover;
        if (prevMover != null) prevMover.transitioning = true;
        if (curMover != null) curMover.transitioning = true;
        // An instant switch sets t to 1, so the next FixedUpdate ends the blend at once and snaps
        // straight to the new mover.
        t = instant ? 1 : 0;
        tRate = rate;
    }

    public void TransitionTo(CameraMover mover) => TransitionTo(mover, 1, false);
    public void TransitionToInstant(CameraMover mover) => TransitionTo(mover, 1, true);
}
