/*
 * Swings a transform around an anchor on a root transform on each physics step. The anchor's
 * per-step velocity and acceleration are smoothed, then combined with a push away from a head
 * sphere and a sine wave along the root's forward, and turned into a look rotation. The result is
 * blended with the rest pose captured in Awake, weighted by how much the anchor moves, and eased
 * in.
 */
using UnityEngine;

public class LooseSwinger : MonoBehaviour
{
	private Transform tr;
	public Transform root;

	private Quaternion startRot = Quaternion.identity;
	public Vector3 anchorPoint;
	public Vector3 rootSide;

	private Vector3 rootPos = Vector3.zero;
	private Vector3 rootPosPrev = Vector3.zero;
	private Vector3 rootVel = Vector3.zero;
	private Vector3 rootVelPrev = Vector3.zero;
	private Vector3 rootVelSmooth = Vector3.zero;
	private Vector3 rootAccel = Vector3.zero;
	public float rootVelSmoothRate = 20f;
	public float rootAccelSmoothRate = 5f;
	public float rootAccelAmount = 20f;

	public float rotAmp = 5f;
	public float rotAmount = 1f;
	public float rotSmoothRate = 10f;

	public bool lookRot;

	public Vector3 sidePushDir;
	public Vector3 headPoint;
	public float headRadius;
	private Vector3 headPushSmooth = Vector3.zero;
	public float headPushAmount = 10f;
	public float headPushSmoothRate = 10f;
	private float dirPush = 0f;
	public float dirPushSmoothRate = 2f;

	public float waveOffset;
	public float waveSpeed = 1f;
	public float waveAmp = 1f;

	private void Awake()
	{
		tr = transform;
		// The rest rotation is stored in root space so it can be rebuilt as the root turns.
		startRot = Quaternion.LookRotation(root.InverseTransformDirection(tr.forward), root.InverseTransformDirection(tr.up));
	}

	private void FixedUpdate()
	{
		rootPosPrev = rootPos;
		rootPos = root.TransformPoint(anchorPoint);

		rootVelPrev = rootVel;
		// Displacement per step, not per second.
		rootVel = rootPos - rootPosPrev;
		// A tiny forward vector replaces near-zero movement, so the smoothed velocity keeps a
		// heading at rest.
		if (rootVel.magnitude < 0.001f)
		{
			rootVel = Vector3.forward * 0.001f;
		}
		rootVelSmooth = Vector3.Lerp(rootVelSmooth, rootVel, rootVelSmoothRate * Time.fixedDeltaTime);
		rootAccel = Vector3.Lerp(rootAccel, (rootVel - rootVelPrev) * rootAccelAmount, rootAccelSmoothRate * Time.fixedDeltaTime);

		Vector3 headPoint = root.TransformPoint(this.headPoint);

		// A value from 0 to 1 for how far the head lies to this transform's left. It enlarges the
		// effective head radius.
		dirPush = Mathf.Lerp(dirPush, Mathf.Clamp01(Vector3.Dot(-tr.right, (headPoint - tr.position).normalized)), dirPushSmoothRate * Time.fixedDeltaTime);

		// With headRadius 0.3, distance 0.2 and dirPush 0, the push is 0.1 × the offset ×
		// headPushAmount.
		Vector3 headPush = (tr.position - headPoint) * Mathf.Max(0f, headRadius - Vector3.Distance(tr.position, headPoint) + (dirPush)) * headPushAmount;
		headPushSmooth = Vector3.Lerp(headPushSmooth, headPush, headPushSmoothRate * Time.fixedDeltaTime);

		Debug.DrawRay(tr.position, headPushSmooth, Color.magenta);

		Quaternion rot = HairControl.HairLook(Quaternion.LookRotation(((-rootVelSmooth - rootAccel).normalized) + headPushSmooth + (root.rotation * Vector3.forward * Mathf.Sin((Time.time + waveOffset) * waveSpeed) * waveAmp), Vector3.up), lookRot);
		// The weight is speed plus acceleration times rotAmp * rotAmount, clamped to 1 by
		// Quaternion.Lerp. A still anchor therefore holds the rest pose.
		tr.rotation = Quaternion.Lerp(tr.rotation, Quaternion.Lerp(Quaternion.LookRotation(root.TransformDirection(startRot * Vector3.forward), root.TransformDirection(startRot * Vector3.up)), rot, (rootVelSmooth.magnitude + rootAccel.magnitude) * rotAmp * rotAmount), rotSmoothRate * Time.fixedDeltaTime);

		Debug.DrawRay(root.position, rootVelSmooth * 10f, Color.cyan);
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(root.TransformPoint(headPoint), headRadius);
	}
}
