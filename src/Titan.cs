using UnityEngine;
using System;

//Titan movement script.
//Attach this to an enemy's root object to make them walk around in a mechanical way
public class Titan : MonoBehaviour
{
	private Transform tr; //reference to the transform component of this object
	private Rigidbody rb;
	public TitanLeg[] legs; //array of leg objects
	public LayerMask groundMask; //which layers to search for ground to walk on
	public float stepSpeed = 1f;
	public float legForce = 1f; //force of leg thrusters
	public float legForceDampening;	//reduces high foot hits if using a low mass object

	void Awake()
	{
		tr = transform;
		rb = GetComponent<Rigidbody>();

		//all the legs need a root transform to position off of
		if (legs.Length > 0)
		{
			for (int i = 0; i < legs.Length; i++)
			{
				legs[i].root = tr;
			}
		}
	}

	/// <summary>
	/// Each leg casts first, then advances its step, then positions, so the foot uses this physics
	/// step's ground hit.
	/// </summary>
	void FixedUpdate()
	{
		if (legs.Length > 0)
		{
			for (int i = 0; i < legs.Length; i++)
			{
				legs[i].DoCast(groundMask);
				legs[i].IncrementStep(stepSpeed * Time.fixedDeltaTime);
				legs[i].PositionLeg();

				//applies leg thruster force. remove or modify this to control horizontal movement or different vertical behavior
				if (legs[i].grounded)
				{
					Vector3 legPosition = tr.TransformPoint(legs[i].origin);
					float vertSpeed = tr.InverseTransformDirection(rb.GetPointVelocity(legPosition)).y;
					// Example: a hit 0.75 down a 1-long cast gives 0.25, so the thrust drops as
					// the body sinks toward the ground.
					float distanceMod = 1f - (legs[i].groundHit.distance / legs[i].castDir.magnitude);	//lowers the force as the leg gets closer to the top of the cast for less jitteriness
					// Subtracting vertical speed times dampening resists bouncing;
					// ForceMode.Acceleration makes the push ignore the body's mass.
					rb.AddForceAtPosition(tr.up * ((legForce * distanceMod) - (vertSpeed * legForceDampening)), legPosition, ForceMode.Acceleration);
				}
			}
		}
	}

	void GroundCheck()
	{
		if (legs.Length > 0)
		{
			for (int i = 0; i < legs.Length; i++)
			{
				legs[i].DoCast(groundMask);
			}
		}
	}

	void OnDrawGizmos()
	{
		if (legs.Length > 0)
		{
			for (int i = 0; i < legs.Length; i++)
			{
				// Root is only set in Awake, so in the editor it is filled here for gizmos to
				// draw.
				if (legs[i].root == null)
				{
					legs[i].root = transform;
				}
				
				legs[i].Draw();
			}
		}
	}
}

//a single leg
[System.Serializable]
public class TitanLeg
{
	[NonSerialized]
	public Transform root; //center transform
	public Transform tr; //transform for the leg. the foot part of it shoudl have a collider and a TitanLegSound component for playing sounds when it hits the ground
	private Collider col; //the leg's single collider
	public Vector3 origin; //point where the cast starts off
	public Vector3 castDir; //length and direction of the cast
	public Vector3 localOrigin; //offset for the transform's position. make sure this works so the foot lines up as close with the ground as possible
	public Vector3 rootPoint; //arbitrary point on the root transform to point the foot at. helps it look more focused
	public Vector3 localForward = Vector3.forward; //local direction for "forward" on the leg object. make sure this is correct
	public Vector3 localUp = Vector3.up; //local direction for "up" on the leg object. make sure this is correct
	public Vector3 stepForwardDir; //direction for the foot to move when walking
	public Vector3 stepUpDir; //direction for the foot to lift when walking
	public float stepOffset; //time offset for the step cycle. useful for non-identical legs
	private float stepProgress = 0f; //progress through the step cycle. the entire step is a full circle movement
	[NonSerialized]
	public bool grounded = false;
	[NonSerialized]
	public RaycastHit groundHit = new RaycastHit();
	private Collider ignoreCol;

	public void PositionLeg()
	{
		if (root != null && tr != null)
		{
			//base point of the leg on the ground
			Vector3 bottomPoint = grounded ? groundHit.point : root.TransformPoint(origin + castDir);

			//the actual point of the leg, based on the leg's current step cycle
			Vector3 desiredPoint = bottomPoint + root.TransformDirection(((stepForwardDir * Mathf.Sin(stepProgress + stepOffset)) + (stepUpDir * (1f + Mathf.Cos(stepProgress + stepOffset)))));

			//find where the leg's transform position should be so that it looks grounded
			Vector3 targetPos = desiredPoint - tr.TransformDirection(Vector3.Scale(localOrigin, tr.localScale));

			//move the leg
			tr.position = targetPos;

			//pointing the leg foot towards a desired location
			Vector3 targetDir = (root.TransformPoint(rootPoint) - targetPos).normalized;
			// The up vector is the cross product with root.forward, so it breaks down if the leg
			// looks straight along root.forward.
			Quaternion targetRot = Quaternion.LookRotation(targetDir, Vector3.Cross(targetDir, root.forward).normalized);
			// The second rotation remaps the model's own forward and up axes onto the computed
			// look direction.
			tr.rotation = Quaternion.LookRotation(targetRot * localForward, targetRot * localUp);
		}
	}

	public void IncrementStep(float amount)
	{
		// Progress wraps at 2π so the phase never grows without bound.
		stepProgress = Mathf.Repeat(stepProgress + amount, Mathf.PI * 2f);
	}

	//do a cast to the ground
	public void DoCast(LayerMask mask)
	{
		if (root != null)
		{
			groundHit = new RaycastHit();

			grounded = Physics.Raycast(root.TransformPoint(origin), root.TransformDirection(castDir), out groundHit, castDir.magnitude, mask, QueryTriggerInteraction.Ignore);

			if (grounded)
			{
				// Only one collider is ignored at a time; the previous one is restored before a
				// new one is set.
				IgnoreCollision(groundHit.collider);
			}
			else
			{
				IgnoreCollision(null);
			}
		}
	}

	//ignore getting the parent root object's collider on the leg cast. not sure why this doesn't ignored by default
	private void IgnoreCollision(Collider newIgnoreCol)
	{
		if (tr != null)
		{
			if (col == null)
			{
				col = tr.GetComponent<Collider>();
			}

			if (col != null)
			{
				if (ignoreCol != null)
				{
					Physics.IgnoreCollision(col, ignoreCol, false);
				}

				ignoreCol = newIgnoreCol;

				if (ignoreCol != null)
				{
					Physics.IgnoreCollision(col, ignoreCol, true);
				}
			}
		}
	}

	public void Draw()
	{
		if (root != null)
		{
			if (tr != null)
			{
				Gizmos.color = Color.green;
				Gizmos.DrawWireSphere(tr.TransformPoint(localOrigin), 0.1f);

				Gizmos.color = Color.magenta;
				Gizmos.DrawWireSphere(root.TransformPoint(rootPoint), 0.1f);
			}

			Gizmos.color = Color.red;
			Vector3 bottomPoint = root.TransformPoint(origin + castDir);
			Gizmos.DrawLine(root.TransformPoint(origin), bottomPoint);

			Gizmos.color = Color.yellow;

			float lineDist = 0.2f;
			for (float i = 0f; i < Mathf.PI * 2f; i += lineDist)
			{
				Gizmos.DrawLine(bottomPoint + root.TransformDirection((stepForwardDir * Mathf.Sin(i)) + (stepUpDir * (1f + Mathf.Cos(i)))), bottomPoint + root.TransformDirection((stepForwardDir * Mathf.Sin(i + lineDist)) + (stepUpDir * (1f + Mathf.Cos(i + lineDist)))));
			}
		}
	}
}
