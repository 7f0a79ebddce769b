/*
 * Adds a constant movement vector, in world axes or this object's own axes, to the base platform's
 * velocity at any point.
 */
using UnityEngine;

public class FakeMovingPlatformSimple : MovingPlatform {
  public Vector3 movement;
  public Space space;

  public override Vector3 GetPointVelocity (Vector3 point) {
    return base.GetPointVelocity(point) + ((space == Space.World) ? movement : tr.TransformDirection(movement));
  }
}
