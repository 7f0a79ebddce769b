using UnityEngine;

/// <summary>
/// move an object in a piecewise-linear periodic trajectory. Duration for each motion and pauses can be defined
/// </summary>
public class PiecewiseLinearPlatformCycle : TimeCycle
{
    /// <summary>
    /// Cached in Awake and refetched in GetTrueMotion, so GetTrueMotion also works from the editor
    /// before Awake runs.
    /// </summary>
    private Transform tr;

    /// <summary>
    /// holds motion data for the platform. Each motion has a relative displacement (from previous motion),
    /// a duration, and starting and ending pauses.
    /// </summary>
    [System.Serializable]
    public struct PiecewiseMotion
    {
        /// <summary>
        /// Offsets chain, so each motion starts where the previous one ended and the Gizmo path is
        /// their running sum.
        /// </summary>
        public Vector3 motion; // (NOTE: this is relative to the previous movement fragment)
        /// <summary>
        /// Durations are fractions of the cycle and should add up to 1; past their sum the cycle
        /// stays clamped at the end of the last motion.
        /// </summary>
        [Range(0f, 1f)] public float duration; // relative duration for this motion
        /// <summary>
        /// Both pauses are fractions of this motion's own duration, so startPause + endPause must
        /// stay below 1 or the progress divisor reaches zero or goes negative.
        /// </summary>
        [Range(0f, 1f)] public float startPause, endPause; // relative paused time for the start and end of this motion
    }
    /// <summary>
    /// all the motions for the platform
    /// </summary>
    public PiecewiseMotion[] motions;
    /// <summary>
    /// World position captured in Awake; every frame the position is rebuilt from it rather than
    /// accumulated, so there is no drift.
    /// </summary>
    private Vector3 start = Vector3.zero;

    /// <summary>
    /// whether to go in outgoing, then return back like a ping-pong function, or to endlessly move outwards
    /// </summary>
    public bool pingPong = true;

    /// <summary>
    /// Toggled by FlipDirection on each cycleEnd, which is only hooked up when pingPong is set.
    /// </summary>
    private bool reversing = false; // whether this platform is in the backtrack phase (if not ping-pong)
    [Tooltip("whether to use a smoothing function - note will compress the beginning and end to be slower in time")]
    public bool smooth = false; // whether to smoothly interpolate along linear paths
    /// <summary>
    /// With Space.Self the summed displacement is turned by the parent's rotation only; parent
    /// scale and position are not applied to the offset.
    /// </summary>
    public Space space;

    /// <summary>
    /// cache transform and start position
    /// hooks up a pingpong event if required
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        tr = transform;
        start = tr.position;
        if (pingPong)
        {
            // Each wrap of the cycle flips direction, so one way out and the way back each take
            // one full cycle.
            cycleEnd.AddListener(FlipDirection);
        }
    }

    /// <summary>
    /// set the position to the start plus the movement at the current time
    /// </summary>
    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        tr.position = GetPosition();
    }

    /// <summary>
    /// get the platform position based on the start at the moment
    /// </summary>
    /// <returns></returns>
    private Vector3 GetPosition()
    {
        return start + GetTrueMotion();
    }

    /// <summary>
    /// switch the direction traveled
    /// (done with ping-pong events)
    /// </summary>
    private void FlipDirection()
    {
        reversing = !reversing;
    }

    /// <summary>
    /// get the motion at the current time, accounting for both ping-pong and linear smoothing
    /// </summary>
    /// <returns></returns>
    public Vector3 GetTrueMotion()
    {
        // Mirroring the normalized time replays the same path backwards, e.g. 0.3 while reversing
        // is evaluated as 0.7.
        float cycle = reversing ? 1f - cycleNormalized : cycleNormalized; // this is specific to ping-pong
        // Falls back to the first motion so that a cycle past the total duration keeps using a
        // valid piece; an empty array gives a zero motion.
        PiecewiseMotion curMotion = motions.Length == 0 ?  default(PiecewiseMotion) :  motions[0] ;
        bool found = false;
        int i = 0;
        float curTimeEnd = 0f; // the current time this one ends
        Vector3 displacement = Vector3.zero;
        while (!found && motions != null && i < motions.Length)
        {
            if (i < motions.Length)
            {
                // add motion duration
                curTimeEnd += motions[i].duration;
                // The first piece whose cumulative end reaches the cycle time is the active one,
                // e.g. durations 0.5,0.5 with cycle 0.7 selects piece 1.
                if (curTimeEnd >= cycle)
                {
                    // motion has reached cycle limit, so end here
                    curTimeEnd -= motions[i].duration; // remove the duration that this current motion added
                    // This and the add just below cancel out, leaving displacement as the sum of
                    // the earlier pieces only; the partial share is added after the loop.
                    displacement -= motions[i].motion; // remove the displacement that this motion added
                    curMotion = motions[i];
                    found = true;
                }
                displacement += motions[i].motion;
            }
            i++;
        }
        // determine the amount to offset the displacement by (using linear progress)
        float pieceProgress = Mathf.Clamp01((cycle - curTimeEnd) / curMotion.duration); // get the progress towards the desired motion piece
        // account for starting and ending pauses
        pieceProgress = Mathf.Clamp01((pieceProgress - curMotion.startPause) / (1f - curMotion.startPause - curMotion.endPause));
        // Example: startPause 0.2, endPause 0.2, raw progress 0.5 gives (0.5-0.2)/0.6 = 0.5 of
        // this piece's motion.
        displacement += curMotion.motion * (smooth ? F.QuadraticSmooth(pieceProgress) : pieceProgress); // offset by a the calculated amount
        if (tr == null)
        {
            tr = transform;
        }
        if (space == Space.Self && tr.parent != null)
        {
            return tr.parent.TransformDirection(displacement);
        }
        else
        {
            return displacement;
        }
    }


    /// <summary>
    /// draw debugging information in the editor view
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // During play the stored start is used, because the transform itself is moving along the
        // path.
        Vector3 start = Application.isPlaying ? this.start : transform.position;
        bool useLocalSpace = space == Space.Self && transform.parent != null;
        if (motions.Length > 0) 
        {
            for (int i = 0; i < motions.Length; i++) 
            {
                // Same parent-direction transform as GetTrueMotion, so the drawn path matches the
                // runtime one.
                Vector3 curDisplacement = useLocalSpace ? transform.parent.TransformDirection(motions[i].motion) : motions[i].motion;
                Gizmos.DrawRay(start, curDisplacement);
                start = start + curDisplacement;
            }
        }
    }
}
