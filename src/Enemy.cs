/*
 * Pooled physics enemy. Each FixedUpdate counts down its timers, refreshes the vector to the
 * player, checks for crushing and starts despawning when too far away. It then runs GroundCheck,
 * Rotate, Move and DeathCheck in that order, with subclasses filling in the virtual hooks. Player
 * spin and dash triggers build an Impact that deals damage and knockback, and while knockback
 * lasts, collisions with other enemies pass the impact on at the current, decaying force. Activate
 * resets all per-life state and starts a spawn coroutine; dying raises events, and DeathCheck
 * returns the object to the pool about a second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A value type, so each receiver gets its own copy. The sender lets EvaluateCollision skip raising
/// an event when hitting back into the enemy that caused the impact.
/// </summary>
public struct Impact {
	public float damageAmount;
	public Vector3 knockbackDir;
	public float knockbackForce;
	public Transform sender;
	public Impact(float damage, Vector3 dir, float force, Transform send) {
		damageAmount = damage;
		knockbackDir = dir;
		knockbackForce = force;
		sender = send;
	}

	/// <summary>
	/// Scales only the knockback force: Scaled(0.5) on force 4 gives force 2 with the same damage,
	/// direction and sender.
	/// </summary>
	public Impact Scaled(float factor) {
		return new Impact(damageAmount, knockbackDir, knockbackForce * factor, sender);
	}
}

public class Enemy : PoolObject, IPlayerHittable {
	public EnemyType enemyType;
	[System.NonSerialized]
	public CharacterSimple player;
	protected Quaternion moveRot = Quaternion.identity;
	public float maxMoveSpeed = 1;
	public float accel = 1;
	public float sideVelDampening = 0;
	public float oppositeAccelFactor = 1; // opposite meaning away from the player
	protected Transform tr;
	protected Rigidbody rb;
	/// <summary>
	/// Both are refreshed at the start of each FixedUpdate. With no player they are zero, so the
	/// despawn distance check never fires.
	/// </summary>
	protected float distToPlayerSqr = 0;
	protected Vector3 dirToPlayer = Vector3.zero;

	protected bool grounded = false;
	/// <summary>
	/// Compared with grounded in Move to detect the step of landing or take-off.
	/// </summary>
	protected bool wasGrounded = false;
	public float groundCheckDistance;
	public LayerMask groundCheckMask;
	public bool isGrounded { get { return grounded; } }
	protected RaycastHit groundHit = new RaycastHit();
	public RaycastHit lastGroundHit { get { return groundHit; } }
	/// <summary>
	/// Motion of the surface under the enemy, applied in Move through Translate and Rotate rather
	/// than through the Rigidbody.
	/// </summary>
	protected Vector3 groundVel = Vector3.zero;
	protected Vector3 groundAngVel = Vector3.zero;
	public Events.SingleVector3 landEvent;
	/// <summary>
	/// Seconds since last grounded; a landing raises landEvent only after more than 0.2 s in the
	/// air.
	/// </summary>
	private float airTime = 0;

	/// <summary>
	/// Runs from 1 down to 0; Damage clamps it to that range.
	/// </summary>
	protected float health = 1;
	protected bool dead = false;
	/// <summary>
	/// Seconds since death. DeathCheck deactivates after 1 s unless DelayDeactivation keeps
	/// resetting it.
	/// </summary>
	private float deadTime = 0;
	public LayerMask groundSpawnMask;
	public bool isDead { get { return dead; } }
	public UnityEvent dieEvent;
	public Events.SingleVector3 dieCollectEvent;
	protected bool spawning = false;
	protected bool despawning = false;
	protected float spawnProgress = 0;
	protected float despawnProgress = 0;
	public float spawnRate = 1;
	public float spawnDepth = 1;
	public float despawnDist = 50;
	/// <summary>
	/// Set by Damage. Only an enemy that took damage raises dieCollectEvent, so a death by falling
	/// or crushing alone doesn't.
	/// </summary>
	private bool hasBeenHit = false;
	public bool isSpawning { get { return spawning; } }
	public Events.SingleVector3 spawnEvent;
	public float knockbackAmount = 1;
	/// <summary>
	/// While above zero the enemy counts as knocked back: EvaluateCollision passes impacts on and
	/// OnTriggerStay skips the separation push.
	/// </summary>
	protected float knockbackForce = 0;
	protected Vector3 knockbackDir = Vector3.zero;
	public float knockbackDecayRate = 1;
	public float velocityMatchAmount = 1;

	protected Impact lastImpact;
	/// <summary>
	/// Countdown after a received impact; an impact arriving before it reaches 0 is ignored.
	/// </summary>
	private float impactTime = 0;
	public float impactDuration = 0.1f;
	private float sendImpactTime = 0;
	public Events.SingleVector3 sendEnemyImpactEvent;
	public float spaceForce = 1;

	public float minFallHeight = -100;

	protected override void Awake() {
		base.Awake();
		tr = transform;
		rb = GetComponent<Rigidbody>();
	}

	/// <summary>
	/// Advances spawnProgress once per physics step; at spawnRate 1 and a 0.02 s step it reaches 1
	/// after 50 steps. The loop also ends if spawning is cleared, the enemy dies or an impact
	/// forces progress to 1, and SpawnEnd runs in every case.
	/// </summary>
	IEnumerator Spawn() {
		while (spawning && spawnProgress < 1 && !dead) {
			spawnProgress += spawnRate * Time.fixedDeltaTime;
			SpawnCycle();
			yield return new WaitForFixedUpdate();
		}
		SpawnEnd();
	}

	protected virtual void SpawnStart() {
		// Stops a second coroutine from starting while one runs. Activate clears spawning first,
		// so each new life gets one.
		if (!spawning) {
			spawning = true;
			StartCoroutine(Spawn());
		}
	}

	protected virtual void SpawnCycle() { }

	protected virtual void SpawnEnd() {
		spawning = false;
	}

	protected IEnumerator Despawn() {
		// Uses spawnRate too, so despawning takes as long as spawning; death ends the loop early.
		while (despawning && despawnProgress < 1 && !dead) {
			despawnProgress += spawnRate * Time.fixedDeltaTime;
			DespawnCycle();
			yield return new WaitForFixedUpdate();
		}
		DespawnEnd();
	}

	public virtual void DespawnStart() {
		// An enemy already back in the pool can't start despawning.
		if (!despawning && active) {
			despawning = true;
			StartCoroutine(Despawn());
		}
	}

	protected virtual void DespawnCycle() { }

	protected virtual void DespawnEnd() {
		despawning = false;
		// A dead enemy is left for DeathCheck to deactivate after its delay.
		if (!dead) {
			Deactivate();
		}
	}

	void FixedUpdate() {
		// Timers stop at exactly 0, which ReceiveImpact and EvaluateCollision test for.
		impactTime = Mathf.Max(0, impactTime - Time.fixedDeltaTime);
		sendImpactTime = Mathf.Max(0, sendImpactTime - Time.fixedDeltaTime);
		if (player != null) {
			distToPlayerSqr = (player.transform.position - tr.position).sqrMagnitude;
			dirToPlayer = (player.transform.position - tr.position).normalized;
		} else {
			distToPlayerSqr = 0;
			dirToPlayer = Vector3.zero;
		}

		// Crushed reads the collisions gathered since the last step, so the list is cleared only
		// afterwards, ready for the next step's contacts.
		if (Crushed()) Die();
		lastCollisions.Clear();

		// Squared comparison with no square root: a despawnDist of 50 means a squared distance
		// above 2500.
		if (distToPlayerSqr > despawnDist * despawnDist) {
			DespawnStart();
		}

		// Order matters: Move reads the grounded state and groundHit that GroundCheck has just
		// produced.
		GroundCheck();
		Rotate();
		Move();
		DeathCheck();
	}

	protected virtual void Rotate() {
	}

	protected virtual void Move() {
		if (grounded) {
			// On landing, the platform velocity the Rigidbody carried is taken out, because
			// Translate now applies the platform's motion directly.
			if (!wasGrounded) {
				rb.velocity -= groundVel;
				if (airTime > .2f) landEvent.Invoke(groundHit.point);
			}
			tr.Translate(groundVel * Time.fixedDeltaTime, Space.World);
			tr.Rotate(groundAngVel, Space.World);
			airTime = 0;
		} else {
			// On take-off the platform's motion is handed back to the Rigidbody before groundVel
			// is cleared, so the enemy keeps that momentum.
			if (wasGrounded) rb.velocity += groundVel;
			groundVel = Vector3.zero;
			groundAngVel = Vector3.zero;
			airTime += Time.fixedDeltaTime;
		}

		if (knockbackForce > 0) {
			Vector3 overallKnockbackDir = knockbackDir * knockbackForce;
			// When grounded, the push is flattened onto the ground plane and rescaled to the full
			// force, so knockback slides along slopes.
			if (grounded) overallKnockbackDir = Vector3.ProjectOnPlane(overallKnockbackDir, groundHit.normal).normalized * knockbackForce;
			rb.AddForce(overallKnockbackDir, ForceMode.VelocityChange);
			Debug.DrawRay(rb.position, overallKnockbackDir, Color.blue);
		}
		// Linear decay: force 5 with knockbackDecayRate 10 and a 0.02 s step loses 0.2 per step
		// and reaches 0 after 25 steps.
		knockbackForce = Mathf.Max(0, knockbackForce - knockbackDecayRate * Time.fixedDeltaTime);

		// Initialize can set minFallHeight from the level's fall limit.
		if (rb.position.y < minFallHeight) {
			Die();
		}
	}

	protected virtual void GroundCheck() {
		// The base version only clears groundHit and leaves grounded unchanged.
		groundHit = new RaycastHit();
	}

	protected virtual void Damage(float amount) {
		hasBeenHit = true;
		// From health 1, damage of 0.4 leaves 0.6, then 0.2, and a third hit clamps to 0 and calls
		// Die.
		health = Mathf.Clamp01(health - amount);
		if (health <= 0 && !dead) Die();
	}

	protected virtual void KnockBack(Vector3 dir, float force, Vector3 velocityMatch) {
		knockbackDir = dir;
		// A weaker hit keeps the stronger remaining force but still takes the new direction.
		if (force > knockbackForce) knockbackForce = force;
		// The matched velocity counts only as far as it points along the knockback. With dir
		// (1,0,0), force 2, velocityMatch (4,0,0) and velocityMatchAmount 1, the velocity becomes
		// (6,0,0). A velocityMatch that points the other way, or is zero, adds nothing.
		rb.velocity = dir * force + velocityMatch * Mathf.Clamp01(Vector3.Dot(knockbackDir, velocityMatch.normalized)) * velocityMatchAmount;
	}

	/// <summary>
	/// Entry point without velocity matching. With impactDuration 0.1 and a 0.02 s step, impacts in
	/// the next five steps are ignored.
	/// </summary>
	public virtual void ReceiveImpact(Impact i) {
		if (impactTime == 0) {
			lastImpact = i;
			Damage(lastImpact.damageAmount);
			KnockBack(i.knockbackDir, i.knockbackForce, Vector3.zero);
			impactTime = impactDuration;
		}
	}

	protected virtual void ReceiveImpact(Impact i, Vector3 velMatch) {
		// A hit of this kind ends spawning at once, since the Spawn loop stops when progress
		// reaches 1.
		if (spawnProgress < 1) spawnProgress = 1;
		if (impactTime == 0) {
			lastImpact = i;
			Damage(lastImpact.damageAmount);
			KnockBack(lastImpact.knockbackDir, lastImpact.knockbackForce, velMatch);
			impactTime = impactDuration;
		}
	}

	protected virtual void SendImpact(Vector3 senderPos, GameObject other) {
		ImpactReceiver ir = other.GetComponent<ImpactReceiver>();
		if (ir != null) ir.ReceiveSentImpact(senderPos, tr);
	}

	protected virtual void Die() {
		// The dead flag makes Die run once per life, though damage, falling and crushing can all
		// call it.
		if (!dead) {
			dead = true;
			dieEvent.Invoke();
			if (hasBeenHit) dieCollectEvent.Invoke(tr.position);
		}
	}

	protected virtual void DeathCheck() {
		if (dead) {
			deadTime += Time.fixedDeltaTime;
			if (deadTime > 1) Deactivate();
		}
	}

	/// <summary>
	/// Called by EnemyPart while a broken piece is still visible, which holds the enemy out of the
	/// pool until the pieces are hidden.
	/// </summary>
	public void DelayDeactivation() {
		deadTime = 0;
	}

	private void OnTriggerEnter(Collider other) {
		if (dead) return;
		Vector3 otherVel = Vector3.zero;
		if (other.attachedRigidbody != null) otherVel = other.attachedRigidbody.velocity;
		if (other.CompareTag(LayerInfo.playerSpinTag)) {
			CharacterSimple player = other.transform.root.GetComponent<CharacterSimple>();
			// Damage is the player's spin damage plus its bonus, or 0.4 when no CharacterSimple is
			// found at the root.
			OnPlayerSpinCollision(other, otherVel, player != null ? player.props.spinDamage + player.GetDamageIncrease() : .4f);
		} else if (other.CompareTag(LayerInfo.playerDashTag)) {
			CharacterSimple player = other.transform.root.GetComponent<CharacterSimple>();
			OnPlayerDashCollision(other, otherVel, player != null ? player.props.dashDamage + player.GetDamageIncrease() : .4f);
		}
	}

	/// <summary>
	/// Pushes straight away from the player collider and matches the player's velocity.
	/// </summary>
	public void OnPlayerSpinCollision(Collider playerCol, Vector3 playerVel, float damage) {
		// damage and knockback
		ReceiveImpact(
			new Impact(damage,
				(rb.position - playerCol.transform.position).normalized,
				knockbackAmount, tr
			), playerVel
		);
		// damage ("send impact") nearby enemies
		SendImpact(tr.position, playerCol.transform.root.gameObject);
	}

	/// <summary>
	/// Unlike the spin, the push direction adds the player's velocity, so enemies are driven along
	/// the dash, and twice that velocity is matched.
	/// </summary>
	public void OnPlayerDashCollision(Collider playerCol, Vector3 playerVel, float damage) {
		// damage and knockback
		ReceiveImpact(
			new Impact(damage,
				(rb.position - playerCol.transform.position + playerVel).normalized,
				knockbackAmount, tr
			), playerVel * 2
		);
		// damage ("send impact") nearby enemies
		SendImpact(tr.position, playerCol.transform.root.gameObject);
	}

	public void SendPlayerImpact(CharacterSimple player) {
		player.ReceiveSentImpact(tr.position, tr);
	}

	private void OnTriggerStay(Collider other) {
		if (dead) return;
		// Separation from other enemies' space colliders is skipped during knockback so it doesn't
		// work against the push.
		if (other.CompareTag(LayerInfo.enemySpaceTag) && knockbackForce == 0) {
			rb.AddForce((rb.position - other.transform.position).normalized * spaceForce, ForceMode.VelocityChange);
		}
	}

	protected List<Collision> lastCollisions = new List<Collision>();
	private void EvaluateCollision(Collision collision) {
		if (dead) return;
		lastCollisions.Add(collision);

		// Only a knocked-back enemy passes hits on, with the last impact's damage and its own
		// current force and velocity. The direction points from this enemy to the other, nudged by
		// the original knockback direction.
		if (knockbackForce > 0) {
			for (int i = 0; i < collision.contacts.Length; i++) {
				if (collision.contacts[i].otherCollider.gameObject.layer == LayerInfo.enemyLayer) {
					Enemy otherEnemy = collision.contacts[i].otherCollider.transform.root.GetComponent<Enemy>();
					if (otherEnemy != null) {
						otherEnemy.ReceiveImpact(new Impact(
							lastImpact.damageAmount,
							(otherEnemy.transform.position - rb.position + lastImpact.knockbackDir).normalized,
							knockbackForce,
							tr
						), rb.velocity);
						bool sendImpact = true;
						// No event is raised when hitting back into the enemy whose impact is
						// still active here, and sendImpactTime limits events to one per
						// impactDuration.
						if (impactTime > 0 && lastImpact.sender == otherEnemy.tr) sendImpact = false;
						if (sendImpactTime == 0 && sendImpact) {
							sendEnemyImpactEvent.Invoke(collision.contacts[i].point);
							sendImpactTime = impactDuration;
						}
					}
				} else if (collision.contacts[i].otherCollider.gameObject.layer == LayerInfo.playerLayer) {
					PlayerCollision();
				}
			}
		}
	}

	protected virtual void PlayerCollision() { }

	public float crushDot = -.5f;

	/// <summary>
	/// Crushed when one contact is with a MovingPlatform on the default layer and another
	/// default-layer contact's normal opposes it. Normals (0,1,0) and (0,-1,0) give dot -1, which
	/// is below crushDot -0.5. Only the first contact of each collision is checked.
	/// </summary>
	public virtual bool Crushed() {
		for (int i = 0; i < lastCollisions.Count; i++) {
			if (lastCollisions[i].contactCount > 0 && lastCollisions[i].contacts[0].otherCollider.gameObject.layer == LayerInfo.defaultLayer && lastCollisions[i].contacts[0].otherCollider.GetComponent<MovingPlatform>() != null) {
				for (int j = 0; j < lastCollisions.Count; j++) {
					if (i != j && lastCollisions[j].contactCount > 0 && lastCollisions[j].contacts[0].otherCollider.gameObject.layer == LayerInfo.defaultLayer && Vector3.Dot(lastCollisions[i].contacts[0].normal, lastCollisions[j].contacts[0].normal) < crushDot) {
						return true;
					}
				}
			}
		}
		return false;
	}

	private void OnCollisionEnter(Collision collision) {
		EvaluateCollision(collision);
	}

	private void OnCollisionStay(Collision collision) {
		EvaluateCollision(collision);
	}

	protected virtual void OnDrawGizmos() {
		// Gizmos can draw before Awake has cached the transform.
		if (tr == null) tr = transform;
		Gizmos.color = Color.red;
		Gizmos.DrawLine(tr.position, tr.position + (grounded ? Vector3.Slerp(Vector3.down, -groundHit.normal, .5f) : Vector3.down) * groundCheckDistance);
	}

	EnemyPoolInfo epi;
	/// <summary>
	/// Takes the player, fall limit and collector from an EnemyPoolInfo; other PoolInfo types leave
	/// these fields unchanged.
	/// </summary>
	public override void Initialize(PoolInfo pi) {
		base.Initialize(pi);
		if (info is EnemyPoolInfo) {
			epi = (EnemyPoolInfo) info;
			player = epi.player;
			if (epi.levelProps != null) minFallHeight = epi.levelProps.fallLimit;
			if (epi.collector != null) dieCollectEvent.AddListener(epi.collector.SpawnTreacleAndCollectCombo);
		}
	}

	public override void Activate(Vector3 pos) {
		// Per-life state is reset before SpawnStart, whose guard needs spawning to be false.
		if (!active) {
			transform.position = pos;
			go.SetActive(true);
			// reset values
			spawning = false;
			despawning = false;
			spawnProgress = 0;
			despawnProgress = 0;
			health = 1;
			hasBeenHit = false;
			dead = false;
			impactTime = 0;
			deadTime = 0;
			SpawnStart();
		}
		base.Activate(pos);
	}

	public override void Deactivate() {
		if (active) {
			base.Deactivate();
			go.SetActive(false);
		}
	}

	public enum EnemyType { Ball, Dive, Blade, BallLava }
	/// <summary>
	/// Lava balls are told apart from plain balls by an EnemyLava component; any other subclass
	/// maps to Ball.
	/// </summary>
	public static EnemyType ComponentToType(Enemy e) {
		if (e is BallEnemy) {
			if (e.GetComponent<EnemyLava>() != null) return EnemyType.BallLava;
			return EnemyType.Ball;
		} else if (e is DiveEnemy) {
			return EnemyType.Dive;
		} else if(e is BladeEnemy) {
			return EnemyType.Blade;
		}
		return EnemyType.Ball;
	}
}
