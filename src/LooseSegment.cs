/*
 * Moves one detached segment toward a point on its former parent and steers its rotation from its
 * own motion. Initialize unparents it and stores its local rest position. Each UpdateMotion places
 * it, derives velocity and acceleration by finite differences, pushes it away from the character,
 * and rotates it through a smoothed angular velocity.
 */
using UnityEngine;

[System.Serializable]
public class LooseSegment
{
	public Transform transform;
	protected Transform parent;
	protected Transform character;

	protected float normalizedIndex = 1f;
	protected bool isBase = false;
	protected Vector3 localStart = Vector3.zero;

	protected Vector3 velocity = Vector3.zero;
	protected Vector3 velPrev = Vector3.zero;
	protected Vector3 accel = Vector3.zero;
	protected Quaternion rotVel = Quaternion.identity;
	protected Vector3 prevPos = Vector3.zero;

	public float rotationDirRate = 1f;
	protected Quaternion targetRot = Quaternion.identity;
	protected Vector3 angularVel = Vector3.zero;
	public float angularVelSmoothing = 1f;
	public float rotationRate = 1f;

	public bool rotateHalf = false;

	public float velocityFactor = 0.1f;
	public float downLookAmount = 1f;
	public float backLookAmount = 1f;
	public float sideLookAmount = 0f;

	public float stretch = 0f;

	/// <summary>
	/// At infinity the segment snaps to its target. Posed modes set it to 0 so that motion eases
	/// back in.
	/// </summary>
	protected float lerpSpeed = float.PositiveInfinity;

	public float charCollideRadius = 0f;
	public float collideAvoidForce = 0f;

	public virtual void Initialize(bool first, float index, Transform root)
	{
		isBase = first;
		normalizedIndex = index;
		character = root;
		parent = transform.parent;
		localStart = transform.localPosition;
		// The parent is stored because the target is still computed in its space after
		// unparenting.
		transform.parent = null;
	}

	public virtual void UpdateMotion()
	{
		Vector3 targetPos = parent.TransformPoint(localStart + (Vector3.left * stretch));
		// Easing lasts until lerpSpeed reaches 1 / fixedDeltaTime. At 50 Hz that is 25 steps after
		// a reset, since lerpSpeed grows by 2 per step. Base segments always snap.
		if (lerpSpeed < 1f / Time.fixedDeltaTime && !isBase)
		{
			transform.position = Vector3.Lerp(transform.position, targetPos, Mathf.Max(50, lerpSpeed) * Time.fixedDeltaTime);
			lerpSpeed += 2f;
		}
		else
		{
			transform.position = targetPos;
		}
		velPrev = velocity;
		velocity = (transform.position - prevPos) / Time.fixedDeltaTime;
		accel = (velocity - velPrev) / Time.fixedDeltaTime;
		prevPos = transform.position;

		Vector3 collideAvoidVel = Vector3.zero;

		Vector3 posOnGround = new Vector3(transform.position.x, 0f, transform.position.z);
		Vector3 charPosOnGround = new Vector3(character.position.x, 0f, character.position.z);
		float groundCharDist = Vector3.Distance(posOnGround, charPosOnGround);
		// Uses flat XZ distance. The push fades linearly to zero at the radius, so at half the
		// radius it is 0.5 * collideAvoidForce times the offset.
		if (groundCharDist < charCollideRadius)
		{
			collideAvoidVel = (posOnGround - charPosOnGround) * collideAvoidForce * (1 - (groundCharDist / charCollideRadius));
		}

		Vector3 appliedVelAverage = (Vector3.Lerp(velocity.normalized, accel.normalized, 0.5f) * velocity.magnitude) - collideAvoidVel;
		Vector3 upForward = -character.forward;
		Vector3 velOnGround = new Vector3(appliedVelAverage.x, 0f, appliedVelAverage.z);
		// Up tilts from the character's back toward world up as horizontal speed grows. Lerp
		// clamps, so a squared speed of 1 or more gives world up.
		Vector3 blendedUp = Vector3.Lerp(upForward, Vector3.up, velOnGround.sqrMagnitude);
		Vector3 up = blendedUp.normalized;

		Vector3 lookDir = Vector3.Lerp((-character.forward * backLookAmount) + (character.right * sideLookAmount), Vector3.down, downLookAmount);
		targetRot = Quaternion.Lerp(targetRot, HairControl.HairLook(Quaternion.LookRotation(Vector3.Lerp(lookDir, -appliedVelAverage.normalized, appliedVelAverage.magnitude * velocityFactor), up), isBase, rotateHalf),
			rotationDirRate * Time.fixedDeltaTime);
		rotVel = Quaternion.Inverse(transform.rotation) * targetRot;
		// The delta quaternion's xyz part times w, divided by the step, approximates an angular
		// velocity. It is smoothed before being applied.
		angularVel = Vector3.Lerp(angularVel, new Vector3(rotVel.x, rotVel.y, rotVel.z) * rotVel.w / Time.fixedDeltaTime,
			angularVelSmoothing * Time.fixedDeltaTime);

		transform.Rotate(angularVel * rotationRate);
	}
}
