using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Encapsulates a time cycle, used to access phases of a cycle (for platforms)
/// </summary>
public class TimeCycle : MonoBehaviour
{
    [Tooltip("duration of a complete cycle in seconds")]
    public float duration = 1f;
    [Tooltip("current time in the cycle")]
    public float cycle = 0f;
    /// <summary>
    /// starting cycle amount
    /// </summary>
    private float cycleStart = 0f;
    [Tooltip("start time of the cycle relative to duration. Does nothing if negative")]
    public float cycleNormalizedStart = -1f;
    /// <summary>
    /// current time in the cycle, from [0-1]
    /// </summary>
    public float cycleNormalized
    {
        get
        {
            // A zero duration gives infinity or NaN here.
            return cycle / duration;
        }
    }
    [Tooltip("time speed for the cycle (duration / rate)")]
    public float rate = 1f;

    [Tooltip("fire an event when the cycle ends")]
    public UnityEvent cycleEnd;

    /// <summary>
    /// set and store the starting cycle time
    /// </summary>
    protected virtual void Awake()
    {
        // A negative value keeps the serialized cycle as the starting time.
        if (cycleNormalizedStart >= 0f)
        {
            cycle = duration * cycleNormalizedStart;
        }
        // Stored after the normalized start is applied, so Reset returns to that phase.
        cycleStart = cycle;
    }

    /// <summary>
    /// advance the cycle time, wrapping around and firing the end event when it completes
    /// </summary>
    protected virtual void FixedUpdate()
    {
        cycle += rate * Time.fixedDeltaTime;
        // Only checks the top end; a negative rate never wraps or fires cycleEnd.
        if (cycle > duration)
        {
            // Repeat keeps the overshoot, e.g. duration 1 and cycle 1.02 becomes 0.02, so the
            // timing does not drift.
            cycle = Mathf.Repeat(cycle, duration);
            cycleEnd.Invoke(); // fire as an event
        }
    }
    /// <summary>
    /// reset cycle to original value
    /// </summary>
    public virtual void Reset()
    {
        cycle = cycleStart;
    }
}
