/*
 * Keeps a static registry of time limiters. Each frame the manager finds the smallest time scale
 * among the enabled limiters, starting from 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimeManager : MonoBehaviour {
  /// <summary>
  /// A static list shared across instances. Awake clears it, dropping every limiter registered
  /// before this manager woke.
  /// </summary>
  public static List<TimeLimiter> timeLims = new List<TimeLimiter>();

  public static TimeLimiter CreateLimiter (float timeScale) {
    TimeLimiter ret = new TimeLimiter(timeScale);
    timeLims.Add(ret);
    return ret;
  }

  void Awake () {
    timeLims.Clear();
  }

  void Update () {
    float timeScale = 1f;
    for (int i = 0; i < timeLims.Count; i++) {
      if (timeLims[i].enabled && timeLims[i].timeScale < timeScale) {
        timeScale = timeLims[i].timeScale;
      }
    }
  }
}

public class TimeLimiter {
  public float timeScale = 1f;
  /// <summary>
  /// New limiters start disabled, so they affect the minimum only once enabled is set.
  /// </summary>
  public bool enabled = false;

  public TimeLimiter () {

  }

  public TimeLimiter (float ts) {
    timeScale = ts;
  }
}
