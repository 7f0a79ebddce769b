/*
 * Drives a rival character along a chain of waypoints by producing synthetic input. FixedUpdate
 * steers toward the target waypoint and advances once the body is inside it. Update triggers jumps
 * and crouches from the current waypoint's type, and short coroutines raise one-frame press flags
 * that the input getters return. A waypoint not reached within its maxReachTime is skipped by
 * moving the body kinematically onto it, and StopRacing ends all of this.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(CharacterSimple))]
public class RaceRivalAgent : CharacterInput
{
	/// <summary>
	/// Smoothed steering direction, returned by GetMoveInput.
	/// </summary>
	private Vector3 targetDir = Vector3.zero;
	/// <summary>
	/// targetPoint is the waypoint being run toward; curPoint is the last one reached, whose type
	/// and actions drive jumps, crouches and presses.
	/// </summary>
	public RaceRivalWaypoint targetPoint;
	[System.NonSerialized]
	public RaceRivalWaypoint curPoint;
	public float turnRate = 20f;
	public float jumpEndLag = 0.5f;
	/// <summary>
	/// Seconds since curPoint was reached, compared against curPoint.maxReachTime.
	/// </summary>
	private float wayPointTime = 0f;
	private bool skippingPoint = false;
	private bool jumping = false;
	private bool jumpHold = false;
	private bool jumpPressed = false;
	private bool crouchHold = false;
	private bool crouchHoldPrev = false;
	private bool crouchPressed = false;
	private bool dashPressed = false;
	private bool spinPressed = false;
	private bool divePressed = false;
	private bool grapplePressed = false;

	protected override void Awake()
	{
		rb = GetComponent<Rigidbody>();
		cs = GetComponent<CharacterSimple>();
		AdvancePoint(true);
	}

	protected override void FixedUpdate()
	{
		// While a skip runs, input is cleared every step so steering does not act during the
		// kinematic move.
		if (targetPoint == null || curPoint == null || skippingPoint)
		{
			ResetInput();
			return;
		}
		wayPointTime += Time.fixedDeltaTime;
		if (wayPointTime > curPoint.maxReachTime)
		{
			StartCoroutine(SkipWaypoint(rb.position));
			return;
		}
		Vector3 offset = targetPoint.transform.position - rb.position;
		// Lerp factor is turnRate × step: at 20 and 0.02 s it is 0.4, so the direction moves 40%
		// of the way each step. Vector3.Lerp clamps factors above 1.
		targetDir = Vector3.Lerp(targetDir, offset.normalized, turnRate * Time.fixedDeltaTime);
		if (targetPoint.ContainsPoint(rb.position))
		{
			AdvancePoint();
		}
	}

	/// <summary>
	/// With first, the assigned targetPoint becomes curPoint without moving on, so both name the
	/// start waypoint until the body is inside it. At the end of the chain targetPoint becomes
	/// null, which halts FixedUpdate and Update.
	/// </summary>
	public void AdvancePoint(bool first = false)
	{
		curPoint = targetPoint;
		if (!first)
			targetPoint = targetPoint.nextPoint;
		wayPointTime = 0f;
		if (curPoint != null)
		{
			LevelNPC npc;
			if (TryGetComponent<LevelNPC>(out npc))
			{
				npc.UpdateSpawnPosition(curPoint);
			}
			if (curPoint.actions.Length > 0)
			{
				StartCoroutine(DoActions());
			}
			if (curPoint.type == RaceRivalWaypoint.WaypointType.Grapple)
			{
				StartCoroutine(DoGrapple());
			}
		}
	}

	public void StopRacing()
	{
		StopAllCoroutines();
		curPoint = targetPoint = null;
		// A skip cut short gives the body back to physics, as the skip's own end does.
		if (skippingPoint)
		{
			rb.isKinematic = false;
			rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
		}
		skippingPoint = false;
		wayPointTime = 0f;
		ResetInput();
		cs.ResetStates();
	}

	private void Update()
	{
		if (targetPoint == null || curPoint == null) { return; }
		float distTo = Vector3.Distance(rb.position, curPoint.tr.position);
		// Jumps on Jump or CrouchJump waypoints when grounded and within jumpRadius, where 0 means
		// any distance, or on WallJump waypoints when on a wall and not grounded. jumping blocks a
		// repeat until DoJump finishes.
		if (!jumping && ((curPoint.type == RaceRivalWaypoint.WaypointType.Jump || curPoint.type == RaceRivalWaypoint.WaypointType.CrouchJump) && cs.grounded && (curPoint.jumpRadius == 0f || distTo < curPoint.jumpRadius) || (curPoint.type == RaceRivalWaypoint.WaypointType.WallJump && cs.wallGrounded && !cs.grounded)))
		{
			StartCoroutine(DoJump(curPoint.jumpDuration));
		}
		// crouchPressed is true only on the frame crouchHold turns on.
		crouchHoldPrev = crouchHold;
		crouchHold = curPoint.type == RaceRivalWaypoint.WaypointType.Crouch ||  (curPoint.type == RaceRivalWaypoint.WaypointType.CrouchJump && (curPoint.jumpRadius == 0f || distTo < curPoint.jumpRadius));
		crouchPressed = crouchHold && !crouchHoldPrev;
	}

	/// <summary>
	/// The press comes one frame after start and the hold lasts duration seconds, after which
	/// jumping stays set for jumpEndLag more. Example: duration 0.3 and lag 0.5 block a new jump
	/// for about 0.8 s plus two frames.
	/// </summary>
	private IEnumerator DoJump(float duration)
	{
		// Set before the first yield, so Update starts no second jump while this one waits.
		jumping = true;
		yield return null;
		jumpPressed = true;
		jumpHold = true;
		yield return null;
		jumpPressed = false;
		yield return new WaitForSeconds(duration);
		jumpHold = false;
		yield return new WaitForSeconds(jumpEndLag);
		jumping = false;
	}

	/// <summary>
	/// Delays add up: delays of 0.2 and 0.3 fire at 0.2 s and 0.5 s. The actions array is read
	/// once, so its actions keep firing after curPoint changes unless StopRacing stops this
	/// coroutine.
	/// </summary>
	private IEnumerator DoActions()
	{
		foreach(RaceRivalWaypoint.WaypointAction action in curPoint.actions)
		{
			yield return new WaitForSeconds(action.delay);
			switch(action.type)
			{
				case RaceRivalWaypoint.ActionType.Dash:
					StartCoroutine(DoDash());
					break;
				case RaceRivalWaypoint.ActionType.Spin:
					StartCoroutine(DoSpin());
					break;
				case RaceRivalWaypoint.ActionType.Dive:
					StartCoroutine(DoDive());
					break;
			}
		}
	}

	/// <summary>
	/// Each press helper holds its flag for exactly one frame.
	/// </summary>
	private IEnumerator DoDash()
	{
		dashPressed = true;
		yield return null;
		dashPressed = false;
	}

	private IEnumerator DoSpin()
	{
		spinPressed = true;
		yield return null;
		spinPressed = false;
	}

	private IEnumerator DoDive()
	{
		divePressed = true;
		yield return null;
		divePressed = false;
	}

	private IEnumerator DoGrapple()
	{
		grapplePressed = true;
		yield return null;
		grapplePressed = false;
	}

	public override Vector3 GetMoveInput()
	{
		return F.Flatten(targetDir);
	}

	public override bool GetJumpButton()
	{
		return jumpHold;
	}

	public override bool GetJumpButtonDown()
	{
		return jumpPressed;
	}

	public override bool GetDashButtonDown()
	{
		return dashPressed;
	}

	public override bool GetGrappleButtonDown(Vector3 grappleDir)
	{
		return grapplePressed;
	}

	public override Vector3 GetGrappleDir()
	{
		return F.FlatNormalize(targetPoint.transform.position - rb.position);
	}

	public override bool GetSpinButtonDown()
	{
		return spinPressed;
	}

	public override bool GetCrouchButton()
	{
		return crouchHold;
	}

	public override bool GetCrouchButtonDown()
	{
		// A dive is reported as a crouch press.
		return crouchPressed || divePressed;
	}

	/// <summary>
	/// Makes the body kinematic and moves it each physics step toward one unit above targetPoint,
	/// then restores physics, resets the timer and resets character states. t grows by two fixed
	/// steps per iteration, once in the body and once in the loop header, so at 0.02 s it takes
	/// about 26 steps.
	/// </summary>
	private IEnumerator SkipWaypoint(Vector3 start)
	{
		skippingPoint = true;
		rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		rb.isKinematic = true;
		for (float t = 0f; t <= 1f; t += Time.fixedDeltaTime)
		{
			t += Time.fixedDeltaTime;
			rb.position = Vector3.Lerp(start, targetPoint.transform.position + Vector3.up, F.QuadraticSmooth(t));
			yield return new WaitForFixedUpdate();
		}
		rb.isKinematic = false;
		rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
		skippingPoint = false;
		wayPointTime = 0f;
		cs.ResetStates();
	}

	/// <summary>
	/// Also clears jumping, so Update may start a new jump even while an earlier DoJump coroutine
	/// is still running.
	/// </summary>
	public void ResetInput()
	{
		targetDir = Vector3.zero;
		jumpHold = false;
		jumpPressed = false;
		jumping = false;
		crouchHold = false;
		crouchHoldPrev = false;
		crouchPressed = false;
		dashPressed = false;
		spinPressed = false;
		divePressed = false;
		grapplePressed = false;
	}

	/// <summary>
	/// Draws an editor line from the agent to its target waypoint.
	/// </summary>
	private void OnDrawGizmos()
	{
		if (targetPoint == null) { return; }
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(transform.position, targetPoint.transform.position);
	}
}
