/*
 * Snaps an object onto the first surface hit by a ray cast from a local origin along a local
 * direction. Place leaves the object where it is when nothing is hit.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FixturePlacer : MonoBehaviour
{
    public Vector3 origin = Vector3.zero;
    public Vector3 castDir;
    public float placeOffset = 0f;

    public void Place()
    {
        RaycastHit hit = new RaycastHit();

        if (Physics.Raycast(transform.TransformPoint(origin), transform.TransformDirection(castDir), out hit))
        {
            // The object sits placeOffset world units back from the hit along the cast direction;
            // for example, an offset of 0.5 stops half a unit short of the surface.
            transform.position = hit.point - transform.TransformDirection(castDir.normalized * placeOffset);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        // The gizmo shows castDir at its own length, while the raycast itself has no length limit.
        Gizmos.DrawLine(transform.TransformPoint(origin), transform.TransformPoint(origin + castDir));
    }
}
