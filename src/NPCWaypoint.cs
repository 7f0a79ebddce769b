/*
 * Marks a circular area in a chain that walking NPCs follow. GetPoint picks a random spot inside
 * the circle. GetNextPoint picks the successor, choosing alternatePoint half the time when it is
 * set.
 */
using UnityEngine;

public class NPCWaypoint : MonoBehaviour
{
	private Transform tr;
	public float radius = 0.5f;

	public NPCWaypoint nextPoint;
	public NPCWaypoint alternatePoint;

	public Vector3 GetPoint()
	{
		// Cached lazily because spawners may call GetPoint before this object's Awake has run.
		if (tr == null)
			tr = transform;

		float ang = UnityEngine.Random.Range(0, 2 * Mathf.PI);
		// Scaling by Random.value rather than its square root makes points denser near the centre.
		return tr.position + radius * UnityEngine.Random.value * new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang));
	}

	public Vector3 GetPoint(bool inBetween)
	{
		if(!inBetween || nextPoint == null)
			return GetPoint();
		else
			return Vector3.Lerp(GetPoint(), nextPoint.GetPoint(), UnityEngine.Random.value);
	}

	public NPCWaypoint GetNextPoint()
	{
		// With no successor the waypoint returns itself.
		if (nextPoint == null)
			return this;
		else if (alternatePoint == null)
			return nextPoint;

		return UnityEngine.Random.value > 0.5f ? alternatePoint : nextPoint;
	}

	public bool IsClose(Vector3 point)
	{
		Vector3 dist = new Vector3(point.x, 0, point.z) - new Vector3(tr.position.x, 0, tr.position.z);
		return (dist.sqrMagnitude <= radius * radius);
	}

	private void Awake()
	{
		tr = transform;
	}

	private void OnDrawGizmos()
	{
		tr = transform;
		Gizmos.color = Color.magenta;
		Gizmos.DrawWireSphere(tr.position, radius);

		if (nextPoint != null)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawLine(tr.position, nextPoint.transform.position);
		}

		if (alternatePoint != null)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(tr.position, alternatePoint.transform.position);
		}
	}
}
