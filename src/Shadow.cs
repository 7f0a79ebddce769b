/*
 * Each physics step, drops a shadow mesh onto the ground below target and hides it when the
 * downward ray finds nothing in groundMask.
 */
using UnityEngine;

public class Shadow : MonoBehaviour
{
	private Transform tr;
	public Transform target;
	public float groundOffset = 0;
	private MeshRenderer rend;

	public LayerMask groundMask;

	private void Awake()
	{
		tr = transform;
		rend = GetComponent<MeshRenderer>();
	}

	private void FixedUpdate()
	{
		if (target == null)
			return;

		RaycastHit hit = new RaycastHit();
		if (Physics.Raycast(target.position, Vector3.down, out hit, Mathf.Infinity, groundMask, QueryTriggerInteraction.Ignore))
		{
			if (!rend.enabled)
			{
				rend.enabled = true;
			}
			tr.position = hit.point + Vector3.up * groundOffset;
			// Forward points into the surface, so the mesh lies flat on slopes, lifted
			// groundOffset along world up.
			tr.rotation = Quaternion.LookRotation(-hit.normal, Vector3.right);
		}
		else if(rend.enabled)
		{
			rend.enabled = false;
		}
	}
}
