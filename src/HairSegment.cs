/*
 * Gives a loose hair segment a collision radius that changes with crouching, plus two posed modes.
 * Free runs the inherited spring motion, while Spin and Grapple place the segment directly and
 * reset lerpSpeed.
 */
using UnityEngine;

[System.Serializable]
public class HairSegment : LooseSegment
{
	[System.NonSerializedAttribute]
	public float initialCharRadius = 1f;
	public float crouchRadius = 1f;

	public override void Initialize(bool first, float index, Transform root)
	{
		base.Initialize(first, index, root);

		// Keeps the inspector radius so UpdateFree can restore it after crouching.
		initialCharRadius = charCollideRadius;
	}

	public void UpdateFree()
	{
		UpdateMotion();
	}

	public void UpdateFree(bool crouching)
	{
		charCollideRadius = (crouching) ? crouchRadius : initialCharRadius;
		UpdateMotion();
	}

	public override void UpdateMotion()
	{
		base.UpdateMotion();
	}

	public void UpdateSpin(Vector3 start, Vector3 end, Quaternion twist)
	{
		// With lerpSpeed at zero, the next UpdateMotion eases back toward the rest target instead
		// of snapping.
		lerpSpeed = 0;
		// normalizedIndex places the segment between the attach point (0) and the ring point (1).
		transform.position = Vector3.Lerp(start, end, normalizedIndex);
		transform.rotation = twist * HairControl.HairLook(Quaternion.LookRotation((end - start).normalized, Vector3.up), isBase || rotateHalf);
	}

	public void UpdateGrapple(Vector3 point, Vector3 backDir, Transform prevSegment, Vector3 startRot)
	{
		lerpSpeed = 0;
		transform.position = point;
		if (isBase || rotateHalf)
		{
			transform.rotation = HairControl.HairLook(Quaternion.LookRotation(startRot, Vector3.up), true);
		}
		else
		{
			// Non-base segments point away from the previous segment. Their up vector blends from
			// world up toward backDir along the chain.
			transform.rotation = HairControl.HairLook(Quaternion.LookRotation((transform.position - prevSegment.position).normalized, Vector3.Slerp(Vector3.up, backDir, normalizedIndex)), false);
		}
	}
}
