/*
 * Gives a platform a velocity that varies across its surface. At startup it collects tagged child
 * transforms as velocity points. Each query sorts them by distance to the queried point, then
 * blends the two nearest points' forward axes, scaled by their z scale, by where the point falls
 * along the line between them. The blend is added to the base platform's velocity.
 */
using UnityEngine;
using System.Collections.Generic;

public class FakeMovingPlatformVaried : MovingPlatform {
  public List<Transform> velPoints = new List<Transform>();

  protected override void Awake () {
    base.Awake();
    Transform[] children = tr.GetComponentsInChildren<Transform>();
    for (int i = 0; i < children.Length; i++) {
      // The root transform is excluded, and only children with the velocity-point tag are kept.
      if (children[i] != tr && children[i].CompareTag(LayerInfo.velPointTag)) {
        velPoints.Add(children[i]);
      }
    }
  }

  public override Vector3 GetPointVelocity (Vector3 point) {
    int p1 = -1;
    int p2 = -1;
    
    if (velPoints.Count > 1) {
      // The sort is done in place on every query, so the list order changes from call to call; the
      // nearest point ends at index 0 and the second nearest at index 1.
      velPoints.Sort((x, y) => ComparePoints(x, y, point));
      p1 = 0;
      p2 = 1;
    }
    else if (velPoints.Count > 0) {
      // With a single point both indices are 0, so i stays 0 and that point's velocity is used as
      // it is.
      p1 = 0;
      p2 = 0;
    }

    Vector3 dynamicVelocity = Vector3.zero;

    if (p1 >= 0 && p2 >= 0 && p1 < velPoints.Count && p2 < velPoints.Count) {
      // two velocity points
      Transform vp1 = velPoints[p1];
      Transform vp2 = velPoints[p2];

      float i = 0f;
      if (p1 != p2) {
        Vector3 dif = vp2.position - vp1.position;
        // This is the length of (point - vp1) projected onto the vp1→vp2 direction: distance times
        // the cosine of the angle. For example, a point 1 unit from vp1 at 60° projects 0.5; with
        // points 2 apart, i = 0.25. The clamp gives 0 for points behind vp1 and 1 for points past
        // vp2.
        float proj = Vector3.Distance(point, vp1.position) * Mathf.Cos(Vector3.Angle((point - vp1.position).normalized, dif.normalized) * Mathf.Deg2Rad);
        i = Mathf.Clamp01(proj / dif.magnitude);
      }

      // Each point's velocity is encoded as its forward axis, with length set by its z scale.
      dynamicVelocity = Vector3.Lerp(vp1.forward * vp1.localScale.z, vp2.forward * vp2.localScale.z, i);

      Debug.DrawLine(point, vp1.position, Color.blue);
      Debug.DrawLine(point, vp2.position, Color.magenta);
    }
    return base.GetPointVelocity(point) + dynamicVelocity;
  }

  int ComparePoints (Transform p1, Transform p2, Vector3 point) {
    // Squared distances give the same ordering as true distances without square roots.
    if ((point - p1.position).sqrMagnitude > (point - p2.position).sqrMagnitude) {
      return 1; 
    }
    else if ((point - p1.position).sqrMagnitude < (point - p2.position).sqrMagnitude) {
      return -1;
    }
    else return 0;
  }

  void OnDrawGizmos () {
    if (velPoints.Count > 0) {
      Gizmos.color = Color.yellow;
      for (int i = 0; i < velPoints.Count; i++) {
        if (velPoints[i] != tr && velPoints[i].CompareTag(LayerInfo.velPointTag)) {
          Gizmos.DrawWireSphere(velPoints[i].position, 0.2f);
          Gizmos.DrawLine(velPoints[i].position, velPoints[i].position + velPoints[i].forward * velPoints[i].localScale.z);
        }
      }
    }
  }
}
