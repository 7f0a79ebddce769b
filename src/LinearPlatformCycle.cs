/*
 * Slides its object along a straight offset from the position it had at Awake, timed by the
 * inherited cycle progress (cycleNormalized). The object holds at one end for the first startPause
 * fraction, travels through the middle, and holds at the other end for the last endPause fraction.
 * With pingPong, each cycle end flips direction, so the next cycle runs the path backwards.
 */
using UnityEngine;

public class LinearPlatformCycle : TimeCycle {
	Transform tr;
  Vector3 start = Vector3.zero;
  // the ending of the cycle, relative to the start position
  public Vector3 motion = Vector3.zero;
  [Range(0f, 1f)]
  public float startPause = 0.25f;
  [Range(0f, 1f)]
  public float endPause = 0.25f;
  public bool pingPong = true;
  bool reversing = false;
  public Space space;
  public bool smooth = false;

  protected override void Awake () {
    base.Awake();

    tr = transform;
    start = tr.position;
    // bind the end event to flip motion direction
    if (pingPong) {
      // FlipDirection is bound only when pingPong is set. Otherwise every cycle runs forward and
      // jumps back to the start.
      cycleEnd.AddListener(FlipDirection);
    }
	}

  protected override void FixedUpdate () {
    base.FixedUpdate();

    tr.position = GetPosition();
  }

  Vector3 GetPosition () {
    float f = 0f;

    if (cycleNormalized < startPause) {
      f = (reversing) ? 1f : 0f;
    }
    else if (cycleNormalized > (1f - endPause)) {
      f = (reversing) ? 0f : 1f;
    }
    else {
      // The middle span is remapped to 0..1. For example, with both pauses 0.25 and
      // cycleNormalized 0.5, forward gives 0.25/0.5 = 0.5. Reversing at 0.25 gives (1 - 0.25 -
      // 0.25)/0.5 = 1, so the reverse pass starts at the far end.
      f = (reversing) ? (1f - cycleNormalized - endPause) : (cycleNormalized - startPause);
      f /= (1f - startPause - endPause);
    }

    return start + GetTrueMotion() * (smooth ? F.QuadraticSmooth(f) : f);
  }

  void FlipDirection () {
    reversing = !reversing;
  }

  public Vector3 GetTrueMotion () {
    // OnDrawGizmos can call this before Awake has run, so tr is assigned lazily.
    if (tr == null) {
      tr = transform;
    }
    // In Self space the offset is rotated by the parent's orientation. Without a parent, the raw
    // vector is used.
    if (space == Space.Self && tr.parent != null) {
      return tr.parent.TransformDirection(motion);
    }
    return motion;
  }

  void OnDrawGizmos () {
    Gizmos.color = Color.red;
    // In play mode the ray starts from the stored start, because the transform itself is moving.
    Gizmos.DrawRay((Application.isPlaying) ? start : transform.position, GetTrueMotion());
  }
}
