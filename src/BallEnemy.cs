/*
 * A rolling, physics-driven enemy built on Enemy. On spawn it snaps onto the ground below, freezes
 * its rigidbody, and lerps its EnemyParts in. Once spawned it drives the rigidbody toward the
 * player with velocity-change forces. Ground raycasts are throttled by castInterval. The parts are
 * initialized, lerped, damaged, broken and reset in step with the enemy's own spawn, damage, death
 * and activation calls. Despawning waits until spawning is over and the body is grounded, then
 * sinks the visuals.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.Events;

public class BallEnemy : Enemy
{
    [Header("Ball Enemy")]
    public Transform visualHolder;
    /// <summary>
    /// Number of GroundCheck calls skipped between raycasts: 0 casts on every call, and 3 casts on
    /// every fourth call.
    /// </summary>
    public int castInterval = 0;
    /// <summary>
    /// Counts skipped GroundCheck calls. SpawnStart gives it a random start, so enemies spawned
    /// together don't all cast on the same call.
    /// </summary>
    private int castTickCount = 0;
    private SphereCollider col;
    public Collider spaceCol;
    public EnemyPart[] parts;
    public ConditionalSound rollSnd;

    protected override void Awake()
    {
        base.Awake();

        col = GetComponent<SphereCollider>();

        // The roll sound runs only while the enemy is alive, fully spawned, not despawning,
        // grounded and moving faster than 1 unit/s, since sqrMagnitude > 1 means speed > 1.
        rollSnd.condition = () =>
        {
            return !dead && !spawning && !despawning && grounded && rb.velocity.sqrMagnitude > 1;
        };
        // Starts the clip at a random point so several instances don't play it in step.
        rollSnd.snd.time = UnityEngine.Random.Range(0f, rollSnd.snd.clip.length);
    }

    protected override void SpawnStart()
    {
        if (!spawning)
        {
            // The integer Random.Range excludes its upper bound, so this gives 0..castInterval-1.
            // With castInterval 0 it returns 0.
            castTickCount = UnityEngine.Random.Range(0, castInterval);
            // While rising, the enemy carries no damage tag and is kinematic; SpawnEnd restores
            // both unless it died meanwhile.
            gameObject.tag = LayerInfo.noTag;
            rb.isKinematic = true;

            if (visualHolder != null)
            {
                // Clears the rotation and visual offset left over from rolling or from the
                // DespawnCycle sink.
                tr.rotation = Quaternion.identity;
                visualHolder.localPosition = Vector3.zero;
                visualHolder.localRotation = Quaternion.identity;
            }

            RaycastHit hit = new RaycastHit();
            // Casts down at most 10 units. On a hit, the center is placed one radius out along the
            // surface normal so the sphere rests on the surface.
            if (Physics.Raycast(tr.position, Vector3.down, out hit, 10, groundSpawnMask, QueryTriggerInteraction.Ignore))
            {
                tr.position = hit.point + (hit.normal * col.radius);
            }

            foreach (EnemyPart part in parts)
            {
                part.Initialize(this);
                // Splits the body mass evenly, e.g. mass 4 over 4 parts gives 1 each. With no
                // parts the loop body never runs, so there is no division.
                part.mass = rb.mass / parts.Length;
            }

            // Without a hit, hit.point is the default zero vector.
            spawnEvent.Invoke(hit.point);
        }

        // Called whether or not the block above ran.
        base.SpawnStart();
    }

    protected override void SpawnEnd()
    {
        // An enemy that died during spawning stays kinematic and untagged.
        if (!dead)
        {
            rb.isKinematic = false;
            gameObject.tag = LayerInfo.damageTag;
        }
        
        base.SpawnEnd();
    }

    protected override void SpawnCycle()
    {
        // Parts follow spawnProgress; the base SpawnCycle is not called.
        foreach (EnemyPart part in parts)
        {
            part.Lerp(spawnProgress);
        }
    }

    public override void DespawnStart()
    {
        // Guards against starting twice. It also avoids StartCoroutine on an inactive GameObject,
        // which Unity refuses.
        if (!despawning && gameObject.activeInHierarchy)
        {
            despawning = true;
            StartCoroutine(DespawnWait());
        }
    }

    IEnumerator DespawnWait()
    {
        // Polls each fixed step until spawning has finished and the enemy is grounded, so the sink
        // starts from rest on the ground.
        while (spawning || !grounded)
        {
            yield return new WaitForFixedUpdate();
        }

        gameObject.tag = LayerInfo.noTag;
        rb.isKinematic = true;

        StartCoroutine(Despawn());
    }

    /// <summary>
    /// Sinks the visual linearly: with spawnDepth 2 and despawnProgress 0.5 the visual sits 1 unit
    /// below the body.
    /// </summary>
    protected override void DespawnCycle()
    {
        if (visualHolder != null)
        {
            visualHolder.position = tr.position + (Vector3.down * spawnDepth * despawnProgress);
        }
    }

    protected override void Rotate()
    {
        // A zero direction is skipped because LookRotation can't use it; moveRot keeps its
        // previous value.
        if (dirToPlayer.sqrMagnitude > 0)
        {
            if (grounded)
            {
                // On the ground the heading is flattened onto the surface with the surface normal
                // as up, so it tilts with slopes.
                moveRot = Quaternion.LookRotation(Vector3.ProjectOnPlane(dirToPlayer, groundHit.normal).normalized, groundHit.normal);
            }
            else
            {
                moveRot = Quaternion.LookRotation(dirToPlayer, Vector3.up);
            }
        }
    }

    protected override void Move()
    {
        base.Move();

        // No drive force is applied while knockback is active.
        if (!(knockbackForce > 0))
        {
            if (player != null)
            {
                if (!player.dead && grounded)
                {
                    float curMoveSpeed = rb.velocity.magnitude;
                    Vector3 dirToMove = moveRot * Vector3.forward;
                    // impulse = accel × boost × speedFactor. Boost is 1 + max(0, dot(-dir,
                    // velDir)) × oppositeAccelFactor. speedFactor is 1 - clamp01(forward speed /
                    // maxMoveSpeed). Example: accel 1 and factor 2, moving straight away from dir,
                    // gives boost 3 and speedFactor 1, so 3. Moving along dir at half maxMoveSpeed
                    // gives 1 × 0.5. At rest, the normalized zero velocity makes both dots 0, so
                    // the impulse is accel.
                    Vector3 impulse = dirToMove * accel * (1 + Mathf.Max(0, Vector3.Dot(-dirToMove, rb.velocity.normalized) * oppositeAccelFactor * (knockbackForce > 0 ? 0 : 1))) * (1 - Mathf.Clamp01((curMoveSpeed * Mathf.Clamp01(Vector3.Dot(dirToMove, rb.velocity.normalized))) / maxMoveSpeed));
                    // Cancels a sideVelDampening share of the sideways velocity each call, e.g.
                    // 0.5 against 4 sideways adds -2.
                    Vector3 sideVelCorrection = moveRot * Vector3.right * -Vector3.Dot((moveRot * Vector3.right), rb.velocity) * sideVelDampening;

                    // VelocityChange ignores mass, so the numbers above are direct velocity
                    // changes.
                    rb.AddForce(impulse, ForceMode.VelocityChange);
                    rb.AddForce(sideVelCorrection, ForceMode.VelocityChange);
                }
            }
        }
    }

    protected override void GroundCheck()
    {
        if (castTickCount >= castInterval)
        {
            castTickCount = 0;
            Vector3 groundCastDir = Vector3.down;

            if (grounded)
            {
                // While grounded, the cast aims halfway between straight down and into the last
                // surface, which keeps contact on slopes.
                groundCastDir = Vector3.Slerp(Vector3.down, -groundHit.normal, 0.5f);

                // Cleared before each cast so that leaving a moving platform drops its inherited
                // motion.
                groundVel = Vector3.zero;
                groundAngVel = Vector3.zero;

                MovingPlatform mp = groundHit.collider.GetComponent<MovingPlatform>();

                if (mp != null)
                {
                    // Sampled at the body's x/z and the contact height.
                    groundVel = mp.GetPointVelocity(new Vector3(rb.position.x, groundHit.point.y, rb.position.z));

                    if (mp.projectOntoNormal)
                    {
                        groundVel = Vector3.ProjectOnPlane(groundVel, groundHit.normal);
                    }

                    groundAngVel = mp.angularVelocity;
                }
            }

            // The base check runs before the new raycast, so it still sees the previous grounded
            // and groundHit.
            base.GroundCheck();

            wasGrounded = grounded;

            // Casts from the rigidbody position and ignores triggers. groundHit is refreshed only
            // here, on cast calls.
            grounded = Physics.Raycast(rb.position, groundCastDir, out groundHit, groundCheckDistance, groundCheckMask, QueryTriggerInteraction.Ignore);
        }
        else
        {
            castTickCount++;
        }
    }

    protected override void Die()
    {
        base.Die();

        foreach (EnemyPart part in parts)
        {
            // Each part breaks using the last impact. The body then goes kinematic and its
            // colliders switch off, so it stops interacting.
            part.Break(lastImpact);
        }

        rb.isKinematic = true;
        col.enabled = false;

        if (spaceCol != null)
        {
            spaceCol.enabled = false;
        }
    }

    protected override void Damage(float amount)
    {
        base.Damage(amount);

        foreach (EnemyPart part in parts)
        {
            part.Damage(amount);
        }
    }

    public override void Activate(Vector3 pos)
    {
        // Only on a transition from inactive: this re-enables the colliders that Die switched off
        // and restores the parts.
        if (!active)
        {
            col.enabled = true;

            if (spaceCol != null)
            {
                spaceCol.enabled = true;
            }

            foreach (EnemyPart part in parts)
            {
                part.Reset();
            }
        }

        base.Activate(pos);
    }

    public override void Deactivate()
    {
        // Parts are reset only when actually leaving the active state.
        if (active)
        {
            foreach (EnemyPart part in parts)
            {
                part.Reset();
            }
        }

        base.Deactivate();
    }

    private void Update()
    {
        // The sound condition is polled every frame.
        rollSnd.Update();
    }
}
