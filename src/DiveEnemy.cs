/*
 * A flying enemy that cycles through three phases. It waits on the ground for diveInterval
 * seconds, then rises with gravity off for riseDuration seconds. It then dives along the player
 * direction captured at that moment until diveDuration elapses or it touches ground. The rising
 * and diving flags drive Move's phases, Rotate's choice of facing and the effect conditions.
 * Touching the player ends a dive, an impact cancels both rise and dive, and losing the player
 * resets to grounded behaviour. Ground checks are sphere casts on every (castInterval + 1)th call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DiveEnemy : Enemy {

    [Header("Dive Enemy")]
    // Public
    public Transform visualHolder;
    public float rotationRate = 1f;
    public Collider spaceCol;
    public EnemyPart[] parts;
    public ConditionalParticle flyParticles;
    public ConditionalSound riseSnd;
    public ConditionalSound diveSnd;

    // Private
    Quaternion targetRot = Quaternion.identity;
    bool rising = false;
    public float riseSpeed = 1f;
    public float riseAccel = 1f;
    public float riseDuration = 1f;
    float riseTime = 0f;
    bool diving = false;
    public float diveSpeed = 1f;
    public float diveAccel = 1f;
    Vector3 diveDir = Vector3.zero;
    public float diveDuration = 1f;
    float diveTime = 0f;
    public float diveInterval = 1f;
    /// <summary>
    /// Seconds spent grounded and idle. A rise begins once this passes diveInterval.
    /// </summary>
    float notDivingTime = 0f;
    SphereCollider col;

    public float drag = 1f;

    /// <summary>
    /// Ground-check calls skipped between real casts. With 2, one call in three casts.
    /// </summary>
    public int castInterval = 0;
    int castTickCount = 0;

    #region SPAWNING & DESPAWNING

    protected override void Awake() {
        base.Awake();
        col = GetComponent<SphereCollider>();
        // The lambdas read live state, so effects play only while rising or diving outside spawn
        // and despawn.
        flyParticles.condition = () => { return !dead && !spawning && !despawning && (rising || diving); };
        riseSnd.condition = () => { return !dead && !spawning && !despawning && rising; };
        diveSnd.condition = () => { return !dead && !spawning && !despawning && diving; };
    }

    protected override void SpawnStart() {
        if (!spawning) {
            // Random.Range with ints excludes the upper bound, staggering the first ground cast by
            // 0 to castInterval-1 calls.
            castTickCount = Random.Range(0, castInterval);
            tag = LayerInfo.noTag;
            rb.isKinematic = true;
            if (visualHolder != null) {
                tr.rotation = Quaternion.identity;
                visualHolder.localPosition = Vector3.zero;
                visualHolder.localRotation = Quaternion.identity;
            }
            RaycastHit hit;
            if (Physics.Raycast(tr.position, Vector3.down, out hit, 10, groundSpawnMask, QueryTriggerInteraction.Ignore)) {
                // Rests the sphere one radius above the ground found within 10 units below.
                tr.position = hit.point + hit.normal * col.radius;
            }
            for (int i = 0; i < parts.Length; i++) {
                parts[i].Initialize(this);
                parts[i].mass = rb.mass / parts.Length;
            }
            // Falls back to the enemy's own position when no ground was found.
            spawnEvent.Invoke(hit.collider != null ? hit.point : tr.position);
        }
        base.SpawnStart();
    }

    protected override void SpawnEnd() {
        base.SpawnEnd();
        rb.isKinematic = false;
        tag = LayerInfo.damageTag;
        // Randomizes the first wait. With diveInterval 4 and Random.value 0.25, the counter starts
        // at 3, so the first rise comes after about 1 second grounded.
        notDivingTime = diveInterval - Random.value * diveInterval;
    }

    protected override void SpawnCycle() {
        for (int i = 0; i < parts.Length; i++) {
            parts[i].Lerp(spawnProgress);
        }
    }

    public override void DespawnStart() {
        if (!despawning) {
            if (gameObject.activeInHierarchy) {
                despawning = true;
                StartCoroutine(DespawnWait());
            }
        }
    }

    IEnumerator DespawnWait() {
        // Polls each physics step while spawning, airborne, rising or diving. It despawns only
        // from a grounded idle state.
        while (!(!spawning && grounded && !rising) || diving) {
            yield return new WaitForFixedUpdate();
        }
        tag = LayerInfo.noTag;
        rb.isKinematic = true;
        StartCoroutine(Despawn());
    }

    protected override void DespawnCycle() {
        if (visualHolder != null) {
            // The body is kinematic by now, so tr.position stays fixed while the visuals sink
            // spawnDepth × despawnProgress below it.
            visualHolder.position = tr.position + Vector3.down * spawnDepth * despawnProgress;
        }
    }

    #endregion

    #region MOVEMENT

    protected override void Rotate() {
        if (spawning) {
            if (player != null) {
                // During spawn, the visuals face the player directly.
                targetRot = Quaternion.LookRotation(dirToPlayer, Vector3.up);
            }
        }
        else {
            if (dirToPlayer.sqrMagnitude > 0) {
                // moveRot is not updated while diving, so the dive's side damping uses the heading
                // last set before the dive.
                if (!diving) {
                    if (grounded) {
                        moveRot = Quaternion.LookRotation(Vector3.ProjectOnPlane(dirToPlayer, groundHit.normal).normalized, groundHit.normal);
                    }
                    else {
                        moveRot = Quaternion.LookRotation(dirToPlayer, Vector3.up);
                    }
                    if (rising) {
                        // While rising, the visuals face the player on the horizontal plane only.
                        targetRot = Quaternion.LookRotation(new Vector3(dirToPlayer.x, 0, dirToPlayer.z).normalized, Vector3.up);
                    }
                    else if (grounded) {
                        // When grounded and idle, the current facing is kept but re-laid onto the
                        // ground plane.
                        targetRot = Quaternion.LookRotation(Vector3.ProjectOnPlane(targetRot * Vector3.forward, groundHit.normal).normalized, groundHit.normal);
                    }
                }
                else {
                    targetRot = Quaternion.LookRotation(diveDir, Vector3.up);
                }
            }
        }
        // Eases toward the target every call. visualHolder must be assigned here, unlike in the
        // spawn and despawn code.
        visualHolder.rotation = Quaternion.Lerp(visualHolder.rotation, targetRot, rotationRate * Time.fixedDeltaTime);
    }

    protected override void Move() {
        base.Move();
        if(knockbackForce <= 0) {
            if (player != null && !spawning && !despawning) {
                if (!player.dead) {
                    float speed = rb.velocity.magnitude;
                    if (rising) {
                        notDivingTime = 0;
                        diveTime = 0;
                        rb.useGravity = false;
                        rb.drag = 0;
                        riseTime += Time.fixedDeltaTime;
                        // Damps horizontal drift so the rise is close to vertical.
                        rb.AddForce(new Vector3(-rb.velocity.x, 0, -rb.velocity.z) * sideVelDampening, ForceMode.Acceleration);
                        // Upward push fades linearly to zero at riseSpeed. With riseAccel 20 and
                        // riseSpeed 5, a vertical speed of 2.5 gets 10.
                        rb.AddForce(Vector3.up * riseAccel * (1 - Mathf.Clamp01(rb.velocity.y / riseSpeed)), ForceMode.Acceleration);
                        if (riseTime > riseDuration) {
                            rising = false;
                            diving = true;
                            // Stops dead, then locks the dive direction to the player direction at
                            // this instant.
                            rb.velocity = Vector3.zero;
                            diveDir = dirToPlayer;
                        }
                    }
                    else if (diving) {
                        notDivingTime = 0;
                        riseTime = 0;
                        diveTime += Time.fixedDeltaTime;
                        rb.useGravity = false;
                        rb.drag = 0;
                        // Thrust along the dive direction fades linearly to zero as speed reaches
                        // diveSpeed.
                        rb.AddForce(diveDir * diveAccel * (1 - Mathf.Clamp01(speed / diveSpeed)), ForceMode.Acceleration);
                        Vector3 sideVelAdjust = moveRot * Vector3.right * -Vector3.Dot(moveRot * Vector3.right, rb.velocity) * sideVelDampening;
                        rb.AddForce(sideVelAdjust, ForceMode.Acceleration);

                        // A dive ends on timeout or ground contact. The next step takes the idle
                        // branch, which restores gravity and drag.
                        if (diveTime > diveDuration || grounded) {
                            diving = false;
                        }
                    }
                    else {
                        riseTime = 0;
                        diveTime = 0;
                        rb.useGravity = true;
                        rb.drag = drag;
                        if (grounded) {
                            // The wait counter only grows while on the ground, so an airborne
                            // enemy never starts a new rise.
                            notDivingTime += Time.fixedDeltaTime;
                            if (notDivingTime > diveInterval) {
                                rising = true;
                            }
                        }
                    }
                }
                else {
                    NoPlayer();
                }
            }
            else {
                NoPlayer();
            }
        }
    }

    void NoPlayer() {
        // Resets all phases so the enemy falls and idles until a live player is present again.
        rb.useGravity = true;
        rising = false;
        diving = false;
        notDivingTime = 0;
        riseTime = 0;
        diveTime = 0;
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
                    groundVel = platform.GetPointVelocity(new Vector3(rb.position.x, groundHit.point.y, rb.position.z));
                    if (platform.projectOntoNormal) {
                        groundVel = Vector3.ProjectOnPlane(groundVel, groundHit.normal);
                    }
                    groundAngVel = platform.angularVelocity;
                }
            }
            base.GroundCheck();
            wasGrounded = grounded;
            // Uses a sphere at 90% of the collider radius, shortened by one radius. With
            // groundCheckDistance 1.5 and radius 0.5, a 0.45 sphere is cast 1.0 units.
            grounded = Physics.SphereCast(rb.position, col.radius * 0.9f, castDir, out groundHit, groundCheckDistance - col.radius, groundCheckMask, QueryTriggerInteraction.Ignore);
        } else {
            castTickCount++;
        }
    }

    #endregion

    protected override void PlayerCollision() {
        // Touching the player ends a dive, and the idle branch takes over next step.
        diving = false;
    }

    protected override void ReceiveImpact(Impact i, Vector3 velMatch) {
        base.ReceiveImpact(i, velMatch);
        // Any impact cancels both rise and dive.
        diving = false;
        rising = false;
    }

    protected override void Die() {
        // Death shatters the parts using the last impact, freezes the body and disables its
        // colliders.
        base.Die();
        for (int i = 0; i < parts.Length; i++) {
            parts[i].Break(lastImpact);
        }
        rb.isKinematic = true;
        col.enabled = false;
        if (spaceCol != null) {
            spaceCol.enabled = false;
        }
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
        if (active) {
            for (int i = 0; i < parts.Length; i++) {
                parts[i].Reset();
            }
        }
        base.Deactivate();
    }

    private void Update() {
        // Advances the conditional effects once per rendered frame, separately from the
        // physics-step movement.
        flyParticles.Update();
        riseSnd.Update();
        diveSnd.Update();
    }
}
