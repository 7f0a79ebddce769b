/*
 * An enemy that, once its spawn animation ends, accelerates along the ground toward the player
 * while tilting and rolling its visual ball and spinning its blades to match its velocity. Move
 * may start a coroutine that casts a fan of horizontal rays, one per physics step, and on a steep
 * enough hit pushes the body away from the wall and raises wallHitEvent. Ground checks cast only
 * on every (castInterval + 1)th call. Despawning waits until the body is grounded and no longer
 * spawning before sinking the visuals. The blade collider carries the damage tag only from spawn
 * end until despawn or death.
 */
using System.Collections;
using UnityEngine;
using static Events;

/// <summary>
/// An enemy that rolls while looking at player
/// </summary>
public class BladeEnemy : Enemy {

    [Header("Blade Enemy")]
    // Public
    public Transform visualHolder;
    public Transform ball;
    public Transform blades;
    public CapsuleCollider col;
    public Collider spaceCol;
    public GameObject bladeCol;
    public float ballRadius = 1f;
    public float bladeSpinRate = 1f;
    public float tiltAmount = 1f;
    public float maxTilt = 1f;
    public float rotateRate = 1f;
    /// <summary>
    /// Number of rays in one wall sweep. They are spread evenly over a full circle, so 8 rays are
    /// 45 degrees apart.
    /// </summary>
    public int wallCheckRays = 1;
    public float wallCheckDistance = 1f;
    public float wallCheckHeight = 0f;
    public EnemyPart[] parts;
    public LayerMask wallCheckMask;
    public float wallBounceForce = 1f;
    /// <summary>
    /// Threshold on the absolute dot product of a hit normal with world up. Only hits below it
    /// count as walls.
    /// </summary>
    public float maxWallHitDot = 0f;
    public ParticleSystem wallHitParticles;
    public DoubleVector3 wallHitEvent;
    public ConditionalParticle moveParticles;
    public ConditionalParticle spinParticles;
    EnemyAudio audioPlayer;
    public ConditionalSound spinSnd;
    public AudioClip[] wallHitClips;

    // Private
    bool doingWallCheck = false;
    Coroutine wallCheckRoutine = null;
    RaycastHit wallHit = new RaycastHit();
    private Quaternion targetRot = Quaternion.identity;
    /// <summary>
    /// Level time of the last wall bounce. Move waits hitDuration past it before starting another
    /// sweep.
    /// </summary>
    float hitTime = 0f;
    public float hitDuration = 1f;
    Vector3 despawnStartPos = Vector3.zero;
    /// <summary>
    /// Ground-check calls skipped between real casts. With 2, one call in three casts.
    /// </summary>
    public int castInterval = 0;
    int castTickCount = 0;

    #region SPAWNING & DESPAWNING

    protected override void Awake() {
        base.Awake();
        audioPlayer = GetComponent<EnemyAudio>();
        // Randomly flips the spin direction. Mathf.Sign returns 1 for zero, so the rate keeps its
        // magnitude.
        bladeSpinRate *= Mathf.Sign(Random.Range(-1f, 1f));
        // These lambdas read the enemy's fields each time they are evaluated, so they follow later
        // changes to dead, grounded, spawning and despawning.
        moveParticles.condition = () => { return !dead && grounded && !spawning && !despawning; };
        spinParticles.condition = () => { return !dead && !spawning && !despawning; };
        spinSnd.condition = () => { return !dead && !spawning && !despawning; };
        // Starts the loop at a random point in the clip so separate instances are not in step.
        spinSnd.snd.time = Random.Range(0f, spinSnd.snd.clip.length);
    }

    protected override void SpawnStart() {
        if (!spawning) {
            // Random.Range with ints excludes the upper bound, so the first ground cast is
            // staggered by 0 to castInterval-1 calls. A castInterval of 0 yields 0.
            castTickCount = Random.Range(0, castInterval);
            // The blade deals no damage and the body is frozen while the spawn animation plays.
            bladeCol.tag = LayerInfo.noTag;
            rb.isKinematic = true;
            if (visualHolder != null) {
                tr.rotation = Quaternion.identity;
                visualHolder.localPosition = Vector3.zero;
                visualHolder.localRotation = Quaternion.identity;
            }
            RaycastHit hit;
            if (Physics.Raycast(tr.position, Vector3.down, out hit, 10, groundSpawnMask, QueryTriggerInteraction.Ignore)) {
                // Places the capsule centre half its height above the ground found within 10 units
                // below.
                tr.position = hit.point + hit.normal * col.height * 0.5f;
            }
            for (int i = 0; i < parts.Length; i++) {
                parts[i].Initialize(this);
                // Splits the body's mass evenly across the parts.
                parts[i].mass = rb.mass / parts.Length;
            }
            spawnEvent.Invoke(hit.point);
        }
        base.SpawnStart();
    }

    protected override void SpawnEnd() {
        base.SpawnEnd();
        // Physics and blade damage turn on only after the spawn animation finishes.
        rb.isKinematic = false;
        bladeCol.tag = LayerInfo.damageTag;
        bladeCol.SetActive(true);
    }

    protected override void SpawnCycle() {
        for (int i = 0; i < parts.Length; i++) {
            parts[i].Lerp(spawnProgress);
        }
    }

    public override void DespawnStart() {
        if (!despawning) {
            if (gameObject.activeInHierarchy) {
                // Records the start position so the sink in DespawnCycle is measured from where
                // despawning began.
                despawnStartPos = tr.position;
                despawning = true;
                // Stops any wall sweep so no bounce fires during despawn.
                CancelWallCheck();
                StartCoroutine(DespawnWait());
            }
        }
    }

    IEnumerator DespawnWait() {
        // Polls each physics step until spawning is over and the body is on the ground, then
        // freezes it and runs the base despawn.
        while (spawning || !grounded) {
            yield return new WaitForFixedUpdate();
        }
        bladeCol.tag = LayerInfo.noTag;
        rb.isKinematic = true;
        StartCoroutine(Despawn());
    }

    protected override void DespawnCycle() {
        if (visualHolder != null) {
            // With spawnDepth 2 and despawnProgress 0.5, the visuals sit 1 unit below the start
            // position.
            visualHolder.position = despawnStartPos + Vector3.down * spawnDepth * despawnProgress;
        }
    }

    #endregion

    #region MOVEMENT

    protected override void Rotate() {
        if (dirToPlayer.sqrMagnitude > 0) {
            if (grounded) {
                // On the ground, the heading toward the player is flattened onto the ground plane
                // with the ground normal as up. In the air, world up is used.
                moveRot = Quaternion.LookRotation(Vector3.ProjectOnPlane(dirToPlayer, groundHit.normal).normalized, groundHit.normal);
            }
            else {
                moveRot = Quaternion.LookRotation(dirToPlayer, Vector3.up);
            }
        }
        if (!spawning && !despawning) {
            float speed = rb.velocity.magnitude;
            // The roll axis is perpendicular to both the velocity and the up direction, so the
            // ball turns forward in the direction of travel.
            Vector3 rollAxis = -Vector3.Cross(rb.velocity.normalized, grounded ? groundHit.normal : Vector3.up);
            if (visualHolder != null) {
                Vector3 projForward = Vector3.ProjectOnPlane(Vector3.forward, groundHit.normal);
                // On the ground, the visuals align their up with the ground normal, falling back
                // to world forward when the projected forward nearly vanishes. They then tilt
                // about the roll axis by speed times tiltAmount degrees, capped at maxTilt. With
                // speed 5, tiltAmount 2 and maxTilt 15, the tilt is 10 degrees.
                targetRot = (grounded ? Quaternion.LookRotation(projForward.sqrMagnitude < 0.001f ? Vector3.forward : projForward, groundHit.normal) : Quaternion.identity) * Quaternion.AngleAxis(Mathf.Min(maxTilt, speed * tiltAmount), rollAxis);
                // Eases toward the target each physics step. A higher rotateRate converges faster,
                // and Lerp clamps any fraction above 1.
                visualHolder.rotation = Quaternion.Lerp(visualHolder.rotation, targetRot, rotateRate * Time.fixedDeltaTime);
            }
            if (ball != null) {
                // Turns per second are speed divided by the circumference; the angle passed is that
                // in degrees per tick. With radius 1 and speed 6.28, that is 7.2 degrees per 0.02 s.
                ball.Rotate(rollAxis, (speed / (ballRadius * Mathf.PI * 2)) * 360f * Time.fixedDeltaTime, Space.World);
            }
            if (blades != null) {
                // Spins the blades about their own up axis at bladeSpinRate degrees per second.
                blades.Rotate(Vector3.up, bladeSpinRate * Time.fixedDeltaTime, Space.Self);
            }
        }
    }

    protected override void Move() {
        base.Move();

        // Moving
        if (knockbackForce <= 0) {
            if (player != null) {
                if (!player.dead) {
                    if (grounded) {
                        Vector3 projDir = moveRot * Vector3.forward;
                        // Force is accel times a boost and times a speed limiter. The boost is 1 +
                        // oppositeAccelFactor times how far the velocity points backward. The
                        // limiter falls to 0 as forward speed reaches maxMoveSpeed. With accel 10
                        // and maxMoveSpeed 5, moving forward at 2.5 gives 10 × 1 × 0.5 = 5. Moving
                        // backward at 2 with factor 1 gives 10 × 2 × 1 = 20.
                        Vector3 moveForce = projDir * accel * (1 + Mathf.Max(0, Vector3.Dot(-projDir, rb.velocity.normalized) * oppositeAccelFactor * (knockbackForce > 0 ? 0 : 1))) * (1 - Mathf.Clamp01(rb.velocity.magnitude * Mathf.Clamp01(Vector3.Dot(projDir, rb.velocity.normalized)) / maxMoveSpeed));
                        // Cancels velocity sideways to the heading, scaled by sideVelDampening.
                        Vector3 sideVelAdjust = moveRot * Vector3.right * -Vector3.Dot(moveRot * Vector3.right, rb.velocity) * sideVelDampening;
                        rb.AddForce(moveForce, ForceMode.Acceleration);
                        rb.AddForce(sideVelAdjust, ForceMode.Acceleration);

                    }
                }
            }
        }

        if (!spawning && !despawning && active && !dead) {
            // Only one sweep runs at a time, and a new one waits out the cooldown after a bounce.
            if ((Time.timeSinceLevelLoad - hitTime) > hitDuration) {
                if (!doingWallCheck) {
                    wallCheckRoutine = StartCoroutine(WallCheck());
                }
            }
        }
    }

    IEnumerator WallCheck() {
        doingWallCheck = true;
        // Ray angles in radians. Each ray lies in visualHolder's local horizontal plane, so the
        // fan tilts with the visuals.
        float increment = (2 * Mathf.PI) / wallCheckRays;
        float angle = 0f;
        bool hit = false;
        wallHit = new RaycastHit();
        for (int i = 0; i < wallCheckRays; i++) {
            Debug.DrawRay(tr.position + Vector3.up * wallCheckHeight, visualHolder.TransformDirection(new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle))) * wallCheckDistance * 2f, Color.red);
            if(Physics.Raycast(tr.position + Vector3.up * wallCheckHeight, visualHolder.TransformDirection(new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle))), out wallHit, wallCheckDistance, wallCheckMask, QueryTriggerInteraction.Collide)) {
                // Accepts near-vertical surfaces only. With 0.5, a normal must be more than 60
                // degrees from up, which rejects floors and ceilings.
                if(Mathf.Abs(Vector3.Dot(wallHit.normal, Vector3.up)) < maxWallHitDot) {
                    hit = true;
                    // Breaking skips the yield, so the bounce happens in the same step as the hit.
                    break;
                }
            }
            angle += increment;
            // One ray per physics step, so a full sweep of 8 rays takes 8 steps.
            yield return new WaitForFixedUpdate();
        }
        if (hit) {
            WallBounce();
        }
        doingWallCheck = false;
        wallCheckRoutine = null;
    }

    void WallBounce() {
        hitTime = Time.timeSinceLevelLoad;
        // Pushes away from the hit point, flattened onto the ground plane.
        // ForceMode.VelocityChange adds wallBounceForce units per second to the velocity at once.
        Vector3 projDir = Vector3.ProjectOnPlane(tr.position - wallHit.point, grounded ? groundHit.normal : Vector3.up).normalized;
        rb.AddForce(projDir* wallBounceForce, ForceMode.VelocityChange);
        wallHitEvent.Invoke(wallHit.point, wallHit.normal);
    }

    void CancelWallCheck() {
        // Stops the running sweep and clears the flag so Move can start a new one.
        if (doingWallCheck || wallCheckRoutine != null) {
            StopCoroutine(wallCheckRoutine);
            doingWallCheck = false;
        }
    }

    public void PlayWallHitParticle(Vector3 pos, Vector3 dir) {
        if (wallHitParticles != null) {
            wallHitParticles.transform.position = pos;
            // Moves the particle system to the given point and points it along dir before playing.
            wallHitParticles.transform.rotation = Quaternion.LookRotation(dir);
            wallHitParticles.Play(true);
        }
    }

    public void PlayWallHitSound() {
        // Picks a random clip. The int Random.Range excludes its upper bound, so every index is
        // valid for a non-empty array.
        audioPlayer.PlayOneShotSound(wallHitClips[Random.Range(0, wallHitClips.Length)], 0.3f, 0.5f);
    }

    protected override void GroundCheck() {
        if (castTickCount >= castInterval) {
            castTickCount = 0;
            Vector3 castDir = Vector3.down;
            if (grounded) {
                // While grounded, the cast points halfway between straight down and into the
                // surface so it keeps contact on slopes.
                castDir = Vector3.Slerp(Vector3.down, -groundHit.normal, 0.5f);
                groundVel = Vector3.zero;
                groundAngVel = Vector3.zero;
                MovingPlatform platform = groundHit.collider.GetComponent<MovingPlatform>();
                if (platform != null) {
                    // Samples the platform's velocity under the body at ground height, optionally
                    // flattened onto the ground plane.
                    groundVel = platform.GetPointVelocity(new Vector3(rb.position.x, groundHit.point.y, rb.position.z));
                    if (platform.projectOntoNormal) {
                        groundVel = Vector3.ProjectOnPlane(groundVel, groundHit.normal);
                    }
                    groundAngVel = platform.angularVelocity;
                }
            }
            // The base check runs before the new cast, so it sees the previous groundHit.
            base.GroundCheck();
            wasGrounded = grounded;
            grounded = Physics.Raycast(rb.position, castDir, out groundHit, groundCheckDistance, groundCheckMask, QueryTriggerInteraction.Ignore);
        }
        else {
            castTickCount++;
        }
    }

    #endregion

    protected override void Die() {
        base.Die();
        // Death removes blade damage, shatters the parts using the last impact, freezes the body,
        // disables its colliders and stops any sweep.
        bladeCol.tag = LayerInfo.noTag;
        bladeCol.SetActive(false);
        for (int i = 0; i < parts.Length; i++) {
            parts[i].Break(lastImpact);
        }
        rb.isKinematic = true;
        col.enabled = false;
        if (spaceCol != null) {
            spaceCol.enabled = false;
        }
        CancelWallCheck();
    }

    protected override void Damage(float amount) {
        base.Damage(amount);
        for (int i = 0; i < parts.Length; i++) {
            parts[i].Damage(amount);
        }
    }

    public override void Activate(Vector3 pos) {
        // Colliders and parts are restored only on a transition from inactive to active.
        if (!active) {
            col.enabled = true;
            if (spaceCol != null) {
                spaceCol.enabled = true;
            }
            for (int i = 0; i < parts.Length; i++) {
                parts[i].Reset();
            }
        }
        base.Activate(pos);
    }

    public override void Deactivate() {
        CancelWallCheck();
        if (active) {
            for (int i = 0; i < parts.Length; i++) {
                parts[i].Reset();
            }
        }
        base.Deactivate();
    }

    protected override void OnDrawGizmos() {
        base.OnDrawGizmos();
        Gizmos.color = Color.blue;
        float increment = (2 * Mathf.PI) / wallCheckRays;
        float angle = 0f;
        for(int i = 0; i < wallCheckRays; i++) {
            // Draws the same ray fan WallCheck casts, at its real length, in the editor.
            Gizmos.DrawRay(Vector3.up*wallCheckHeight+ tr.position, visualHolder.TransformDirection(new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle))) * wallCheckDistance);
            angle += increment;
        }
        if(ball != null) {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(ball.position, ballRadius);
        }
    }

    private void Update() {
        // Advances the conditional effects once per rendered frame, separately from the
        // physics-step movement.
        moveParticles.Update();
        spinParticles.Update();
        spinSnd.Update();
    }
}
