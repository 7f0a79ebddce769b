/*
 * Tracks a platform's linear and angular velocity on each physics step and answers the velocity of
 * any world point on it. When validRigidbody is set, both velocities are read from the attached
 * Rigidbody. Otherwise they are estimated from the change in position and rotation since the
 * previous step. Subclasses extend Awake, UpdateVelocities and GetPointVelocity.
 */
using UnityEngine;

public class MovingPlatform : MonoBehaviour {
  [System.NonSerialized]
  public Vector3 velocity = Vector3.zero;
  Vector3 posPrev = Vector3.zero;
  [System.NonSerialized]
  public Vector3 angularVelocity = Vector3.zero;
  Quaternion rotPrev = Quaternion.identity;
  protected Transform tr;
  Rigidbody rb;
  static float angularPull = 3.24f; // possible units for angularPull: ((1 / ((0.135 m / 0.072 rad)^2) / ((m / s)^2)) / s)
  bool validRigidbody = false;
  public bool projectOntoNormal = false;
  public bool compensateVelocity = true;

  protected virtual void Awake () {
    tr = transform;
    rb = GetComponent<Rigidbody>();

    // Seeding the previous pose with the current one makes the first estimated velocities zero.
    posPrev = tr.position;
    rotPrev = tr.rotation;
  }

  void FixedUpdate () {
    UpdateVelocities();

    Debug.DrawRay(tr.position, velocity, Color.yellow);
    Debug.DrawRay(tr.position, angularVelocity, Color.cyan);
  }

  protected virtual void UpdateVelocities () {
    if (validRigidbody) {
      velocity = rb.velocity;
      angularVelocity = rb.angularVelocity;
    }
    else {
      // Difference in position over one fixed step.
      velocity = (tr.position - posPrev) / Time.fixedDeltaTime;
      Quaternion rotDif = Quaternion.Inverse(rotPrev) * tr.rotation;
      // The rotation change is taken in local space. Its vector part (axis·sin(θ/2)) times w
      // (cos(θ/2)) gives axis·sin(θ)/2, so this is roughly half the angular rate. The tangential
      // term below doubles it back. The result is then converted to world axes.
      angularVelocity = tr.TransformDirection(new Vector3(rotDif.x, rotDif.y, rotDif.z) * rotDif.w / Time.fixedDeltaTime);
      // The previous pose is stored only after both deltas are computed.
      posPrev = tr.position;
      rotPrev = tr.rotation;
    }
  }

  public virtual Vector3 GetPointVelocity (Vector3 point) {
    if (validRigidbody) {
      return rb.GetPointVelocity(point) + (tr.position - point).normalized * Mathf.Pow(Mathf.Abs(angularVelocity.y), angularPull) * Vector3.Distance(tr.position, point) * Time.fixedDeltaTime;
    }
    else {
      // The sum is linear velocity, the tangential velocity ω × r, and a pull toward the platform
      // origin. That pull grows with |ω.y| raised to angularPull and scales with distance and the
      // physics step.
      return velocity + Vector3.Cross(angularVelocity, point - tr.position) * 2f + (tr.position - point).normalized * Mathf.Pow(Mathf.Abs(angularVelocity.y), angularPull) * Vector3.Distance(tr.position, point) * Time.fixedDeltaTime;
    }
  }
}
