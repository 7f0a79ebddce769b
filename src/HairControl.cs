/*
 * Drives two optional chains of hair segments and their blades from the character's movement state
 * on each physics step. Awake records each chain's attach parent, rest pose and blade offset, then
 * initializes its segments, which detaches them from the parent. FixedUpdate picks a mode per
 * chain from the CharacterSimple flags, turns the blades, and then gives each segment a target:
 * free spring motion, a curved ring around the character while spinning, or a path from the head
 * through the hand to the grapple point. Without a CharacterSimple the component runs in simple
 * mode, and the chains only move freely.
 */
using UnityEngine;

public class HairControl : MonoBehaviour
{
	private Transform tr;
	private CharacterSimple characterControl;
	private CharacterAnimation characterAnim;

	public Transform characterHolder;
	public Transform hand;
	public Transform handAlt;
	public Transform blade;
	public Transform bladeAlt;

	public HairSegment[] hairSegments;
	public HairSegment[] hairSegmentsAlt;
	private Transform hairParent;
	private Transform hairParentAlt;

	/// <summary>
	/// Set in Awake when no CharacterSimple is found. FixedUpdate then keeps both chains in Free
	/// mode, and the grapple path helpers return the origin.
	/// </summary>
	private bool simpleMode = false;

	public HairMode mode = HairMode.Free;
	public HairMode modeAlt = HairMode.Free;
	/// <summary>
	/// Recomputed on each Spin step. OnDrawGizmos also reads it, so the gizmo shows the last value
	/// computed.
	/// </summary>
	private float spinRadius = 1.0f;
	public float spinRadiusMin = 1.0f;
	public float spinRadiusMax = 1.0f;
	private float spinDir = 0f;
	private float spinCurve = 0f;
	public float spinCurveMax = 0f;
	public float spinCurveTwist = 1f;
	public float spinCurveTwistDistFactor = 0f;
	public float spinEffectPower = 1f;
	public float spinHeight = 0f;

	/// <summary>
	/// Local X offset of each blade, read in Awake. FixedUpdate resets the blade to it every step.
	/// </summary>
	private float bladeStartOffset = 0f;
	private float bladeStartOffsetAlt = 0f;
	public float bladeTipPos = 0f;
	public float bladeSpinSpeed = 1f;
	private float bladeSpin = 0f;
	private float bladeSpinAlt = 0f;

	private Vector3 hairStart = Vector3.zero;
	private Vector3 hairStartAlt = Vector3.zero;
	private Quaternion hairStartRot = Quaternion.identity;
	private Quaternion hairStartRotAlt = Quaternion.identity;

	public enum HairMode { Free, Spin, Grapple }

	private void Awake()
	{
		tr = transform;
		characterControl = GetComponent<CharacterSimple>();
		characterAnim = GetComponent<CharacterAnimation>();

		if (hairSegments.Length > 0)
		{
			// The parent is read before Initialize runs, because LooseSegment.Initialize unparents
			// every segment. hairStart and hairStartRot keep the first segment's rest pose in the
			// parent's space for the spin and grapple targets.
			hairParent = hairSegments[0].transform.parent;
			hairStart = hairSegments[0].transform.localPosition;
			hairStartRot = hairSegments[0].transform.localRotation;
			bladeStartOffset = blade.localPosition.x;

			for (int i = 0; i < hairSegments.Length; i++)
			{
				// Each segment gets its position along the chain as a value from 0 to 1. With 5
				// segments, i = 2 gives 2 / 4 = 0.5. Only index 0 is marked as the base.
				hairSegments[i].Initialize((i == 0), (i / (hairSegments.Length - 1f)), tr);
			}
		}

		if (hairSegmentsAlt.Length > 0)
		{
			hairParentAlt = hairSegmentsAlt[0].transform.parent;
			hairStartAlt = hairSegmentsAlt[0].transform.localPosition;
			hairStartRotAlt = hairSegmentsAlt[0].transform.localRotation;
			bladeStartOffsetAlt = bladeAlt.localPosition.x;

			for (int i = 0; i < hairSegmentsAlt.Length; i++)
			{
				hairSegmentsAlt[i].Initialize((i == 0), (i / (hairSegmentsAlt.Length - 1f)), tr);
			}
		}

		// simpleMode is decided after both chains are set up, so hair on a character without
		// CharacterSimple is still initialized and moves freely.
		if (characterControl == null)
		{
			simpleMode = true;
		}
	}

	private void FixedUpdate()
	{
		// hairParent is set only when the primary chain has segments. An empty primary chain
		// therefore stops all updates, including those for the alt chain.
		if (hairParent == null)
		{
			return;
		}
		if (!simpleMode && !characterControl.dead)
		{
			// The blade goes back to its rest offset every step. Only the grappled branch below
			// moves it to bladeTipPos.
			blade.localPosition = Vector3.right * bladeStartOffset;

			// The primary chain enters Spin only when there is no alt blade. With two blades, only
			// the alt chain spins, and the primary chain falls through to Grapple or Free.
			if (characterControl.spinning && bladeAlt == null)
			{
				mode = HairMode.Spin;
				bladeSpin = bladeSpinSpeed;
			}
			else if (characterControl.grappling || characterControl.grappled)
			{
				mode = HairMode.Grapple;
				if (characterControl.grappled)
				{
					bladeSpin = 0;
					blade.localPosition = Vector3.right * bladeTipPos;
				}
				else
				{
					bladeSpin = bladeSpinSpeed;
				}
			}
			else
			{
				mode = HairMode.Free;
				// The spin rate is the squared combined speed, applied in degrees per second. A
				// speed of 3 gives 9 * fixedDeltaTime degrees per step.
				bladeSpin = (characterControl.rb.velocity + characterControl.groundVel).sqrMagnitude;
			}
			blade.Rotate(Vector3.forward, bladeSpin * Time.fixedDeltaTime, Space.Self);

			if (bladeAlt != null)
			{
				bladeAlt.localPosition = Vector3.right * bladeStartOffsetAlt;

				if (characterControl.spinning)
				{
					modeAlt = HairMode.Spin;
					bladeSpinAlt = bladeSpinSpeed;
				}
				else
				{
					modeAlt = HairMode.Free;
					bladeSpinAlt = (characterControl.rb.velocity + characterControl.groundVel).sqrMagnitude;
				}
				// Negating the time step turns the alt blade the opposite way.
				bladeAlt.Rotate(Vector3.forward, bladeSpinAlt * -Time.fixedDeltaTime, Space.Self);
			}
		}
		else
		{
			// When the character is dead or in simple mode, the blades are left untouched and both
			// chains hang freely.
			mode = HairMode.Free;
			modeAlt = HairMode.Free;
		}

		bool crouching = false;
		if (characterControl != null)
		{
			// HairSegment.UpdateFree uses this flag to switch the character collision radius.
			crouching = characterControl.crouching;
		}
		if (mode == HairMode.Free)
		{
			for (int i = 0; i < hairSegments.Length; i++)
			{
				hairSegments[i].UpdateFree(crouching);
			}
		}
		else if (mode == HairMode.Spin)
		{
			// The yaw of the animation's back direction, in radians, measured from +Z toward +X.
			// This matches the Sin/Cos pair used below to place points on the ring.
			spinDir = Mathf.Atan2(characterAnim.holderChildBack.x, characterAnim.holderChildBack.z);
			// sin(progress^power * PI) is 0 at progress 0 and 1. With power 1 and progress 0.5 it
			// is 1, so spinCurve reaches spinCurveMax at mid-spin.
			float spinEffectFade = Mathf.Sin(Mathf.Pow(characterAnim.spinProgress, spinEffectPower) * Mathf.PI);
			spinCurve = spinCurveMax * spinEffectFade;

			// Half the character's spin radius minus one, with a floor of 0.5. A props radius of 4
			// gives 1, and a radius of 2 hits the 0.5 floor.
			spinRadius = Mathf.Max(0.5f, characterControl.props.spinRadius * 0.5f - 1f);

			for (int i = 0; i < hairSegments.Length; i++)
			{
				// Each segment is placed on the line from the head attach point to its own point
				// on a ring at spinHeight above the character. Each point is shifted in angle by i
				// * spinCurve, so the chain curls.
				hairSegments[i].UpdateSpin
					(hairParent.TransformPoint(hairStart),
					(new Vector3(tr.position.x, tr.position.y + spinHeight, tr.position.z) + new Vector3(Mathf.Sin(spinDir + (i * spinCurve)), 0 , Mathf.Cos(spinDir + (i * spinCurve))) * spinRadius),
					Quaternion.AngleAxis(spinCurve * spinCurveTwist / (1 - (i * spinCurveTwistDistFactor)), Vector3.up));
			}
		}
		else if (mode == HairMode.Grapple)
		{
			for (int i = 0; i < hairSegments.Length; i++)
			{
				// t = (i / (n - 1)) raised to a power clamped to 0.1–1, which shrinks as
				// normalizedGrappleDist grows. At distance 1 the power is 0.1, so the middle of
				// five segments sits at 0.5^0.1 ≈ 0.93. Each segment is oriented from the one
				// before it, and segment 0 is passed itself.
				hairSegments[i].UpdateGrapple(GetGrapplePathPoint(Mathf.Pow(i / (hairSegments.Length - 1f), Mathf.Clamp(1.1f - characterControl.normalizedGrappleDist, 0.1f, 1f))),
					-tr.forward, hairSegments[Mathf.Max(0, i - 1)].transform, hairParent.TransformDirection(hairStartRot * Vector3.left));
			}
		}
		else
		{
			mode = HairMode.Free;
		}

		// The alt chain is driven only when an alt blade exists, even if hairSegmentsAlt has
		// entries.
		if (bladeAlt != null)
		{
			if (modeAlt == HairMode.Free)
			{
				for (int i = 0; i < hairSegmentsAlt.Length; i++)
				{
					hairSegmentsAlt[i].UpdateFree(crouching);
				}
			}
			else if (modeAlt == HairMode.Spin)
			{
				// Uses the same spin geometry as the primary chain, anchored at the alt attach
				// point. The shared spin fields are overwritten with the same values.
				spinDir = Mathf.Atan2(characterAnim.holderChildBack.x, characterAnim.holderChildBack.z);
				float spinEffectFade = Mathf.Sin(Mathf.Pow(characterAnim.spinProgress, spinEffectPower) * Mathf.PI);
				spinCurve = spinCurveMax * spinEffectFade;

				spinRadius = Mathf.Max(0.5f, characterControl.props.spinRadius * 0.5f - 1f);

				for (int i = 0; i < hairSegmentsAlt.Length; i++)
				{
					hairSegmentsAlt[i].UpdateSpin(hairParentAlt.TransformPoint(hairStartAlt),
						(new Vector3(tr.position.x, tr.position.y + spinHeight, tr.position.z) + new Vector3(Mathf.Sin(spinDir + (i * spinCurve)), 0 , Mathf.Cos(spinDir + (i * spinCurve))) * spinRadius),
						Quaternion.AngleAxis(spinCurve * spinCurveTwist / (1 - (i * spinCurveTwistDistFactor)), Vector3.up));
				}
			}
			else if (modeAlt == HairMode.Grapple)
			{
				for (int i = 0; i < hairSegmentsAlt.Length; i++)
				{
					hairSegmentsAlt[i].UpdateGrapple(GetGrapplePathPointAlt(Mathf.Pow(i / (hairSegmentsAlt.Length - 1f), Mathf.Clamp(1.1f - characterControl.normalizedGrappleDist, 0.1f, 1f))),
						-tr.forward, hairSegmentsAlt[Mathf.Max(0, i - 1)].transform, hairParentAlt.TransformDirection(hairStartRotAlt * Vector3.left));
				}
			}
			else
			{
				modeAlt = HairMode.Free;
			}
		}
	}

	/// <summary>
	/// Converts a rotation whose forward is a hair direction into the segment's axes. Base or
	/// half-rotated segments look along the input's up, with left as up. All others use the flipped
	/// pair: down, with right as up.
	/// </summary>
	public static Quaternion HairLook(Quaternion rot, bool isBase, bool rotateHalf)
	{
		if (isBase || rotateHalf)
		{
			return Quaternion.LookRotation(rot * Vector3.up, rot * Vector3.left);
		}
		else
		{
			return Quaternion.LookRotation(rot * Vector3.down, rot * Vector3.right);
		}
	}

	/// <summary>
	/// rotateHalf is passed as false, so only isBase selects the first variant.
	/// </summary>
	public static Quaternion HairLook(Quaternion rot, bool isBase)
	{
		return HairLook(rot, isBase, false);
	}

	/// <summary>
	/// Maps t from 0 to 1 onto a two-part path. The first half runs from the head attach point to
	/// the hand. The second half runs straight from the hand to the grapple point.
	/// </summary>
	private Vector3 GetGrapplePathPoint(float t)
	{
		if (!simpleMode)
		{
			t = Mathf.Clamp01(t);
			if (t < 0.5f)
			{
				// The bow is max(0, sin(2πt)^0.2 - 0.4), subtracted along characterHolder.forward.
				// At t = 0.25 it is 0.6, and it returns to 0 at t = 0.5, where the hand is
				// reached.
				return Vector3.Lerp(hairParent.TransformPoint(hairStart), hand.position, t * 2f) - (characterHolder.forward * Mathf.Max(0f, Mathf.Pow(Mathf.Sin(t * 2f * Mathf.PI), 0.2f) - 0.4f));
			}
			else
			{
				return Vector3.Lerp(hand.position, characterControl.finalGrapplePoint, (t - 0.5f) * 2f);
			}
		}
		return Vector3.zero;
	}
	private Vector3 GetGrapplePathPointAlt(float t)
	{
		if (!simpleMode)
		{
			t = Mathf.Clamp01(t);
			if (t < 0.5f)
			{
				return Vector3.Lerp(hairParentAlt.TransformPoint(hairStartAlt), handAlt.position, t * 2f) - (characterHolder.forward * Mathf.Max(0f, Mathf.Pow(Mathf.Sin(t * 2f * Mathf.PI), 0.2f) - 0.4f));
			}
			else
			{
				return Vector3.Lerp(handAlt.position, characterControl.finalGrapplePoint, (t - 0.5f) * 2f);
			}
		}
		return Vector3.zero;
	}

	/// <summary>
	/// While spinning, draws the ring and the spinDir point, plus green dots on the segments. While
	/// grappling, samples the path every 0.01 of t.
	/// </summary>
	private void OnDrawGizmos()
	{
		if (hairParent != null && characterControl != null)
		{
			if (characterControl.spinning)
			{
				Gizmos.color = Color.red;
				Gizmos.DrawWireSphere(new Vector3(tr.position.x, hairParent.position.y, tr.position.z), spinRadius);
				Gizmos.DrawSphere(new Vector3(tr.position.x, hairParent.position.y, tr.position.z) + (new Vector3(Mathf.Sin(spinDir), 0 , Mathf.Cos(spinDir)) * spinRadius), 0.05f);
				Gizmos.color = Color.green;
				for (int i = 0; i < hairSegments.Length; i++)
				{
					Gizmos.DrawSphere(hairSegments[i].transform.position, 0.02f);
				}
			}

			if (characterControl.grappling || characterControl.grappled)
			{
				Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
				for (float t = 0f; t <= 1f; t += 0.01f)
				{
					Gizmos.DrawWireSphere(GetGrapplePathPoint(t), 0.02f);
				}
			}
		}

		if (hairParentAlt != null && characterControl != null)
		{
			if (characterControl.spinning)
			{
				Gizmos.color = Color.red;
				Gizmos.DrawWireSphere(new Vector3(tr.position.x, hairParentAlt.position.y, tr.position.z), spinRadius);
				Gizmos.DrawSphere(new Vector3(tr.position.x, hairParentAlt.position.y, tr.position.z) + (new Vector3(Mathf.Sin(spinDir), 0 , Mathf.Cos(spinDir)) * spinRadius), 0.05f);
				Gizmos.color = Color.green;
				for (int i = 0; i < hairSegmentsAlt.Length; i++)
				{
					Gizmos.DrawSphere(hairSegmentsAlt[i].transform.position, 0.02f);
				}
			}

			if (characterControl.grappling || characterControl.grappled)
			{
				Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
				for (float t = 0f; t <= 1f; t += 0.01f)
				{
					Gizmos.DrawWireSphere(GetGrapplePathPointAlt(t), 0.02f);
				}
			}
		}
	}

	/// <summary>
	/// Initialize unparented the segments, so they do not follow the character's active state.
	/// These methods switch both chains together.
	/// </summary>
	public void ActivateSegments()
	{
		for (int i = 0; i < hairSegments.Length; i++)
		{
			hairSegments[i].transform.gameObject.SetActive(true);
		}
		for (int i = 0; i < hairSegmentsAlt.Length; i++)
		{
			hairSegmentsAlt[i].transform.gameObject.SetActive(true);
		}
	}

	public void DeactivateSegments()
	{
		for (int i = 0; i < hairSegments.Length; i++)
		{
			hairSegments[i].transform.gameObject.SetActive(false);
		}
		for (int i = 0; i < hairSegmentsAlt.Length; i++)
		{
			hairSegmentsAlt[i].transform.gameObject.SetActive(false);
		}
	}
}
