/*
 * Times a level with static fields, so LevelTime can be read from anywhere without an instance.
 * Start clears the timer for the new level. StartTimer and EndTimer each take effect only from the
 * opposite state and fire their UnityEvents.
 */
using UnityEngine;
using UnityEngine.Events;

public class LevelTimer : MonoBehaviour
{
    private static float startTime = 0f;
    public static float totalTime = 0f;
    private static bool timing = false;
    public UnityEvent startTimerEvent;
    public UnityEvent endTimerEvent;

    private void Start()
    {
        timing = false;
        totalTime = 0f;
        startTime = 0f;
    }

    public static float LevelTime
    {
        get
        {
            // While timing, the elapsed time is live; for example, a start at 12 seconds read at
            // 30 gives 18. Otherwise the frozen total is returned, which is 0 before the first run
            // ends.
            return timing ? Time.timeSinceLevelLoad - startTime : totalTime;
        }
    }

    public void StartTimer()
    {
        if (!timing)
        {
            timing = true;
            // Time.timeSinceLevelLoad is used, so times are measured from the current scene's
            // load.
            startTime = Time.timeSinceLevelLoad;
            startTimerEvent.Invoke();
        }
    }

    public void EndTimer()
    {
        if (timing)
        {
            timing = false;
            totalTime = Time.timeSinceLevelLoad - startTime;
            endTimerEvent.Invoke();
        }
    }
}
