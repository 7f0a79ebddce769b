/*
 * Describes one point on a rival racer's path: the move to make there, optional timed actions, and
 * a reach zone made of a sphere plus a vertical cylinder. Waypoints form a chain through
 * nextPoint. Awake caches the transform and an estimated time limit for reaching the next
 * waypoint.
 */
using UnityEngine;

public class RaceRivalWaypoint : MonoBehaviour
{
    [System.NonSerialized]
    public Transform tr;
    public RaceRivalWaypoint nextPoint;
    public WaypointType type;

    [System.Serializable]
    public struct WaypointAction
    {
        public ActionType type;
        public float delay;
    }

    public WaypointAction[] actions;

    public float radius = 5f;
    public float height = 0f;
    public float jumpDuration = .5f;
    public float jumpRadius = 0f;

    /// <summary>
    /// Stays 5 for a waypoint with no next point.
    /// </summary>
    [System.NonSerialized]
    public float maxReachTime = 5f;

    void Awake()
    {
        tr = transform;

        if (nextPoint != null)
        {
            // Waypoints 25 units apart give 5; the square root makes the limit grow more slowly
            // than the distance.
            maxReachTime = Mathf.Sqrt(Vector3.Distance(tr.position, nextPoint.transform.position)); // This estimates the time needed to traverse between two waypoints.
        }
    }

    public bool ContainsPoint(Vector3 point)
    {
        // A point is reached if it lies within radius of the center, or within radius horizontally
        // and between the center's height and height above it. With height 0 the cylinder part
        // adds nothing beyond the sphere.
        return (point - tr.position).sqrMagnitude <= radius * radius || ((new Vector3(point.x, 0f, point.z) - new Vector3(tr.position.x, 0f, tr.position.z)).sqrMagnitude <= radius * radius && point.y >= tr.position.y && point.y <= tr.position.y + height);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(0f, 1f, 1f, .5f);
        Gizmos.DrawSphere(transform.position, radius);
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, radius);
        // The cylinder is centered at half height, so it spans from the waypoint up to height,
        // matching ContainsPoint.
        GizmosExtra.DrawWireCylinder(transform.position + Vector3.up * height * .5f, Vector3.up, radius, height);
        Gizmos.DrawLine(transform.position + new Vector3(radius, height, 0f), transform.position + new Vector3(-radius, height, 0f));
        Gizmos.DrawLine(transform.position + new Vector3(0f, height, radius), transform.position + new Vector3(0f, height, -radius));
        if (nextPoint != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(transform.position, nextPoint.transform.position);
        }
    }

    public enum WaypointType
    {
        Run,
        Jump,
        WallJump,
        Grapple,
        Crouch,
        CrouchJump
    }

    public enum ActionType
    {
        Spin,
        Dash,
        Dive
    }
}
