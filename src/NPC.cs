/*
 * Drives one crowd character in one of three modes. Walk and Sit set the mode, and Standing is the
 * default. A walking NPC steers its Rigidbody toward a random point inside its current waypoint
 * and moves along the waypoint chain. A sitting NPC is kinematic. A standing NPC damps its own
 * velocity while grounded. Touching a water trigger starts a timed drown that deactivates the
 * object. Touching a player spin or dash trigger starts a stumble that pushes the NPC with a
 * fading force. The grounded flag changes only when something outside calls GroundCheck, so drag,
 * idle damping and stumble pushes depend on that caller.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class NPC : MonoBehaviour
{
	public enum npcState
	{
		Walking,
		Sitting,
		Standing
	};

	private Transform tr;
	private Rigidbody rb;
	private GameObject go;
	private Collider col;
	private Animator anim;
	/// <summary>
	/// Heading built in FixedUpdate while walking. Update reads it to orient the body, so the body
	/// lags by at most one physics step.
	/// </summary>
	private Quaternion rot = Quaternion.identity;
	public Transform body;
	public npcState state = npcState.Standing;
	public float targetSpeed = 0;
	public float accel = 1;
	public float sideVelDecel = 1;
	private bool stumbling = false;
	/// <summary>
	/// Counts down from stumbleDuration during a stumble. -1 marks that no stumble is running.
	/// </summary>
	private float stumbleTime = -1;
	public float stumbleDuration = 1;
	public float stumbleForce = 1;
	private Vector3 stumbleDir = Vector3.forward;
	public UnityEvent StumbleEvent;
	public AudioSource hitSound;
	public AudioSource yellSound;
	private float hitSoundPitch = 1;
	public AudioClip[] hitClips;

	private NPCWaypoint targetWaypoint;
	private Vector3 targetPoint;
	/// <summary>
	/// A quarter of the waypoint's radius, set in SetTargetWaypoint. For example, a radius of 0.5
	/// gives an arrival distance of 0.125.
	/// </summary>
	private float waypointCloseDist = 1;

	private Vector3 lookDir = Vector3.forward;
	public float turnRate = 1;

	/// <summary>
	/// Seconds between the first water contact and deactivation. It is never reset, so drowning
	/// happens only once.
	/// </summary>
	private float drownTimer = 1.5f;
	private bool drowning = false;
	public UnityEvent drownEvent;

	private void Awake()
	{
		tr = transform;
		rb = GetComponent<Rigidbody>();
		go = gameObject;
		col = GetComponent<Collider>();
		anim = GetComponent<Animator>();

		// The starting animator flags match the default Standing state.
		anim.SetBool("Walking", false);
		anim.SetBool("Standing", true);
		anim.SetBool("Sitting", false);

		// Per-instance speed jitter keeps crowds from marching in lockstep. For example, a
		// targetSpeed of 1 becomes anything from 0.5 to 1.5.
		targetSpeed += Random.Range(-0.5f, 0.5f);

		LevelManager lm = FindObjectOfType<LevelManager>();
		if (lm != null)
		{
			// The listener captures lm and reads tr.position when it fires, so the splash appears
			// where the NPC entered the water.
			drownEvent.AddListener(() =>
			{
				lm.DoSplash(tr.position);
			});
		}

		// The jittered hit pitch is stored as a base, so PlayHitSound varies around it without
		// drifting. The yell pitch is shifted once, in place.
		hitSoundPitch = hitSound.pitch + Random.Range(-0.1f, 0.1f);
		yellSound.pitch += Random.Range(-0.1f, 0.1f);
	}

	public void SetTargetWaypoint(NPCWaypoint point)
	{
		targetWaypoint = point;
		// A random spot inside the waypoint circle keeps NPCs that share a waypoint from
		// converging on one point.
		targetPoint = point.GetPoint();
		waypointCloseDist = point.radius * 0.25f;
	}

	public bool IsCloseToWaypoint()
	{
		// Compares only x and z, so a height difference between the NPC and the waypoint never
		// blocks arrival.
		Vector3 dist = new Vector3(targetPoint.x, 0, targetPoint.z) - new Vector3(tr.position.x, 0, tr.position.z);
		return (dist.sqrMagnitude <= waypointCloseDist * waypointCloseDist);
	}

	public Vector3 sitOffset;
	public Vector3 sitRotation;

	public void Walk()
	{
		state = npcState.Walking;
		anim.SetTrigger("Walk");
		anim.SetBool("Walking", true);
		anim.SetBool("Standing", false);
		anim.SetBool("Sitting", false);
		anim.SetFloat("WalkBlend", Random.value * 0.7f);
		// Animation speed follows walking speed and is slowed by the walk blend. For example,
		// targetSpeed 1, animWalkSpeed 1 and WalkBlend 0.4 give 1 - 0.2 = 0.8.
		anim.speed = targetSpeed * animWalkSpeed - anim.GetFloat("WalkBlend") * 0.5f;

		// Must be non-kinematic so the VelocityChange forces in FixedUpdate move it.
		rb.isKinematic = false;
	}

	public float animWalkSpeed = 1;

	private float blinkTime = 0;
	public int sitPoses = 4;
	public int eyesClosedPose = 4;
	private bool eyesClosed = false;
	public GameObject[] heldProps;
	public int standPoses = 4;

	public void Sit()
	{
		state = npcState.Sitting;
		anim.SetTrigger("Sit");
		anim.SetBool("Walking", false);
		anim.SetBool("Standing", false);
		anim.SetBool("Sitting", true);
		// The integer Random.Range excludes its upper bound, so pose runs from 0 to sitPoses - 1.
		// SitBlend receives pose + 1.
		int pose = Random.Range(0, sitPoses);
		if (pose < heldProps.Length)
			heldProps[pose].SetActive(true);
		if (pose == eyesClosedPose)
		{
			// Once set, this stops the blink countdown in FixedUpdate from ever triggering Blink.
			eyesClosed = true;
			anim.SetBool("EyesClosed", true);
		}
		anim.SetFloat("SitBlend", 1 + pose);
		anim.speed = Random.Range(0.8f, 1.2f);

		// Kinematic, so physics does not shift the NPC away from the chair it is parented to.
		rb.isKinematic = true;
	}

	public void BeginStanding()
	{
		// Only picks a pose and its prop; state is left as it was.
		int pose = Random.Range(0, standPoses);
		if (pose < heldProps.Length) heldProps[pose].SetActive(true);
		anim.SetFloat("StandBlend", 1 + pose);
		anim.speed = Random.Range(0.8f, 1.2f);
	}

	public void BeginStanding(List<int> excludePoses)
	{
		// An empty list goes straight to the unrestricted overload.
		if (excludePoses.Count == 0)
		{
			BeginStanding();
			return;
		}

		int pose = Random.Range(0, standPoses);
		// excludePoses holds 1-based values matching StandBlend, so the check uses pose + 1. For
		// example, excluding 2 rejects pose 1.
		while (excludePoses.Contains(pose + 1))
		{
			pose = Random.Range(0, standPoses);
		}
		if (pose < heldProps.Length) heldProps[pose].SetActive(true);
		anim.SetFloat("StandBlend", 1 + pose);
		anim.speed = Random.Range(0.8f, 1.2f);
	}

	private void FixedUpdate()
	{
		// Runs in every state, so a drowning NPC disappears about 1.5 seconds after it touches
		// water.
		if (drowning)
		{
			drownTimer -= Time.fixedDeltaTime;
			if (drownTimer <= 0)
			{
				go.SetActive(false);
			}
		}

		if (state == npcState.Walking)
		{
			// Returning here also skips the stumble countdown and blinking for a walker with no
			// target.
			if (targetWaypoint == null)
				return;

			// if close to waypoint get the next waypoint
			if (IsCloseToWaypoint())
			{
				// GetNextPoint returns the same waypoint when it has no successor, so the NPC
				// keeps wandering to new points inside it.
				SetTargetWaypoint(targetWaypoint.GetNextPoint());
			}

			if (!stumbling)
			{
				// Slerp turns lookDir part of the way each step. A larger turnRate closes more of
				// the gap.
				lookDir = Vector3.Slerp(lookDir, (targetPoint - tr.position).normalized, turnRate * Time.fixedDeltaTime);

				// Flattened to the horizontal plane so the heading stays upright whatever the
				// height of the target.
				rot = Quaternion.LookRotation(new Vector3(lookDir.x, 0, lookDir.z), Vector3.up);

				Vector3 fwd = rot * Vector3.forward;
				Vector3 side = rot * Vector3.right;

				float currentSpeed = Vector3.Dot(rb.velocity, fwd);
				float sideSpeed = Vector3.Dot(rb.velocity, side);

				// VelocityChange ignores mass. With accel 1 the forward error closes in one step.
				// For example, accel 0.5 with target 1.2 and current 0.8 adds 0.2. Sideways drift
				// is cancelled the same way through sideVelDecel.
				float velDelta = (targetSpeed - currentSpeed) * accel;
				float sideVelDelta = -sideSpeed * sideVelDecel;

				Vector3 force = rot * new Vector3(sideVelDelta, 0, velDelta);

				rb.AddForce(force, ForceMode.VelocityChange);
			}
		}
		else if (state != npcState.Sitting)	// standing around
		{
			// Idle braking removes velocity * accel each step, so accel 1 stops a grounded
			// standing NPC at once.
			if (grounded && !stumbling)
				rb.AddForce(-rb.velocity * accel, ForceMode.VelocityChange);
		}

		// The stumble countdown and push run only for walkers and standers while grounded. A
		// stumble that starts in the air waits until landing.
		if (state == npcState.Walking || state == npcState.Standing)
		{
			if (grounded)
			{
				// knock over
				if (stumbling)
				{
					stumbleTime -= Time.fixedDeltaTime;
					if (stumbleTime <= 0)
					{
						stumbling = false;
						stumbleTime = -1;
					}

					// The push scales with the square of the remaining time, clamped to 0–1.
					// Stumble time of 0.5 gives 0.25 * stumbleForce, and anything above 1 gives
					// full force. On the step where the time expires, it becomes -1 and the push
					// is zero.
					rb.AddForce(stumbleDir * stumbleForce * Mathf.Pow(Mathf.Clamp01(stumbleTime), 2), ForceMode.VelocityChange);
				}
			}
		}

		// Blinks come every 0.1 to 4 seconds. During a stumble the timer is still reset but no
		// Blink trigger is sent.
		blinkTime -= Time.fixedDeltaTime;
		if (blinkTime <= 0 && !eyesClosed)
		{
			blinkTime = Random.Range(0.1f, 4);
			if (!stumbling)
				anim.SetTrigger("Blink");
		}
	}

	private void Update()
	{
		if (state == npcState.Walking)
			body.rotation = Quaternion.LookRotation(rot * Vector3.up, rot * Vector3.forward);
	}

	private void OnTriggerEnter(Collider other)
	{
		// Disabling the collider prevents further trigger hits. The drowning flag makes drownEvent
		// fire once.
		if (other.CompareTag(LayerInfo.waterTag))
		{
			if (col != null)
				col.enabled = false;
			if (!drowning)
			{
				drowning = true;
				drownEvent.Invoke();
			}
		}
		// walking or standing around
		else if (state == npcState.Walking || state == npcState.Standing)
		{
			// Hits in the first second after the level loads are ignored.
			if (Time.timeSinceLevelLoad > 1)
			{
				if (other.CompareTag(LayerInfo.playerSpinTag))
				{
					Stumble(tr.position - other.transform.position);
				}
				else if (other.CompareTag(LayerInfo.playerDashTag))
				{
					// Adding the dasher root's velocity bends the push along the dash. For
					// example, offset (1,0,0) plus velocity (0,0,5) pushes mostly along z.
					Stumble(tr.position - other.transform.position + other.transform.root.GetComponent<Rigidbody>().velocity);
				}
			}
		}
		// sitting
		else if (state == npcState.Sitting)
		{
			if (Time.timeSinceLevelLoad > 1)
			{
				if (other.CompareTag(LayerInfo.playerSpinTag) || other.CompareTag(LayerInfo.playerDashTag))
				{
					// No direction is given here, so stumbleDir keeps its previous value. It is
					// not used for sitters anyway, because the push branch skips Sitting.
					Stumble();
				}
			}
		}
	}

	private void Stumble()
	{
		stumbling = true;
		stumbleTime = stumbleDuration;
		anim.SetTrigger("Stumble");

		if (state == npcState.Sitting)
		{
			anim.SetFloat("SitHitBlend", Random.value);
			anim.speed = Random.Range(0.8f, 1.2f);
		}

		StumbleEvent.Invoke();
	}

	private void Stumble(Vector3 dir)
	{
		Stumble();
		// Flattened and normalized. A purely vertical offset normalizes to zero, which gives no
		// push.
		stumbleDir = new Vector3(dir.x, 0, dir.z).normalized;

		// While walking, Update aligns the body's up axis with the heading, so localDir.y carries
		// the forward-back part of the push.
		Vector3 localDir = body.InverseTransformDirection(stumbleDir);

		anim.SetFloat("StumbleDirX", localDir.x);
		anim.SetFloat("StumbleDirY", localDir.y);
	}

	public void PlayHitSound()
	{
		hitSound.pitch = hitSoundPitch + Random.Range(-0.05f, 0.05f);
		// The integer Random.Range picks any clip index. Each hit varies pitch by ±0.05 around the
		// stored base.
		hitSound.PlayOneShot(hitClips[Random.Range(0, hitClips.Length)]);
	}

	private bool grounded = false;
	public float groundCastDistance = 1;
	public LayerMask groundMask;
	public float groundedDrag = 7;
	public float airDrag = 0;
	public void GroundCheck()
	{
		RaycastHit hit = new RaycastHit();
		// Ignores triggers so water and hit volumes do not count as ground. Drag switches between
		// ground and air values.
		grounded = Physics.Raycast(tr.position, Vector3.down, out hit, groundCastDistance, groundMask, QueryTriggerInteraction.Ignore);
		rb.drag = (grounded ? groundedDrag : airDrag);

		anim.SetBool("Falling", !grounded);
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		// Shows the ground-check ray length in the editor.
		Gizmos.DrawLine(transform.position, transform.position + Vector3.down * groundCastDistance);
	}

}
