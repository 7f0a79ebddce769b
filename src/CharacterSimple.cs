/*
 * Drives a Rigidbody character: each physics step probes the ground and walls with raycast fans,
 * then turns input into velocity changes in a fixed order: ground spring, wall run, crouch, dash,
 * steering, grapple pull, jump and spin. Update runs each frame, reads button presses from the
 * CharacterInput component and starts or cancels moves by setting the flags and timers that
 * FixedUpdate then consumes. Tuning values come from a CharacterProps copy that Awake builds and
 * modifies with upgrades. Collision and trigger callbacks feed health, death and drowning.
 * Coroutines run the grapple hook flight and the level enter and exit transitions, which lock
 * movement and make the body kinematic.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using static Events;
using System;

/// <summary>
/// Needs a Rigidbody, a Collider used as the standing collider, and a CharacterInput on the same
/// GameObject, because Awake fetches them with GetComponent; crouchCol, dashCol and spinCol are
/// assigned separately and switched on and off every physics step.
/// </summary>
public class CharacterSimple : MonoBehaviour, ImpactReceiver
{
    /// <summary>
    /// Adds the equipped blade's props to the upgrades list, then swaps props for a fresh copy and
    /// applies each upgrade to the copy in list order. Awake calls it after capturing
    /// initialMaxSpeed, so that field keeps the pre-upgrade maxSpeed.
    /// </summary>
    void ApplyUpgrades()
    {
        BladeEquipper bladeEquipper = GetComponent<BladeEquipper>();
        if (bladeEquipper != null)
        {
            // Only the props asset is null-checked here; when present it is appended after any
            // upgrades set in the inspector, so it is applied last.
            if (bladeEquipper.blade.props != null)
                upgrades.Add(bladeEquipper.blade.props);
        }

        // Copy the props asset before applying any upgrade, so the shared asset (and every other
        // character that uses it) is never changed in place, not even by SetHiddenCollisionEnabled
        // on a character without upgrades.
        CharacterProps modifiedProps = ScriptableObject.CreateInstance<CharacterProps>();
        // From here on props refers to this character's own instance, which ApplyUpgrade,
        // RemoveUpgrade and SetHiddenCollisionEnabled modify.
        modifiedProps.CopyProps(props);
        props = modifiedProps;

        // With an empty list the copy still replaces props, but UpdateSpinScale is skipped, so the
        // spin collider and blurs keep their scene scale.
        if (upgrades.Count == 0)
            return;

        for (int i = 0; i < upgrades.Count; ++i)
            props.ApplyUpgrade(upgrades[i]);

        UpdateSpinScale();
    }

    /// <summary>
    /// Changes the props copy in place and rescales the spin visuals; the upgrades list itself is
    /// left as it is.
    /// </summary>
    void ApplyUpgrade(CharacterUpgrade upgrade)
    {
        props.ApplyUpgrade(upgrade);
        UpdateSpinScale();
    }

    /// <summary>
    /// Reverses one upgrade on the props copy through CharacterProps, then rescales the spin
    /// visuals to the new spinRadius.
    /// </summary>
    void RemoveUpgrade(CharacterUpgrade upgrade)
    {
        props.RemoveUpgrade(upgrade);
        UpdateSpinScale();
    }

    /// <summary>
    /// Uses spinRadius as a scale factor: the spin collider gets it on x and z with y kept, and
    /// each blur gets it on x and y with z kept. For example, spinRadius 2 doubles the footprint of
    /// a collider modelled at unit size.
    /// </summary>
    void UpdateSpinScale()
    {
        spinCol.transform.localScale = new Vector3(props.spinRadius, spinCol.transform.localScale.y, props.spinRadius);
        for (int i = 0; i < spinBlurs.Length; ++i)
            spinBlurs[i].localScale = new Vector3(props.spinRadius, props.spinRadius, spinBlurs[i].localScale.z);
    }

    /// <summary>
    /// Order matters: components first, then the props fallback, health, the upgrades list
    /// fallback, initialMaxSpeed, and finally ApplyUpgrades, which needs both props and the list.
    /// </summary>
    void Awake()
    {
        tr = transform;
        rb = GetComponent<Rigidbody>();
        standCol = GetComponent<Collider>();
        input = GetComponent<CharacterInput>();
        // The starting rotation is the default respawn facing until Respawn or LevelStart replaces
        // it.
        respawnRotation = rb.rotation;

        damageFreeze = TimeManager.CreateLimiter(0);

        if (props == null)
            props = ScriptableObject.CreateInstance<CharacterProps>();
        // ResetHealth reads props.maxHealth, so it comes after the null fallback.
        ResetHealth();
        // ApplyUpgrades calls Add on this list, so it has to exist before that call.
        if (upgrades == null)
            upgrades = new List<CharacterUpgrade>();

        // Read before ApplyUpgrades, so this is the maxSpeed of the assigned asset, or of the
        // fresh instance when none was assigned.
        initialMaxSpeed = props.maxSpeed;
        ApplyUpgrades();
    }

    /// <summary>
    /// Returns how far the body moves in one physics step, not a speed: (rigidbody velocity +
    /// platform velocity) times fixedDeltaTime. With a velocity of (10,0,0), no platform and a step
    /// of 0.02, it is (0.2,0,0). GroundCheck shifts its rays by this amount so they probe where the
    /// body will be.
    /// </summary>
    public Vector3 trueVelocity
    {
        get
        {
            return (rb != null ? rb.velocity + groundVel : groundVel) * Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Base speed is crouchSpeed or maxSpeed, plus speedPowerIncrease while the power is on. It is
    /// then scaled by 1 + dot(groundNormal, forward) * groundAngleDotSpeedFactor, which is above 1
    /// when facing downhill and below 1 uphill. Example: maxSpeed 20, factor 0.5, dot 0.2 gives 20
    /// * 1.1 = 22. In the air groundNormal is up, so a level facing gives a factor of 1.
    /// </summary>
    float trueMaxSpeed
    {
        get
        {
            return ((crouching ? props.crouchSpeed : props.maxSpeed) + (speedJumpPowerOn ? speedPowerIncrease : 0)) * (1 + Vector3.Dot(groundNormal, tr.forward) * props.groundAngleDotSpeedFactor);
        }
    }

    /// <summary>
    /// Divides by the plain props.maxSpeed rather than trueMaxSpeed, so boosts and downhill speed
    /// all read as 1 after clamping.
    /// </summary>
    public float normalizedSpeed
    {
        get
        {
            return Mathf.Clamp01(flatVel.magnitude / props.maxSpeed);
        }
    }

    /// <summary>
    /// Picked when a jump starts and stored in chosenJumpDuration, so letting go of crouch mid-jump
    /// does not change that jump.
    /// </summary>
    float trueJumpDuration
    {
        get
        {
            return crouching ? props.crouchJumpDuration : props.jumpDuration;
        }
    }

    /// <summary>
    /// DoGroundLogic adds upward drag once the downward speed passes this cap, which is diveSpeed
    /// while diving.
    /// </summary>
    float maxFallSpeed
    {
        get
        {
            return diving ? props.diveSpeed : props.fallSpeed;
        }
    }

    /// <summary>
    /// Without a ground hit, returns the lower end of the centre ground-check ray, leaving out the
    /// velocity offset that the real rays use.
    /// </summary>
    public Vector3 groundPoint
    {
        get
        {
            if (groundHit.collider != null)
                return groundHit.point;

            return rb.position + Vector3.up * props.groundCheckHeightStart + Vector3.down * props.groundCheckDistance;
        }
    }
    public Vector3 groundNormal
    {
        get
        {
            if (groundHit.collider != null)
                return groundHit.normal;
            return Vector3.up;
        }
    }
    /// <summary>
    /// Without a wall hit, returns the point wallCheckDistance straight ahead of the body.
    /// </summary>
    public Vector3 wallPoint
    {
        get
        {
            if (wallHit.collider != null)
                return wallHit.point;
            return rb.position + tr.forward * props.wallCheckDistance;
        }
    }
    /// <summary>
    /// Without a wall hit, returns -forward, the normal of a wall the character would be facing
    /// head on.
    /// </summary>
    public Vector3 wallNormal
    {
        get
        {
            if (wallHit.collider != null)
                return wallHit.normal;
            return -tr.forward;
        }
    }

    /// <summary>
    /// Uses the same cooldown, active-dash and air-dash tests as the dash press in Update, but
    /// leaves out that press's grappled, spinning and diving exclusions.
    /// </summary>
    public bool canDash
    {
        get
        {
            return dashTime == 0 && dashStoppedTime >= props.dashDelay && (grounded || !usedAirDash);
        }
    }

    /// <summary>
    /// Ghosts report whatever their input source says. Other characters count as dashing during a
    /// dash, while attached by the grapple, or during a dive past its start delay.
    /// </summary>
    public bool GetDashState()
    {
        return isGhost ? input.GetDashState() : (dashTime > 0 || grappled || trueDiving);
    }

    /// <summary>
    /// The hit point is stored in the hit transform's local space and converted back here, so the
    /// anchor moves and rotates with its target. With no hit, the character's own position is
    /// returned.
    /// </summary>
    Vector3 grapplePoint
    {
        get
        {
            if (grappleHit.transform != null)
                return grappleHit.transform.TransformPoint(localGrapplePoint);

            return transform.position;
        }
    }
    /// <summary>
    /// Gives 0 at the body and 1 at props.grappleDistance; it is not clamped, so it can go past 1.
    /// </summary>
    public float normalizedGrappleDist
    {
        get
        {
            return Vector3.Distance(rb.position, finalGrapplePoint) / props.grappleDistance;
        }
    }

    /// <summary>
    /// Only checks timing and the air-spin flag; Update's spin press also requires not spinning and
    /// not wall-running in the air.
    /// </summary>
    public bool canSpin
    {
        get
        {
            return spinStoppedTime >= props.spinDelay && !usedAirSpin;
        }
    }

    /// <summary>
    /// A dive counts only once diveStartTime passes diveStartDelay. Before that, DoGroundLogic
    /// applies its early-dive push instead of the downward dive force.
    /// </summary>
    public bool trueDiving
    {
        get
        {
            return diving && diveStartTime > props.diveStartDelay;
        }
    }

    /// <summary>
    /// The 1f factors force float division, so for example 2 of 3 health gives 0.667 rather than
    /// integer 0.
    /// </summary>
    public float normalizedHealth
    {
        get
        {
            return Mathf.Clamp01(1f * health / (1f * props.maxHealth));
        }
    }
    /// <summary>
    /// invincibleTimer rests at -1 when inactive, so this returns a negative value rather than 0
    /// between hits.
    /// </summary>
    public float normalizedInvincibleTime
    {
        get
        {
            return invincibleTimer / props.hurtInvincibleTime;
        }
    }
    /// <summary>
    /// comboTime stops growing once it passes comboTimeLimit and comboValue drops to 0, so this
    /// rests just above 1 until the next impact resets the timer.
    /// </summary>
    public float normalizedComboTime
    {
        get
        {
            return comboTime / comboTimeLimit;
        }
    }

    public bool canInteract
    {
        get=> grounded && !GetDashState() && !spinning && !grappling && !diving;
    }

    /// <summary>
    /// Ghosts take no damage, are not marked dead by Die or Drown, keep their stand, crouch, dash
    /// and spin colliders off, and take dash state and grapple aim from their input source.
    /// </summary>
    public bool isGhost = false;
    /// <summary>
    /// Rival racers count as invincible every step, ignore death-tagged triggers and take their
    /// grapple aim from their input source.
    /// </summary>
    public bool isRivalRacer = false;
    /// <summary>
    /// After Awake this is a per-character copy, not the assigned asset.
    /// </summary>
    public CharacterProps props;
    /// <summary>
    /// Applied in list order by ApplyUpgrades, which also appends the blade's props to this same
    /// list.
    /// </summary>
    public List<CharacterUpgrade> upgrades;

    CharacterInput input;

    /// <summary>
    /// Facing built from the last non-negligible move input. It is kept while input is idle, so the
    /// ground-ray ring, dash direction and facing stay on the last heading.
    /// </summary>
    Quaternion moveRot = Quaternion.identity;
    [NonSerialized]
    public Vector3 flatVel = Vector3.zero;
    /// <summary>
    /// Set on the jump press and cleared only after touching ground or a wall once half the jump
    /// duration has passed, or by dives, grapple hits and resets. While set, DoJumpLogic keeps
    /// pushing even on the takeoff step, when the body may still count as grounded.
    /// </summary>
    bool justJumped = false;
    bool jumpButtonHold = false;
    float jumpStartTime = 0;
    /// <summary>
    /// Time since the last ground or wall contact; airGrounded lets a jump start within
    /// props.airGroundTime of leaving them.
    /// </summary>
    float airTime = 0;
    bool airGrounded = false;
    [NonSerialized]
    public bool crouching = false;
    [NonSerialized]
    public float initialMaxSpeed = 20;
    /// <summary>
    /// 1 normally; it only decays toward 0 while crouching without a dash, and at 1 the braking on
    /// speed above target, when moving along the input, is removed entirely.
    /// </summary>
    float momentumFactor = 1;
    /// <summary>
    /// Scales the sideways-speed boost in moveAccel; it is cut while grounded and pushing into a
    /// wall.
    /// </summary>
    float sideBoostLimit = 1;
    /// <summary>
    /// Copied from trueJumpDuration at the jump press and used both for the jump force curve and
    /// for jumpEnded.
    /// </summary>
    float chosenJumpDuration = 0.5f;
    Vector3 moveInput = Vector3.zero;
    Vector3 moveInputTransformed = Vector3.zero;
    /// <summary>
    /// Last non-negligible input direction; WallCheck prefers the wall facing it, so input that
    /// goes idle does not change which wall is chosen.
    /// </summary>
    Vector3 lastInputTransformed = Vector3.zero;
    [NonSerialized]
    public Vector3 moveInputFinal = Vector3.zero;
    /// <summary>
    /// Two separate lock sources ORed together, so SetMoveLock and SetMoveLockSecondary can each
    /// release their own lock without clearing the other's.
    /// </summary>
    bool moveLocked = false, moveLockedPrimary = false, moveLockedSecondary = false;
    [NonSerialized]
    public bool grounded = false;
    RaycastHit groundHit = new RaycastHit();
    [NonSerialized]
    public Vector3 groundVel = Vector3.zero;
    float groundAngVel = 0;
    /// <summary>
    /// Taken from the MovingPlatform last stood on; it decides whether platform velocity is added
    /// on leaving and removed on landing.
    /// </summary>
    bool compensateGroundVel = true;
    [NonSerialized]
    public bool wallGrounded = false;
    RaycastHit wallHit = new RaycastHit();
    /// <summary>
    /// Reused every step and cleared at the start of WallCheck, so the hit list does not allocate
    /// each step.
    /// </summary>
    List<RaycastHit> wallHits = new List<RaycastHit>();
    Vector3 wallVel = Vector3.zero;
    /// <summary>
    /// Time spent sliding down a wall; it weakens the upward wall-run push after
    /// wallRunForceFalloff seconds.
    /// </summary>
    float wallGroundTime = 0;
    /// <summary>
    /// Eased toward the current wall normal, so the stick force does not snap direction on uneven
    /// walls.
    /// </summary>
    Vector3 smoothWallNormal = Vector3.zero;
    bool wallJumped = false;
    Vector3 wallJumpDir = Vector3.zero;
    /// <summary>
    /// Counts down from wallJumpDuration after a wall jump and is zeroed on landing; while above 0
    /// it steers input away from the wall and turns off wall sticking.
    /// </summary>
    float wallJumpTime = 0;
    [NonSerialized]
    public float dashTime = 0;
    float dashStoppedTime = 0;
    Vector3 dashDir = Vector3.zero, dashDirStart = Vector3.zero;
    /// <summary>
    /// These air flags (dash, grapple, spin) are cleared in DoGroundLogic on landing; wall contact
    /// clears only the grapple flag.
    /// </summary>
    bool usedAirDash = false;
    [NonSerialized]
    public bool grappling = false, grappled = false;
    RaycastHit grappleHit = new RaycastHit();
    Vector3 grappleStart = Vector3.zero;
    Vector3 grappleDir = Vector3.zero;
    /// <summary>
    /// How far the hook tip has travelled from grappleStart; it grows by grappleSpeed *
    /// fixedDeltaTime each step.
    /// </summary>
    float grappleProgressDist = 0;
    bool usedAirGrapple = false;
    /// <summary>
    /// Time since the last step spent attached; a new launch needs it above props.grappleDelay.
    /// </summary>
    float grappleEndTime = 0;
    bool grappledWedge = false;
    /// <summary>
    /// At least 1; multiplies the release distance when the hook is wedged between two opposite
    /// surfaces.
    /// </summary>
    float grappleWedgeFactor = 1;
    Vector3 ghostGrappleDir = Vector3.zero;
    /// <summary>
    /// Anchor in the hit transform's local space; grapplePoint converts it back every time it is
    /// read.
    /// </summary>
    Vector3 localGrapplePoint = Vector3.zero;
    [NonSerialized]
    public Vector3 finalGrapplePoint = Vector3.zero;
    [NonSerialized]
    public bool spinning = false;
    float spinStartTime = 0, spinStoppedTime = 0;
    bool usedAirSpin = false;
    [NonSerialized]
    public bool diving = false;
    float diveStartTime = 0;
    bool hasDived = false;
    bool hasTrueDived = false;

    /// <summary>
    /// -1 until ResetHealth in Awake sets it to props.maxHealth.
    /// </summary>
    int health = -1;
    /// <summary>
    /// -1 means inactive; a hit sets it to hurtInvincibleTime and FixedUpdate counts it down.
    /// </summary>
    float invincibleTimer = -1;
    [NonSerialized]
    public bool invincible = false;
    /// <summary>
    /// Broader than invincible: it also covers spinning, dashing, true diving, being attached by
    /// the grapple and the end-delay windows. It only stops damage from damage-tagged colliders on
    /// the enemy layer.
    /// </summary>
    bool invincibleAgainstEnemies = false;
    [NonSerialized]
    public bool dead = false;
    /// <summary>
    /// Set on each hit and counted down in unscaled time in Update, so it keeps running when
    /// timeScale is 0.
    /// </summary>
    float damageFreezeTimer = 0;
    [NonSerialized]
    public bool drowning = false;
    [NonSerialized]
    public Vector3 drownVel = Vector3.zero;
    [NonSerialized]
    public bool onlyInstantRespawn = false;

    /// <summary>
    /// Stays between 0 and 1; each combo impact adds comboIncreaseRate, and it drops to 0 once
    /// comboTimeLimit passes without a new impact.
    /// </summary>
    [NonSerialized]
    public float comboValue = 0;
    public float comboIncreaseRate = 0.1f;
    public float comboTimeLimit = 1;
    float comboTime = 0;

    /// <summary>
    /// These bonuses are added to speed and jump force, or returned by GetDamageIncrease, only
    /// while the matching power flag is on.
    /// </summary>
    public float speedPowerIncrease = 1;
    public float jumpPowerIncrease = 1;
    public float damagePowerIncrease = 1;

    /// <summary>
    /// True when a short ray from the top section hits a wall; while false during a wall run,
    /// DoWallGroundLogic adds the ledge-grab upward force.
    /// </summary>
    bool wallCheckTop = false;

    /// <summary>
    /// Each flag guards its coroutine against being started twice; inTransition reports either one.
    /// </summary>
    bool enteringLevel = false, exitingLevel = false;
    float levelSequenceProgress = 0;
    public float levelEnterRate = 1, levelExitRate = 1;
    Vector3 endPos = Vector3.zero;
    public float transitionHeight = 1;

    public bool doubleLocks = false;

    Transform tr;
    [NonSerialized]
    public Rigidbody rb;
    Collider standCol;
    /// <summary>
    /// Swapped with the standing collider by DoCrouchLogic each step; both are off for ghosts and
    /// dead characters.
    /// </summary>
    public Collider crouchCol;
    CameraSimple cam;

    public UnityEvent jumpEvent;
    public FloatBool LandEvent;
    public Collider dashCol;
    public UnityEvent dashEvent;

    public SingleVector3 grappleLaunchEvent;
    public DoubleVector3 grappleHitEvent;
    Transform grappledEnemy;

    public Collider spinCol;
    public Transform[] spinBlurs;
    public UnityEvent spinEvent;

    public UnityEvent diveEvent, diveCancelEvent;

    TimeLimiter damageFreeze;
    public UnityEvent damageEvent, dieEvent, drownEvent, respawnEvent;
    [NonSerialized]
    public Quaternion respawnRotation;

    public UnityEvent collectEvent, collectEventSpecial;

    /// <summary>
    /// Cleared by ResetStates, so powers do not survive death or respawn.
    /// </summary>
    [NonSerialized]
    public bool speedJumpPowerOn, damagePowerOn, invincblePowerOn;

    /// <summary>
    /// Scripted walking replaces player input with steering toward walkToPoint and sets the primary
    /// move lock through SetWalkTo.
    /// </summary>
    bool walkingToPoint;
    bool hasReachedWalkToPoint;
    Vector3 walkToPoint, walkToLookDir;
    public UnityEvent walkPointReachedEvent;

    public DoubleVector3 impactEvent;
    public UnityEvent levelStartEvent, DoneSpawningEvent, levelEndEvent, levelExitEvent;
    public SingleVector3 transitionOffsetEvent;
    public UnityEvent activateEvent, deactivateEvent;

    /// <summary>
    /// The call order matters. GroundCheck must run before WallCheck, because WallCheck routes
    /// platform velocity by grounded. Input shaping runs before DoDashLogic, which overrides it.
    /// The movement force is built after dash and walk-to adjustments, and invincibility is updated
    /// before the dash and spin colliders are toggled.
    /// </summary>
    void FixedUpdate()
    {
        // Skips physics until Awake has cached the transform and rigidbody.
        if (tr == null || rb == null)
            return;

        flatVel.Set(rb.velocity.x, 0, rb.velocity.z);

        // A jump ends after its full duration, or after half of it once the button is released.
        // With a duration of 0.5, releasing at 0.3 s ends it (0.3 > 0.25), while holding ends it
        // at 0.5 s.
        bool jumpEnded = Time.timeSinceLevelLoad - jumpStartTime > chosenJumpDuration || (!jumpButtonHold && (Time.timeSinceLevelLoad - jumpStartTime > chosenJumpDuration * 0.5f));

        // Captured before GroundCheck overwrites grounded, so landing and take-off can be detected
        // below.
        bool wasGrounded = grounded;
        GroundCheck();
        DoGroundLogic(wasGrounded, jumpEnded);
        // Computed from airTime before wall logic runs, so a wall contact found this step resets
        // airTime only for the next check.
        airGrounded = airTime <= props.airGroundTime;

        Debug.DrawLine(rb.position, rb.position + Vector3.up * props.footHeight, new Color(1, 0.5f, 0));

        bool wasWallGrounded = wallGrounded;
        WallCheck();
        DoWallGroundLogic(wasWallGrounded, wasGrounded);

        // While grounded or wall-running, platform motion is applied with Translate, not velocity,
        // so on leaving, the platform velocity is added to the rigidbody to keep it. During the
        // rising part of a jump only the upward part of its vertical motion is kept.
        if (!grounded && !wallGrounded)
        {
            if (compensateGroundVel && (wasGrounded || wasWallGrounded))
            {
                if (!justJumped || jumpEnded)
                {
                    rb.velocity += groundVel;
                }
                else
                {
                    rb.velocity += new Vector3(groundVel.x, Mathf.Max(0, groundVel.y), groundVel.z);
                }
            }
            // Cleared after being carried over, so it is not added again next step.
            groundVel = Vector3.zero;
            groundAngVel = 0;
            airTime += Time.fixedDeltaTime;
        }

        DoCrouchLogic();

        // Example: with momentumDecayRate 2 and a step of 0.02, crouching lowers it by 0.04 per
        // step, reaching 0 after 25 steps; any step without crouching, or during a dash, restores
        // 1.
        momentumFactor = (crouching && dashTime == 0) ? Mathf.Clamp01(momentumFactor - props.momentumDecayRate * Time.fixedDeltaTime) : 1;

        // Dead characters get no steering; otherwise the input source's move vector is flattened.
        moveInput = dead ? Vector3.zero : F.Flatten(input.GetMoveInput());
        moveInputTransformed = moveInput;
        if (moveInputTransformed.sqrMagnitude > 0.001f)
            lastInputTransformed = moveInputTransformed;

        // Keeps the input direction but caps its length at 1, so diagonal input such as (1,0,1),
        // of length 1.41, steers no faster than straight input.
        moveInputFinal = moveInputTransformed.normalized * Mathf.Clamp01(moveInputTransformed.magnitude);

        if (grappled)
        {
            // While attached, steering points horizontally at the anchor at full strength,
            // whatever the player's input.
            moveInputFinal = Vector3.ProjectOnPlane(grapplePoint - rb.position, Vector3.up).normalized;
        }
        else if (wallGrounded && !grounded)
        {
            // While wall-running in the air, the part of the input pointing into the wall and any
            // vertical part are removed, but the original strength is kept.
            moveInputFinal = Vector3.ProjectOnPlane(Vector3.ProjectOnPlane(moveInputFinal, wallHit.normal), Vector3.up).normalized * moveInputFinal.magnitude;
        }
        else if (wallJumpTime > 0 && !grounded && !wallGrounded)
        {
            // After a wall jump, input is blended toward wallJumpDir scaled by the remaining time
            // fraction. The blend weight also grows as input opposes that direction: with a
            // fraction of 1, input straight back at the wall (dot -1) gives weight 1, while input
            // along wallJumpDir gives 0.
            moveInputFinal = Vector3.Lerp(moveInputFinal,
                wallJumpDir * (wallJumpTime / props.wallJumpDuration),
                wallJumpTime / props.wallJumpDuration * (1 - Vector3.Dot(moveInputFinal.normalized, wallJumpDir)) * 0.5f);
        }

        // Runs after input shaping because an active dash overwrites moveInputFinal with the dash
        // direction.
        DoDashLogic();

        // The dive clock only advances while diving; the once-per-air-time dive flags reset on any
        // grounded step without a dive.
        if (diving)
            diveStartTime += Time.fixedDeltaTime;
        else if (grounded)
        {
            hasDived = false;
            hasTrueDived = false;
        }

        // The move lock zeroes input here, but walk-to steering below runs afterwards, so a
        // scripted walk still moves a locked character.
        if (moveLocked)
            moveInputFinal = Vector3.zero;

        // Scripted walk: approach the point, then turn in place toward walkToLookDir, then stop
        // and report arrival once grounded.
        if(walkingToPoint)
        {
            Vector3 posDiff = new Vector3(walkToPoint.x, 0, walkToPoint.z) - new Vector3(rb.position.x, 0, rb.position.z);
            if (posDiff.sqrMagnitude > 0.1f)
            {
                // Strength is 0.2 per unit of horizontal distance, clamped between 0.1 and 1. A
                // point 3 units away gives 0.6 and anything beyond 5 units gives 1; the approach
                // ends once within about 0.32 units (sqrMagnitude 0.1).
                moveInputFinal = posDiff.normalized * Mathf.Clamp(posDiff.magnitude * 0.2f, 0.1f, 1f);
            }
            else if(Vector3.Dot(tr.forward, F.FlatNormalize(walkToLookDir)) < 0.98f)
            {
                // Turning ends when the facing is within about 11.5 degrees of the look direction
                // (dot 0.98); the small 0.1 input only rotates the body toward it.
                moveInputFinal = walkToLookDir.normalized * 0.1f;
            }
            else
            {
                moveInputFinal = Vector3.zero;

                if (!hasReachedWalkToPoint && grounded)
                {
                    hasReachedWalkToPoint = true;
                    // Arrival fires once per SetWalkTo call, and the listeners are then dropped,
                    // so callers must register again for the next walk.
                    walkPointReachedEvent.Invoke();
                    walkPointReachedEvent.RemoveAllListeners();
                }
            }
        }

        // Facing snaps to the input direction at once; without input the rotation from the last
        // input is kept.
        if (moveInputFinal.sqrMagnitude > 0.001f)
        {
            moveRot = Quaternion.LookRotation(moveInputFinal.normalized, Vector3.up);
            rb.rotation = moveRot;
        }

        // moveRight is the facing direction (moveRot's forward) and moveSide its right-hand side;
        // velocity is split along these two.
        Vector3 moveRight = moveRot * Vector3.forward;
        Vector3 moveSide = moveRot * Vector3.right;

        // Target speed along the facing; a partial input gives a proportionally lower target.
        Vector3 targetVel = moveInputFinal * trueMaxSpeed;

        float currentVelDot = Vector3.Dot(flatVel, moveRight);
        float sideVelDot = Vector3.Dot(flatVel, moveSide);

        Debug.DrawRay(rb.position, moveRight * currentVelDot, Color.blue);
        Debug.DrawRay(rb.position, moveSide * sideVelDot, Color.red);

        // With input, only forward speed above the target is braked, and the braking shrinks by
        // momentumFactor as velocity lines up with input. At momentumFactor 1, moving straight
        // along the input gives zero braking, so overspeed from a dash is kept until crouching
        // lowers the factor. Without input, all forward speed is braked. When velocity opposes
        // input, currentVelDot is negative, so the added term lowers moveDecel and raises the push
        // toward the input.
        float moveDecel = ((grounded ? props.decel : props.airDecel) * (
            (moveInputFinal.sqrMagnitude > 0.001f ?
            Mathf.Max(0, currentVelDot - targetVel.magnitude) * Mathf.Clamp01(Vector3.Dot(moveRight, flatVel.normalized)) * (1 - momentumFactor * Mathf.Max(0, Vector3.Dot(flatVel.normalized, moveInputFinal.normalized))) :
                currentVelDot)
            + (Vector3.Dot(flatVel.normalized, moveInputFinal.normalized) < 0 && (moveInputFinal.sqrMagnitude > 0.001f) ? currentVelDot : 0) //counter speedup against opposite sides after hitting a wall
            ));


        // Forward push equals target speed minus current forward speed, but never below -(1 -
        // input strength) * trueMaxSpeed, then boosted by sideways speed. Example: trueMaxSpeed 20
        // with full aligned input at forward speed 15 and no sideways speed gives 5; half input
        // from standing still gives 10.
        float moveAccel = (Mathf.Max((1 - moveInputFinal.magnitude) * -trueMaxSpeed, targetVel.magnitude - currentVelDot * Mathf.Clamp01(Vector3.Dot(moveRight, flatVel.normalized))) * (1 + Mathf.Abs(sideVelDot) * (grounded ? props.sideVelBoost : props.airSideVelBoost) * sideBoostLimit) - moveDecel);
        // Sideways speed is always pushed back toward zero, with separate ground and air rates.
        float moveSideForce = -sideVelDot * ((grounded ? props.sideVelDecel : props.airSideVelDecel));

        // Built in the facing frame: x is the sideways correction and z the forward push.
        Vector3 moveForce = moveRot * new Vector3(moveSideForce, 0, moveAccel);
        if (wallGrounded)
        {
            // Only reduced when facing into the wall, with a dot below -0.1 against its flattened
            // normal.
            if (Vector3.Dot(moveRight, Vector3.ProjectOnPlane(wallHit.normal, Vector3.up).normalized) < -0.1f)
            {
                // Scaled by how directly the facing points into the wall and by how vertical the
                // wall is, so a steep wall ahead cuts the push while a sloped one lets more
                // through.
                moveForce *= Mathf.Clamp01(Vector3.Dot(-moveRight, Vector3.ProjectOnPlane(wallHit.normal, Vector3.up).normalized)) * (1 - Mathf.Abs(Vector3.Dot(wallHit.normal, Vector3.up)));
                // In the air, the part of the push along the wall's flattened normal is removed so
                // the character slides along the wall; on the ground the sideways boost is cut as
                // the facing lines up with the wall normal.
                if (!grounded)
                {
                    moveForce = Vector3.ProjectOnPlane(moveForce, Vector3.ProjectOnPlane(wallHit.normal, Vector3.up).normalized);
                    sideBoostLimit = 1;
                }
                else
                    sideBoostLimit = 1 - Mathf.Abs(Vector3.Dot(moveRight, wallHit.normal));
            }
        }
        else
            sideBoostLimit = 1;

        // Either the grapple pull or the regular move force is applied inside; the two are never
        // applied in the same step.
        DoGrappleAndMoveLogic(moveForce, jumpEnded);

        DoJumpLogic();

        DoSpinLogic();

        if (invincibleTimer >= 0)
        {
            invincibleTimer -= Time.fixedDeltaTime;
        }
        else
            invincibleTimer = -1;
        // Hurt timer, invincibility power, rival racers, move locks and scripted walks each make
        // the character immune to Damage.
        invincible = (invincibleTimer >= 0 || invincblePowerOn || isRivalRacer || moveLocked) || walkingToPoint;

        // Recomputed each step from the current attack states, after invincible has been updated.
        invincibleAgainstEnemies = (invincible || spinning || spinStoppedTime < props.spinEndDelay || dashTime > 0 || dashStoppedTime < props.dashEndDelay || trueDiving) || grappled;
        // The dash hitbox stays on during a dash, a true dive or a grapple attachment, and for
        // dashEndDelay after a dash ends; ghosts keep it off.
        if (!isGhost && (dashTime > 0 || trueDiving || grappled || dashStoppedTime < props.dashEndDelay))
        {
            if (!dashCol.enabled)
                dashCol.enabled = true;
        }
        else
        {
            if (dashCol.enabled)
                dashCol.enabled = false;
        }

        // The combo ends when comboTimeLimit passes without ReceiveSentImpact resetting comboTime.
        if (comboValue > 0)
        {
            comboTime += Time.fixedDeltaTime;
            if (comboTime > comboTimeLimit)
            {
                comboValue = 0;
            }
        }
    }

    /// <summary>
    /// Grounded: spring the body toward targetGroundDist, ride the platform, clear the wall and
    /// air-use state, and turn a dive landing into a dash. Airborne: count down the wall jump,
    /// apply the dive forces and cap the fall speed.
    /// </summary>
    void DoGroundLogic(bool wasGrounded, bool jumpEnded)
    {
        if (grounded)
        {
            airTime = 0;

            Debug.DrawLine(rb.position, groundHit.point, Color.green);

            // First grounded step: report the landing speed and whether it came from a dive, then
            // remove the platform velocity added on leaving, since on the ground Translate carries
            // the body instead.
            if (!wasGrounded)
            {
                LandEvent.Invoke(rb.velocity.y, diving);
                if (compensateGroundVel)
                    rb.velocity -= groundVel;
            }

            // The spring is skipped while attached by the grapple and during the rising part of a
            // jump, so it does not cancel the jump force.
            if (!grappled && jumpEnded)
            {
                // Counters vertical velocity. When falling it is scaled by groundNormal.y raised
                // to the flat speed, clamped 1 to 10. On flat ground the factor is 1; on a 30
                // degree slope at speed 10 it is 0.866^10, about 0.24, so fast slope runs keep
                // more of their downward speed.
                float groundKillForce = rb.velocity.y * props.groundForceDampening * (rb.velocity.y < 0 ? Mathf.Pow(Vector3.Dot(groundHit.normal, Vector3.up), Mathf.Clamp(flatVel.magnitude, 1, 10)) : 1);

                // Grows when facing downhill while falling fast, lowering the spring cap toward
                // groundForceMin; with little flat speed or no downward speed the cap stays at
                // groundForce.
                float targetKillForceMult = 1 - Mathf.Clamp01(Vector3.Dot(groundHit.normal, tr.forward) * (Mathf.Max(0, rb.velocity.y * -props.groundDotSlopeSpeedFactor * Mathf.Clamp01(flatVel.magnitude))));
                targetKillForceMult = Mathf.Pow(targetKillForceMult, props.groundDotSlopeSpeedPower);

                // The spring value is (targetGroundDist - hitDistance) * groundForce minus the
                // damping, capped from above. Example: target 1, distance 0.8, groundForce 5, no
                // vertical speed gives 1.0 upward; a distance of 1.2 gives 1.0 downward, which
                // holds the body to the ground.
                float groundForce = Mathf.Min((props.targetGroundDist - groundHit.distance) * props.groundForce - groundKillForce, props.groundForceMin + (props.groundForce - props.groundForceMin) * targetKillForceMult);
                rb.AddForce(Vector3.up * (groundForce), ForceMode.VelocityChange);
            }

            // Holding jump at a wall drops the platform velocity for this step, so the body is not
            // carried along.
            if (wallGrounded && input.GetJumpButton())
            {
                groundVel = Vector3.zero;
            }

            // Platform motion is applied by moving the transform: groundVel times the step, and a
            // yaw of the platform's y angular velocity value per step.
            tr.Translate(groundVel * Time.fixedDeltaTime, Space.World);
            tr.Rotate(Vector3.up, groundAngVel, Space.World);

            Debug.DrawRay(groundHit.point, groundVel, Color.red);

            // Landing ends any wall-jump steering and restores the air dash, spin and grapple.
            wallGroundTime = 0;
            wallJumpTime = 0;
            wallJumpDir = Vector3.zero;

            usedAirSpin = false;
            usedAirDash = false;
            usedAirGrapple = false;
            // Landing from a dive becomes a dash unless a grapple or spin is active; crouch is
            // read from the button first, so the dash can start crouched.
            if (diving)
            {
                diving = false;
                diveStartTime = 0;

                // crouching is set here before StartDash, because trueMaxSpeed and momentum read
                // it in the same step.
                if (!grappling && !spinning)
                {
                    crouching = (input.GetCrouchButton() && !grappled && !moveLocked);
                    StartDash();
                }
            }
        }
        else
        {
            // Counts down only in the air; landing zeroes it directly.
            if (wallJumpTime > 0) wallJumpTime = Mathf.Max(0, wallJumpTime - Time.fixedDeltaTime);

            // Past diveStartDelay each step adds diveForce downward. Before that, the negated
            // gravity vector is added as a velocity change, unless this dive has already passed
            // the delay once during this air time.
            if (diving)
            {
                if (diveStartTime > props.diveStartDelay)
                {
                    rb.AddForce(Vector3.down * props.diveForce, ForceMode.VelocityChange);
                    hasTrueDived = true;
                }
                else if (!hasTrueDived)
                {
                    rb.AddForce(-Physics.gravity, ForceMode.VelocityChange);
                }
            }
            // Adds fallSpeedDrag times the downward speed back upward while past the cap. Example:
            // drag 0.1 at -40 with a cap of 30 adds 4 per step.
            if (rb.velocity.y < -maxFallSpeed)
            {
                rb.AddForce(Vector3.up * -rb.velocity.y * props.fallSpeedDrag, ForceMode.VelocityChange);
            }
        }
    }

    /// <summary>
    /// Airborne wall contact runs the wall run: remove platform velocity on first touch, ride the
    /// wall's platform, stop the fall on first contact, float, stick and grab ledges. When also
    /// grounded, only the part of the wall platform's velocity pointing away from the wall moves
    /// the body, as a push.
    /// </summary>
    void DoWallGroundLogic(bool wasWallGrounded, bool wasGrounded)
    {
        if (wallGrounded)
        {
            airTime = 0;
            usedAirGrapple = false;

            Debug.DrawLine(rb.position, wallHit.point, Color.yellow);

            if (!grounded)
            {
                // On first contact, or when coming off the ground, the platform velocity is
                // removed and the smoothed normal starts at the real normal rather than at a stale
                // value.
                if (!wasWallGrounded || wasGrounded)
                {
                    if (compensateGroundVel)
                        rb.velocity -= groundVel;
                    smoothWallNormal = wallHit.normal;
                }
                tr.Translate(groundVel * Time.fixedDeltaTime, Space.World);

                if (!grappled && !spinning)
                {
                    // On the first wall step any downward speed is removed, so a wall run starts
                    // with no downward speed.
                    if (!wasWallGrounded)
                    {
                        rb.velocity = new Vector3(rb.velocity.x, Mathf.Max(0, rb.velocity.y), rb.velocity.z);
                    }

                    // The upward push is full until wallGroundTime reaches wallRunForceFalloff,
                    // then falls off as falloff/time: with a falloff of 0.5, one second in gives
                    // half strength.
                    if (rb.velocity.y < 0)
                    {
                        rb.AddForce(-Physics.gravity * props.wallRunFloatForce * (props.wallRunForceFalloff / Mathf.Max(wallGroundTime, props.wallRunForceFalloff)), ForceMode.VelocityChange);

                        wallGroundTime += Time.fixedDeltaTime;
                    }

                    smoothWallNormal = Vector3.Slerp(smoothWallNormal, wallHit.normal, props.wallNormalSmoothRate * Time.fixedDeltaTime);

                    // No wall sticking during wall-jump time, so the jump can leave the wall.
                    if (wallJumpTime == 0)
                    {
                        // While the platform moves down, the stick force fades on walls whose
                        // normal tilts upward and is gone from a normal.y of 0.25 and up.
                        float downSpeedFactor = groundVel.y < 0 ? 1 - Mathf.Clamp01(Vector3.Dot(wallHit.normal, Vector3.up) * 4) : 1;
                        rb.AddForce(-smoothWallNormal * props.wallStickForce * downSpeedFactor, ForceMode.VelocityChange);

                        // With no wall found at head height, the top edge is taken as a ledge and
                        // extra upward force is applied.
                        if (!wallCheckTop)
                            rb.AddForce(-Physics.gravity + Vector3.up * props.ledgeGrabForce, ForceMode.VelocityChange);
                    }
                }
            }
            else
                tr.Translate(wallVel * Mathf.Clamp01(Vector3.Dot(wallHit.normal, wallVel.normalized)) * Time.fixedDeltaTime, Space.World);
        }
    }

    void DoCrouchLogic()
    {
        // Recomputed every step from the button, so crouch ends as soon as the button is released,
        // the character leaves the ground or a lock starts.
        crouching = (input.GetCrouchButton() && grounded && !grappled && !dead && !moveLocked && !walkingToPoint);

        // Live, non-ghost characters always have exactly one of the stand and crouch colliders
        // enabled.
        if(!dead && !isGhost)
        {
            if (crouching)
            {
                if (!crouchCol.enabled)
                    crouchCol.enabled = true;
                if (standCol.enabled)
                    standCol.enabled = false;
            }
            else
            {
                if (crouchCol.enabled)
                    crouchCol.enabled = false;
                if (!standCol.enabled)
                    standCol.enabled = true;
            }
        }
        else
        {
            // Dead characters and ghosts have both body colliders off.
            if (standCol.enabled) standCol.enabled = false;
            if (crouchCol.enabled) crouchCol.enabled = false;
        }
    }

    /// <summary>
    /// While active, the dash keeps resetting dashStoppedTime, holds steering to the dash direction
    /// and adds dashForce until horizontal speed reaches dashSpeed; when inactive, it counts
    /// cooldown time.
    /// </summary>
    void DoDashLogic()
    {
        if (dashTime > 0)
        {
            dashTime = Mathf.Max(0, dashTime - Time.fixedDeltaTime);
            dashStoppedTime = 0;

            // On a wall in the air, the dash bends along the wall surface; otherwise it returns to
            // the direction at dash start.
            if(wallGrounded && !grounded)
                dashDir = Vector3.ProjectOnPlane(Vector3.ProjectOnPlane(dashDir, wallHit.normal), Vector3.up).normalized;
            else
                dashDir = dashDirStart;

            moveInputFinal = dashDir;

            // The force stops once horizontal speed reaches dashSpeed (plus the speed power), so
            // the dash tops out at that speed rather than adding speed without limit; attached
            // characters get no dash force.
            if (flatVel.magnitude < props.dashSpeed + (speedJumpPowerOn ? speedPowerIncrease : 0) && !grappled)
            {
                Vector3 finalDir = dashDir;
                // On the ground the direction is tilted along the slope, so the dash follows it.
                if (grounded)
                    finalDir = Vector3.ProjectOnPlane(dashDir, groundHit.normal).normalized;

                rb.AddForce(finalDir * props.dashForce, ForceMode.VelocityChange);
            }
        }
        else
        {
            dashDir = Vector3.zero;
            dashStoppedTime += Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// While attached: pull toward the anchor until within the release distance or until the target
    /// is disabled. Otherwise: apply the regular move force, tilted onto slopes and limited on
    /// walls. Finally, finalGrapplePoint is updated for either state.
    /// </summary>
    void DoGrappleAndMoveLogic(Vector3 moveForce, bool jumpEnded)
    {
        if (grappled)
        {
            grappleEndTime = 0;
            dashStoppedTime = 0;

            // Release distance runs from 2 * groundCheckRadius when the anchor is level with the
            // body to 2 * groundCheckDistance when it is straight above or below, and is
            // multiplied by the wedge factor when wedged.
            float grappleDist = Mathf.Lerp(props.groundCheckRadius * 2, props.groundCheckDistance * 2, Mathf.Abs(Vector3.Dot((grapplePoint - rb.position).normalized, Vector3.up))) * (grappledWedge ? grappleWedgeFactor : 1);
            // The attachment ends if the hit collider is gone, disabled or its object is inactive.
            bool grappledValid = grappleHit.collider != null;
            if (grappledValid)
                grappledValid = grappleHit.collider.enabled && grappleHit.transform.gameObject.activeInHierarchy;
            if (Vector3.Distance(rb.position, grapplePoint) > grappleDist && grappledValid)
            {
                // Adds the negated gravity vector as a velocity change while pulling.
                rb.AddForce(-Physics.gravity, ForceMode.VelocityChange);
                // Removes velocity scaled by 1 minus the cosine to the anchor: none when heading
                // straight at it, all of it at right angles, and twice it when moving directly
                // away, which reverses that motion.
                rb.AddForce(-rb.velocity * (1 - Vector3.Dot(rb.velocity.normalized, (grapplePoint - rb.position).normalized)), ForceMode.VelocityChange);
                // Pulls toward the anchor by grappleForce times (grappleReelSpeed minus current
                // speed toward it). Example: reel speed 30, speed toward 10, force 0.5 gives 10.
                rb.AddForce(((grapplePoint - rb.position).normalized * props.grappleForce * (props.grappleReelSpeed - rb.velocity.magnitude * Vector3.Dot(rb.velocity.normalized, (grapplePoint - rb.position).normalized))), ForceMode.VelocityChange);
            }
            else
            {
                CancelGrapple();
            }
        }
        else
        {
            grappleEndTime += Time.fixedDeltaTime;

            if (grounded)
            {
                if (jumpEnded)
                {
                    // On the ground, after the rising part of a jump, the force is tilted along
                    // the slope with its length kept.
                    moveForce = Vector3.ProjectOnPlane(moveForce, groundHit.normal).normalized * moveForce.magnitude;
                    Debug.DrawRay(rb.position, moveForce);
                }
            }

            float wallLimit = 1;

            if (wallGrounded && moveInputFinal.sqrMagnitude > 0.001f)
            {
                // In the air beside a wall, acceleration is cut when slow: (speed / (trueMaxSpeed
                // * input strength)) ^ wallAccelFactorPower, clamped to [minWallAccelFactor, 1].
                // Example: 10 of 20 with power 2 gives 0.25 before clamping.
                wallLimit = Mathf.Clamp(Mathf.Pow(flatVel.magnitude / (trueMaxSpeed * moveInputFinal.magnitude), props.wallAccelFactorPower), props.minWallAccelFactor, 1f);
            }

            // The wall limit only applies to air acceleration; grounded movement uses props.accel
            // unchanged.
            rb.AddForce(moveForce * (grounded ? props.accel : props.airAccel * wallLimit), ForceMode.VelocityChange);
        }

        if (grappling)
        {
            finalGrapplePoint = grappleStart + grappleDir * grappleProgressDist;
        }
        else if (grappled)
        {
            finalGrapplePoint = grapplePoint;

        }
        else
        {
            finalGrapplePoint = rb.position;
        }
    }

    /// <summary>
    /// While the button is held after a jump (airborne, or on the takeoff step) and not attached or
    /// diving, adds jump force for the chosen duration; a wall jump uses wallJumpForce.
    /// </summary>
    void DoJumpLogic()
    {
        if (jumpButtonHold && (!grounded || justJumped) && !grappled && !diving)
        {
            if (Time.timeSinceLevelLoad - jumpStartTime <= chosenJumpDuration)
            {
                // Force shape is sin(pi * (1 - t/duration)^jumpFalloff): 0 at the start, peaking
                // at 1, back to 0 at the end. With falloff 1 the peak is at half duration; with
                // falloff 2 it comes at about 0.29 of the duration.
                float jumpMult = Mathf.Sin(Mathf.PI * Mathf.Pow(1 - ((Time.timeSinceLevelLoad - jumpStartTime) / chosenJumpDuration), props.jumpFalloff));
                rb.AddForce(Vector3.up * ((wallJumped ? props.wallJumpForce : props.jumpForce) + (speedJumpPowerOn ? jumpPowerIncrease : 0)) * jumpMult, ForceMode.VelocityChange);
            }
        }
    }

    void DoSpinLogic()
    {
        if (spinning)
        {
            spinStoppedTime = 0;

            // In the air the spin adds a float force, scaled down as upward speed nears
            // spinFloatSpeedLimit and gone at or above it.
            if (!grounded && !grappled)
                rb.AddForce(Vector3.up * props.spinFloatForce * (1f - Mathf.Clamp01(Mathf.Max(0, rb.velocity.y) / props.spinFloatSpeedLimit)), ForceMode.VelocityChange);

            // Spin ends on time alone; spinStoppedTime then counts cooldown and the spinEndDelay
            // hitbox window.
            if (Time.timeSinceLevelLoad - spinStartTime > props.spinDuration)
                CancelSpin();
        }
        else
        {
            spinStoppedTime += Time.fixedDeltaTime;
        }

        // The spin hitbox stays on for spinEndDelay after the spin ends; ghosts never enable it.
        if (!isGhost && (spinning || spinStoppedTime < props.spinEndDelay))
        {
            if (!spinCol.enabled)
                spinCol.enabled = true;
        }
        else if (spinCol.enabled) spinCol.enabled = false;
    }

    /// <summary>
    /// Casts a ring of groundCheckRays rays plus one centre ray downward, all shifted by one step
    /// of movement. The closest hit whose normal is flat enough becomes groundHit. The result also
    /// sets the platform velocity and can damage the character.
    /// </summary>
    void GroundCheck()
    {
        // Reset first, so a step with no valid hit leaves the character ungrounded.
        groundHit = new RaycastHit();

        // With zero rays no ray is cast, not even the centre one, so the character is never
        // grounded.
        if (props.groundCheckRays > 0)
        {
            float closestDist = Mathf.Infinity;

            float rayAngle = 0;
            for (int i = 0; i < props.groundCheckRays; i++)
            {
                Vector3 circleDir = new Vector3(Mathf.Cos(rayAngle), 0, Mathf.Sin(rayAngle));
                // Ring rays sit groundCheckRadius from the centre, turned with moveRot; with 4
                // rays they are at 0, 90, 180 and 270 degrees around the facing.
                Ray circleRay = new Ray(rb.position + Vector3.up * props.groundCheckHeightStart + moveRot * circleDir * props.groundCheckRadius + trueVelocity, Vector3.down * props.groundCheckDistance);

                RaycastHit hit = new RaycastHit();
                if(Physics.Raycast(circleRay, out hit, props.groundCheckDistance, props.groundCheckMask, QueryTriggerInteraction.Ignore))
                {
                    // Slopes steeper than minGroundAngleDot are ignored even when closer, so they
                    // never count as ground.
                    if (hit.distance < closestDist && Vector3.Dot(hit.normal, Vector3.up) >= props.minGroundAngleDot)
                    {
                        closestDist = hit.distance;
                        groundHit = hit;
                    }
                }

                Debug.DrawRay(circleRay.GetPoint(0), Vector3.down * props.groundCheckDistance, Color.magenta);

                rayAngle += 360 * Mathf.Deg2Rad / props.groundCheckRays;
            }

            RaycastHit centerHit = new RaycastHit();
            if (Physics.Raycast(rb.position + Vector3.up * props.groundCheckHeightStart + trueVelocity, Vector3.down, out centerHit, props.groundCheckDistance, props.groundCheckMask, QueryTriggerInteraction.Ignore))
            {
                if (centerHit.distance < closestDist && Vector3.Dot(centerHit.normal, Vector3.up) >= props.minGroundAngleDot)
                {
                    closestDist = centerHit.distance;
                    groundHit = centerHit;
                }
            }

            Debug.DrawRay(rb.position + Vector3.up * props.groundCheckHeightStart + trueVelocity, Vector3.down * props.groundCheckDistance, Color.magenta);
        }

        // A hit does not count as ground while dead or attached by the grapple.
        grounded = groundHit.collider != null && !dead && !grappled;
        if (grounded)
        {
            groundVel = Vector3.zero;
            groundAngVel = 0;

            // Only a MovingPlatform on the hit collider itself supplies motion; other ground
            // leaves groundVel and groundAngVel at zero.
            MovingPlatform movingPlat = groundHit.collider.GetComponent<MovingPlatform>();
            if (movingPlat != null)
            {
                compensateGroundVel = movingPlat.compensateVelocity;
                // Sampled at the body's horizontal position at the hit's height, so a rotating
                // platform gives the velocity under the character.
                groundVel = movingPlat.GetPointVelocity(new Vector3(rb.position.x, groundHit.point.y, rb.position.z));
                if (movingPlat.projectOntoNormal)
                {
                    groundVel = Vector3.ProjectOnPlane(groundVel, groundHit.normal);
                }
                groundAngVel = movingPlat.angularVelocity.y;
            }

            // Only ground higher than foot height can hurt, with knockback along the ground normal
            // scaled by 10.
            if (groundHit.point.y > rb.position.y + props.footHeight)
            {
                if (groundHit.collider.CompareTag(LayerInfo.damageTag))
                {
                    // Damage-tagged enemy-layer colliders are ignored while
                    // invincibleAgainstEnemies is set; other damage colliders still hurt.
                    if (groundHit.collider.gameObject.layer != LayerInfo.enemyLayer || !invincibleAgainstEnemies) //ignore damaging physics colliders while big invincible
                    {
                        Damage(groundHit.normal * 10);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Casts a grid of horizontal rays: wallCheckSections heights across wallCheckHeight, each with
    /// wallCheckRays directions across a fraction of a full turn centred on the facing. It then
    /// picks the steep hit most facing the last input and decides whether that wall's platform
    /// motion goes to groundVel or wallVel.
    /// </summary>
    void WallCheck()
    {
        wallCheckTop = false;

        wallHit = new RaycastHit();
        wallHits.Clear();
        // Both counts must exceed 1 because each is used as a divisor minus one; no walls are
        // detected while spinning or diving.
        if(props.wallCheckSections > 1 && props.wallCheckRays > 1 && !spinning && !diving)
        {
            // Crouching skips the top section, so wallCheckTop stays false then.
            for (int i = 0; i < props.wallCheckSections - (crouching ? 1 : 0); i++)
            {
                // Heights are evenly spaced and centred: with 3 sections and height 1 the offsets
                // are -0.5, 0 and 0.5 above wallCheckHeightStart.
                float wallCheckHeightCurrent = props.wallCheckHeight * -0.5f + props.wallCheckHeight * (i * 1f / (props.wallCheckSections - 1));

                for (int j = 0; j < props.wallCheckRays; j++)
                {

                    // With wallCheckRange 0.25 and 5 rays the angles are -45, -22.5, 0, 22.5 and
                    // 45 degrees from the facing.
                    float wallAngle = 2 * Mathf.PI * (props.wallCheckRange * -0.5f + props.wallCheckRange * (j * 1f / (props.wallCheckRays - 1)));

                    // Origins are shifted by one step of velocity; platform velocity is included
                    // only in the air, because on the ground Translate already moves the body.
                    Ray wallRay = new Ray(rb.position + Vector3.up * (wallCheckHeightCurrent + props.wallCheckHeightStart) + (rb.velocity + groundVel * (grounded ? 0 : 1)) * Time.fixedDeltaTime, tr.TransformDirection(new Vector3(Mathf.Sin(wallAngle), 0, Mathf.Cos(wallAngle))) * props.wallCheckDistance);

                    RaycastHit hit = new RaycastHit();
                    if (Physics.Raycast(wallRay, out hit, props.wallCheckDistance, props.wallCheckMask, QueryTriggerInteraction.Ignore))
                    {
                        // Only near-vertical hits, with an absolute normal.y at or below
                        // maxWallAngleDot, count as walls.
                        if (Mathf.Abs(Vector3.Dot(hit.normal, Vector3.up)) <= props.maxWallAngleDot)
                        {
                            wallHits.Add(hit);
                        }
                    }

                    // On the top section, a separate 1-unit ray is cast in each direction until
                    // one finds a wall.
                    if (!wallCheckTop && i == props.wallCheckSections-1)
                    {
                        Ray topRay = new Ray(wallRay.origin, wallRay.direction);
                        if (Physics.Raycast(topRay, out hit, 1, props.wallCheckMask, QueryTriggerInteraction.Ignore))
                        {
                            if (Mathf.Abs(Vector3.Dot(hit.normal, Vector3.up)) <= props.maxWallAngleDot)
                            {
                                wallCheckTop = true;
                            }
                        }

                        Debug.DrawRay(topRay.GetPoint(0), topRay.direction, Color.green);
                    }

                    Debug.DrawRay(wallRay.GetPoint(0), tr.TransformDirection(new Vector3(Mathf.Sin(wallAngle), 0, Mathf.Cos(wallAngle))) * props.wallCheckDistance, Color.blue);
                }
            }
        }

        // The first hit is always taken; later ones replace it if they face the last input better,
        // or tie and are nearer.
        float bestDot = -1; float bestDist = Mathf.Infinity;
        for (int i = 0; i < wallHits.Count; ++i)
        {
            float dot = Vector3.Dot(lastInputTransformed.normalized, -wallHits[i].normal);
            if (dot > bestDot || wallHit.collider == null)
            {
                bestDot = dot;
                bestDist = wallHits[i].distance;
                wallHit = wallHits[i];
            }
            else if (Mathf.Approximately(dot, bestDot) && wallHits[i].distance < bestDist)
            {
                bestDist = wallHits[i].distance;
                wallHit = wallHits[i];
            }
        }

        // Spinning and grappling characters never count as wall-grounded, even with a hit.
        wallGrounded = (wallHit.collider != null && !dead && !grappled && !spinning);

        if(wallGrounded)
        {
            MovingPlatform movingPlat = wallHit.collider.GetComponent<MovingPlatform>();
            // In the air the wall platform's motion goes into groundVel, so it is carried like
            // ground motion; on the ground it goes into wallVel for the push-only Translate.
            if (!grounded)
            {
                groundVel = Vector3.zero;
                groundAngVel = 0;
                if (movingPlat != null)
                {
                    compensateGroundVel = movingPlat.compensateVelocity;
                    groundVel = movingPlat.GetPointVelocity(new Vector3(rb.position.x, wallHit.point.y, rb.position.z));
                    if (movingPlat.projectOntoNormal)
                    {
                        groundVel = Vector3.ProjectOnPlane(groundVel, wallHit.normal);
                    }
                    groundAngVel = movingPlat.angularVelocity.y;
                }
            }
            else if (movingPlat != null)
            {
                compensateGroundVel = movingPlat.compensateVelocity;

                wallVel = movingPlat.GetPointVelocity(new Vector3(rb.position.x, wallHit.point.y, rb.position.z));
                if (movingPlat.projectOntoNormal)
                {
                    wallVel = Vector3.ProjectOnPlane(wallVel, wallHit.normal);
                }
            }
        }
        else
        {
            wallVel = Vector3.zero;
        }
    }


    /// <summary>
    /// Per-frame button handling: starts jumps, dives, dashes, grapples and spins by setting state
    /// that FixedUpdate acts on. Dead, locked or walking characters ignore all presses.
    /// </summary>
    void Update()
    {
        flatVel.Set(rb.velocity.x, 0, rb.velocity.z);

        if (!dead && !moveLocked && !walkingToPoint)
        {
            if (!diving)
            {
                // Pressing jump while attached releases the grapple; in the air it also ensures at
                // least jumpStartSpeed upward.
                if (input.GetJumpButtonDown())
                {
                    if (grappled)
                    {
                        CancelGrapple();

                        if (!grounded && !wallGrounded)
                        {
                            rb.velocity = new Vector3(flatVel.x, Mathf.Max(rb.velocity.y, props.jumpStartSpeed), flatVel.z);
                        }
                    }

                    // A new jump needs the previous jump state fully cleared, so holding or
                    // mashing does not restart it.
                    if (!jumpButtonHold && !justJumped)
                    {
                        if ((grounded || airGrounded || wallGrounded) && !grappled)
                        {
                            jumpButtonHold = true;
                            jumpStartTime = Time.timeSinceLevelLoad;
                            justJumped = true;
                            // Vertical speed becomes the current upward speed clamped to [0,
                            // maxJumpStartSpeed] plus jumpStartSpeed. With a start speed of 8 and
                            // a cap of 2: falling at -5 gives 8, and rising at 3 gives 10.
                            rb.velocity = new Vector3(flatVel.x, Mathf.Clamp(rb.velocity.y, 0, props.maxJumpStartSpeed) + props.jumpStartSpeed, flatVel.z);
                            wallJumped = false;
                            chosenJumpDuration = trueJumpDuration;
                            jumpEvent.Invoke();

                            // A wall jump also pushes away along the flattened wall normal and
                            // starts the wall-jump steering timer.
                            if (wallGrounded && !grounded) {
                                wallJumpDir = Vector3.ProjectOnPlane(wallHit.normal, Vector3.up).normalized;
                                rb.AddForce(wallJumpDir * props.wallJumpStartForce, ForceMode.Impulse);
                                wallJumpTime = props.wallJumpDuration;
                                wallJumped = true;
                            }
                        }
                    }
                }
                else if (!input.GetJumpButton())
                {
                    // justJumped waits for contact after half the duration, so the still-grounded
                    // takeoff steps do not clear it at once.
                    jumpButtonHold = false;

                    if ((grounded || wallGrounded) && Time.timeSinceLevelLoad - jumpStartTime > chosenJumpDuration * 0.5f)
                        justJumped = false;
                }
            }
            else
            {
                // Diving drops any jump in progress.
                jumpButtonHold = false;
                justJumped = false;
            }

            // Dives only start in the air, and they cancel the dash and any hook still in flight.
            if (input.GetCrouchButtonDown() && !diving && !grounded && !spinning && !grappled)
            {
                diving = true;

                // Only the first dive of an air time removes downward speed; hasDived is cleared
                // on the ground.
                if (!hasDived)
                {
                    hasDived = true;
                    rb.velocity = new Vector3(flatVel.x, Mathf.Max(0, rb.velocity.y), flatVel.z);
                }

                diveStartTime = 0;
                dashTime = 0;
                if(grappling)
                {
                    grappling = false;
                }
                diveEvent.Invoke();
            }

            // Air dashes are allowed once per air time; starting one in the air also removes
            // downward speed.
            if (input.GetDashButtonDown() && dashTime == 0 && dashStoppedTime >= props.dashDelay && (grounded || !usedAirDash) && !grappled && !spinning && !diving)
            {
                StartDash();
                if (!grounded)
                {
                    usedAirDash = true;
                    rb.velocity = new Vector3(flatVel.x, Mathf.Max(0, rb.velocity.y), flatVel.z);
                }
            }

            // The player hands its aim to the input source, which records it with the press; ghosts
            // and racers take theirs from the input source. Spin blocks grapple unless doubleLocks
            // is set.
            if ((!isGhost && !isRivalRacer ? input.GetGrappleButtonDown(GetGrappleDir()) : input.GetGrappleButtonDown()) && !grappling && (!spinning || doubleLocks))
            {
                // A grapple press ends a dive before launching.
                if (diving)
                    CancelDive();

                // Launch needs no current attachment and grappleDelay since the last one;
                // otherwise the press releases the attachment.
                if (!grappled && grappleEndTime > props.grappleDelay)
                {
                    StartCoroutine(GrappleLaunch());
                    // Only the first air grapple of an air time removes downward speed; wall
                    // contact and landing restore it.
                    if (!grounded && !usedAirGrapple)
                    {
                        usedAirGrapple = true;
                        rb.velocity = new Vector3(flatVel.x, Mathf.Max(0, rb.velocity.y), flatVel.z);
                    }
                    grappleLaunchEvent.Invoke(GetGrappleDir());
                }
                else
                {
                    CancelGrapple();
                }
            }
            // Spins are blocked while wall-running in the air and, unless doubleLocks is set,
            // while the grapple is active.
            if (input.GetSpinButtonDown() && !spinning && spinStoppedTime >= props.spinDelay && ((!grappling && !grappled) || doubleLocks) && (grounded || !wallGrounded))
            {
                if (diving)
                    CancelDive();

                spinning = true;
                spinStartTime = Time.timeSinceLevelLoad;
                spinEvent.Invoke();
                // Repeated air spins are allowed here, but only the first removes downward speed;
                // usedAirSpin only affects this and canSpin.
                if (!grounded && !usedAirSpin && !grappled)
                {
                    rb.velocity = new Vector3(flatVel.x, Mathf.Max(rb.velocity.y, 0), flatVel.z);
                    usedAirSpin = true;
                }
            }
        }

        // Uses unscaled time, so the freeze timer still runs down while the game's time scale is
        // 0.
        damageFreezeTimer = Mathf.Max(0, damageFreezeTimer - Time.unscaledDeltaTime);
    }

    void StartDash()
    {
        dashTime = props.dashDuration;
        // With input, the dash follows moveRot; without it, the transform's facing.
        dashDir = moveInputFinal.sqrMagnitude > 0.001f ? moveRot * Vector3.forward : tr.forward;
        // Kept so DoDashLogic can restore the original direction after a wall bends the dash.
        dashDirStart = dashDir;
        dashEvent.Invoke();
    }

    void CancelJump()
    {
        jumpButtonHold = false;
        justJumped = false;
    }

    void CancelDash()
    {
        dashTime = 0;
    }

    void CancelSpin()
    {
        spinning = false;
        spinStartTime = 0;
    }

    void CancelDive()
    {
        diving = false;
        diveStartTime = 0;
        diveCancelEvent.Invoke();
    }

    /// <summary>
    /// Clearing grappling also ends a GrappleLaunch coroutine at its next loop check.
    /// </summary>
    void CancelGrapple()
    {
        grappled = false;
        grappling = false;
        grappleHit = new RaycastHit();
    }

    /// <summary>
    /// Extends the hook one grappleSpeed step per physics step from a fixed start. A raycast on the
    /// grapple mask is tried first, then a sphere cast on the enemy mask. The hook attaches to a
    /// steep surface or enemy, wedges between opposite surfaces, or bends along gentle slopes,
    /// until attached, cancelled or out of range.
    /// </summary>
    IEnumerator GrappleLaunch()
    {
        grappling = true;
        grappled = false;

        // The start point is fixed at launch, so the hook flight does not follow the body.
        grappleStart = rb.position;
        grappleDir = GetGrappleDir();
        bool hitPrev = false; RaycastHit grapplePrev;
        grappleHit = new RaycastHit();
        grappleProgressDist = 0;

        while (!grappled && grappling && grappleProgressDist <= props.grappleDistance)
        {
            Debug.DrawRay(grappleStart, grappleDir * grappleProgressDist, Color.white);
            // The previous step's hit is kept to detect two opposite surfaces hit on consecutive
            // steps.
            grapplePrev = grappleHit;
            hitPrev = grapplePrev.collider != null;
            // Cast length is the travelled distance plus 0.1, so each step re-tests the whole path
            // from the start.
            bool hit = Physics.Raycast(grappleStart, grappleDir, out grappleHit, grappleProgressDist + 0.1f, props.grappleCheckMask, QueryTriggerInteraction.Ignore);
            if (!hit)
            {
                hit = Physics.SphereCast(grappleStart, props.grappleEnemyRadius, grappleDir, out grappleHit, grappleProgressDist + 0.1f, props.grappleEnemyMask, QueryTriggerInteraction.Ignore);
            }

            // Remembered so ReceiveSentImpact can release the hook when that enemy reports an
            // impact.
            grappledEnemy = (hit && grappleHit.transform.gameObject.layer == LayerInfo.enemyLayer) ? grappleHit.transform : null;

            // Attaches to near-vertical surfaces, using the same maxWallAngleDot as walls, or to
            // any enemy hit.
            if (hit && (Mathf.Abs(Vector3.Dot(grappleHit.normal, Vector3.up)) <= props.maxWallAngleDot || grappledEnemy != null))
            {
                grappled = true; grappledWedge = false;

                localGrapplePoint = grappleHit.transform.InverseTransformPoint(grappleHit.point);
                // Attaching stops the body, ends the jump and dash, and cancels a dive.
                rb.velocity = Vector3.zero;
                jumpButtonHold = false;
                justJumped = false;
                CancelDash();
                if (diving)
                    CancelDive();

                grappleHitEvent.Invoke(grappleHit.point, grappleHit.normal);
            }
            else
            {
                // Surfaces too flat to attach to do not stop the hook; it keeps travelling.
                grappleProgressDist += props.grappleSpeed * Time.fixedDeltaTime;

                if (hit) //cast another ray, slope the grapple based on how much we sphere casted
                {
                    //if we detect two surfaces at the same time, but on opposites sides, then presume we're in a wedge
                    if (hitPrev && Mathf.Abs(Mathf.Sign(Vector3.Dot(grappleHit.normal, Vector3.up)) - Mathf.Sign(Vector3.Dot(grapplePrev.normal, Vector3.up))) > 1.1f)
                    {
                        grappled = true; grappledWedge = true;
                        // Wider wedge angles give larger release distances: 120 degrees gives 6,
                        // and angles of 20 degrees or less give 1.
                        grappleWedgeFactor =  Mathf.Max(1, Vector3.Angle(grappleHit.normal, grapplePrev.normal) * 0.05f);

                        // The anchor is midway between the two hits, stored in the latest hit's
                        // local space.
                        Vector3 midPoint = Vector3.Lerp(grappleHit.point, grapplePrev.point, 0.5f);
                        localGrapplePoint = grappleHit.transform.InverseTransformPoint(midPoint);
                        rb.velocity = Vector3.zero;
                        jumpButtonHold = false;
                        justJumped = false;
                        CancelDash();
                        if (diving)
                            CancelDive();

                        grappleHitEvent.Invoke(midPoint, Vector3.Slerp(grappleHit.normal, grapplePrev.normal, 0.5f));
                    }
                    else
                    {
                        Vector3 nextGrapple = grappleDir * props.grappleSpeed * Time.fixedDeltaTime;
                        // Re-aims at a point one step beyond the hit, raised by step length times
                        // the tangent of the surface slope, so the hook climbs along it; on a 30
                        // degree slope with a 0.5 step that is about 0.29 higher.
                        grappleDir = (grappleHit.point + new Vector3(nextGrapple.x, nextGrapple.magnitude * Mathf.Tan(Vector3.Angle(grappleHit.normal, Vector3.up) * Mathf.Deg2Rad), nextGrapple.z) - grappleStart).normalized;
                    }
                }
            }
            yield return new WaitForFixedUpdate();
        }

        // Reached when out of range, attached, or cancelled.
        grappling = false;
    }

    /// <summary>
    /// Ghosts and racers use their input's direction; otherwise camera forward when
    /// InputManager.camForwardGrapple is set, else the facing, flattened onto the wall plane while
    /// wall-running in the air.
    /// </summary>
    Vector3 GetGrappleDir()
    {
        if (isGhost || isRivalRacer)
            return input.GetGrappleDir();

        Vector3 grappleForward = InputManager.camForwardGrapple ? InputManager.CameraTransformInput(Vector3.forward) : tr.forward;
        return (wallGrounded && !grounded) ? Vector3.ProjectOnPlane(grappleForward, wallHit.normal).normalized : grappleForward;
    }

    /// <summary>
    /// Each accepted hit costs one health point whatever the knockback size; at zero health the
    /// character dies instead of being knocked back.
    /// </summary>
    public void Damage(Vector3 knockback)
    {
        if (!invincible && !dead && !isGhost)
        {
            // Clamped so repeated hits cannot take health below 0.
            health = Mathf.Max(0, health - 1);
            // Set even on the fatal hit, before Die runs.
            damageFreezeTimer = props.damageFreezeTime;

            if (health == 0)
            {
                Die();
            }
            else
            {
                invincible = true;
                invincibleTimer = props.hurtInvincibleTime;
                // Velocity against the knockback is removed first, so the impulse is not cancelled
                // by the current motion.
                if (Vector3.Dot(rb.velocity.normalized, knockback.normalized) < 0)
                    rb.velocity = Vector3.ProjectOnPlane(rb.velocity, knockback.normalized);
                rb.AddForce(knockback, ForceMode.Impulse);
                damageEvent.Invoke();
            }
        }
    }

    /// <summary>
    /// Repeat calls do nothing once dead. Ghosts are not marked dead, but their states are still
    /// reset.
    /// </summary>
    public void Die()
    {
        if (dead) return;

        // A dead body is made kinematic, which stops physics from moving it until Respawn turns
        // that off.
        if (!isGhost)
        {
            dead = true;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            rb.isKinematic = true;
            dieEvent.Invoke();
        }

        // Clears every action, combo and power, and makes dash and spin ready at once.
        ResetStates();
    }

    /// <summary>
    /// Like Die, but also flags drowning and records drownVel, 30 units down plus the current flat
    /// velocity.
    /// </summary>
    public void Drown()
    {
        if (dead) return;

        if (!isGhost)
        {
            dead = true;
            drowning = true;
            drownVel = Vector3.down * 30 + flatVel;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            rb.isKinematic = true;
            drownEvent.Invoke();
        }

        ResetStates();
    }

    public void ResetHealth()
    {
        health = props.maxHealth;
    }

    /// <summary>
    /// The cooldown timers are set to their delays, so dash and spin are usable straight after
    /// death or respawn.
    /// </summary>
    public void ResetStates()
    {
        invincibleTimer = -1;
        CancelJump();
        CancelDash();
        CancelSpin();
        CancelDive();
        CancelGrapple();
        comboValue = 0;
        usedAirDash = false;
        dashStoppedTime = props.dashDelay;
        spinStoppedTime = props.spinDelay;
        speedJumpPowerOn = false;
        damagePowerOn = false;
        invincblePowerOn = false;
    }
    /// <summary>
    /// Runs on enter and each stay, so resting against a damage collider keeps calling Damage; the
    /// hurt invincibility timer spaces out the hits.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if(!isGhost)
            EvaluateCollision(collision);
    }
    void OnCollisionStay(Collision collision)
    {
        if (!isGhost)
            EvaluateCollision(collision);
    }
    /// <summary>
    /// Only the first damage-tagged contact is looked at; the loop stops there even when that
    /// contact is ignored for invincibility.
    /// </summary>
    void EvaluateCollision(Collision collision)
    {
        for (int i = 0; i < collision.contacts.Length; ++i)
        {
            if (collision.contacts[i].otherCollider.CompareTag(LayerInfo.damageTag))
            {
                if (collision.contacts[i].otherCollider.gameObject.layer != LayerInfo.enemyLayer || !invincibleAgainstEnemies) //ignore damaging physics colliders while big invincible
                {
                    Damage(collision.contacts[i].normal * 10);
                }
                break;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!isGhost)
            EvaluateTrigger(other);
    }
    void OnTriggerStay(Collider other)
    {
        if (!isGhost)
            EvaluateTrigger(other);
    }

    /// <summary>
    /// Damage tags are checked first, then death tags, then water, so one trigger triggers only one
    /// of these.
    /// </summary>
    void EvaluateTrigger(Collider other)
    {
        if (other.CompareTag(LayerInfo.damageTag))
        {
            if (other.gameObject.layer != LayerInfo.enemyLayer || !invincibleAgainstEnemies) //ignore damaging physics colliders while big invincible
            {
                // If an IDamageTrigger is found, it sets the knockback direction; otherwise
                // knockback points from the trigger's origin to the body, scaled by 10.
                IDamageTrigger objTrigger = F.GetTopmostParentComponent<IDamageTrigger>(other.transform);
                if (objTrigger != null)
                {
                    Damage(objTrigger.GetDamageKnockbackDir() * 10);
                }
                else
                {
                    Damage((rb.position - other.transform.position).normalized * 10);
                }
            }
        }
        else if (other.CompareTag(LayerInfo.deathTag) && !isRivalRacer && !moveLocked && !walkingToPoint)
        {
            // Death triggers are ignored by rival racers, locked characters and scripted walks.
            Die();
        }
        else if (other.CompareTag(LayerInfo.waterTag))
        {
            // Water is checked after the other tags and has no exceptions.
            Drown();
        }
    }

    /// <summary>
    /// Impacts count toward the combo unless the caller says otherwise.
    /// </summary>
    public void ReceiveSentImpact(Vector3 senderPos, Transform sender)
    {
        ReceiveSentImpact(senderPos, sender, true);
    }

    /// <summary>
    /// Always fires impactEvent with the sender's and this character's positions.
    /// </summary>
    public void ReceiveSentImpact(Vector3 senderPos, Transform sender, bool combo)
    {
        impactEvent.Invoke(senderPos, tr.position);

        if (combo)
        {
            // Example: with rate 0.1, ten impacts within the time limit bring the combo to 1,
            // where it stays.
            comboValue = Mathf.Clamp01(comboValue + comboIncreaseRate);
            comboTime = 0;
        }

        // An impact from the enemy the hook is attached to releases the grapple.
        if(grappled && grappledEnemy == sender)
        {
            CancelGrapple();
        }
    }

    /// <summary>
    /// Locking also releases an active grapple, so a locked character is not pulled.
    /// </summary>
    public void SetMoveLock(bool locked)
    {
        if (locked && grappled)
        {
            CancelGrapple();
        }

        moveLockedPrimary = locked;
        // Movement unlocks only when both the primary and secondary locks are off.
        moveLocked = moveLockedPrimary || moveLockedSecondary;
    }

    public void SetMoveLockSecondary(bool locked)
    {
        if (locked && grappled)
        {
            CancelGrapple();
        }

        moveLockedSecondary = locked;
        moveLocked = moveLockedPrimary || moveLockedSecondary;
    }

    /// <summary>
    /// Restores health and physics, places the body, clears states and any scripted walk, then
    /// either stops the body or plays the level enter sequence.
    /// </summary>
    public void Respawn(Vector3 pos, Quaternion rot, bool instant)
    {
        ResetHealth();
        dead = false;
        drowning = false;
        rb.isKinematic = false;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rb.position = pos;
        rb.rotation = rot;
        respawnRotation = rot;
        ResetStates();
        // DisableWalkTo also clears the primary move lock.
        DisableWalkTo();

        respawnEvent.Invoke();
        // Instant respawns, or characters with onlyInstantRespawn, just stop moving; otherwise
        // LevelStart makes the body kinematic again and runs the enter sequence.
        if (instant || onlyInstantRespawn)
        {
            rb.velocity = Vector3.zero;
            groundVel = Vector3.zero;
        }
        else
            LevelStart(pos, rot);
    }

    public bool inTransition
    {
        get
        {
            return enteringLevel || exitingLevel;
        }
    }

    /// <summary>
    /// Builds a temporary transform to reuse the Transform overload; that overload copies its
    /// position and rotation at once, so destroying it afterwards is harmless.
    /// </summary>
    public void LevelStart(Vector3 pos, Quaternion rot)
    {
        GameObject dummySpawn = new GameObject("Temp Spawn"); //experimental. to allow using unity events to call level start easily without necessarily needing a transform to spawn at
        dummySpawn.transform.position = pos;
        dummySpawn.transform.rotation = rot;

        LevelStart(dummySpawn.transform);

        Destroy(dummySpawn);
    }

    /// <summary>
    /// Freezes the body kinematic, locks movement and teleports it to the start point, then runs
    /// the enter sequence that restores physics.
    /// </summary>
    public void LevelStart(Transform startPoint)
    {
        // enteringLevel is set inside the coroutine before its first yield, so a second call in
        // the same frame is already blocked.
        if (enteringLevel) return;

        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
        rb.isKinematic = true;
        SetMoveLock(true);
        rb.position = startPoint.position;
        rb.rotation = startPoint.rotation;
        respawnRotation = rb.rotation;

        levelStartEvent.Invoke();

        StartCoroutine(LevelEnterSequence());
    }

    /// <summary>
    /// Cancels the dive and grapple, freezes and locks the character, and starts the exit sequence
    /// toward endPoint.
    /// </summary>
    public void LevelEnd(Transform endPoint)
    {
        if (exitingLevel) return;

        // Ends the hurt timer so the exit is not cut short by it.
        invincibleTimer = -1;

        CancelDive();
        CancelGrapple();

        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
        rb.isKinematic = true;
        SetMoveLock(true);
        endPos = endPoint.position;

        levelEndEvent.Invoke();

        StartCoroutine(LevelExitSequence());
    }

    /// <summary>
    /// Counts levelSequenceProgress up from 0 to 1 on physics steps while sending a shrinking
    /// upward offset, then unlocks movement and restores physics.
    /// </summary>
    IEnumerator LevelEnterSequence()
    {
        enteringLevel = true;
        levelSequenceProgress = 0;

        while (enteringLevel)
        {
            // Adds rate * (1.01 - progress) * step, fast at first and slowing near the end; the
            // 0.01 margin lets it reach 1. With a rate of 1 and a step of 0.02, the first step
            // gives 0.0202.
            levelSequenceProgress = Mathf.Clamp01(levelSequenceProgress + levelEnterRate * (1.01f - levelSequenceProgress) * Time.fixedDeltaTime);

            // Offset falls from transitionHeight to 0 as progress rises.
            transitionOffsetEvent.Invoke(Vector3.up * transitionHeight * (1 - levelSequenceProgress));

            if (levelSequenceProgress >= 1)
            {
                enteringLevel = false;
                transitionOffsetEvent.Invoke(Vector3.zero);
            }

            yield return new WaitForFixedUpdate();
        }

        SetMoveLock(false);
        rb.isKinematic = false;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

        DoneSpawningEvent.Invoke();
    }

    /// <summary>
    /// Slides horizontally to the end point, then counts progress up while sending a rising offset,
    /// and finally fires levelExitEvent; movement stays locked and the body kinematic afterwards.
    /// </summary>
    IEnumerator LevelExitSequence()
    {
        exitingLevel = true;
        levelSequenceProgress = 0;

        while (exitingLevel)
        {
            // Moves one tenth-per-unit-time lerp toward the end point, keeping height at least 1.5
            // above it, until within 0.1 units horizontally.
            while (new Vector3(tr.position.x - endPos.x, 0, tr.position.z - endPos.z).sqrMagnitude > 0.01f)
            {
                tr.position = Vector3.Lerp(tr.position, new Vector3(endPos.x, Mathf.Max(endPos.y + 1.5f, tr.position.y), endPos.z), 10 * Time.fixedDeltaTime);
                yield return new WaitForFixedUpdate();
            }

            // Adds rate * (progress + 0.01) * step, slow at first and speeding up; the 0.01 keeps
            // it from being stuck at 0.
            levelSequenceProgress = Mathf.Clamp01(levelSequenceProgress + levelExitRate * (levelSequenceProgress + 0.01f) * Time.fixedDeltaTime);

            transitionOffsetEvent.Invoke(Vector3.up * transitionHeight * levelSequenceProgress);

            if (levelSequenceProgress >= 1)
            {
                exitingLevel = false;
            }

            yield return new WaitForFixedUpdate();
        }

        levelExitEvent.Invoke();
    }

    public void Activate()
    {
        gameObject.SetActive(true);
        activateEvent.Invoke();
    }

    /// <summary>
    /// Deactivating the GameObject also stops its running coroutines, including any grapple flight
    /// or level transition.
    /// </summary>
    public void Deactivate()
    {
        gameObject.SetActive(false);
        deactivateEvent.Invoke();
    }

    public void SetSpeedJumpPower(bool on)
    {
        speedJumpPowerOn = on;
    }

    public void SetDamagePower(bool on)
    {
        damagePowerOn = on;
    }

    public void SetInvinciblePower(bool on)
    {
        invincblePowerOn = on;
    }

    /// <summary>
    /// Returns 0 while the damage power is off.
    /// </summary>
    public float GetDamageIncrease()
    {
        return damagePowerOn ? damagePowerIncrease : 0;
    }

    /// <summary>
    /// Adds or removes LayerInfo.HiddenLayer in the ground, wall and grapple masks together; OR and
    /// AND-NOT leave the masks unchanged when repeated.
    /// </summary>
    public void SetHiddenCollisionEnabled(bool enabled)
    {
        if (enabled)
        {
            // This writes to the props instance, which after ApplyUpgrades is this character's
            // copy.
            props.groundCheckMask = props.groundCheckMask | (1 << LayerInfo.HiddenLayer);
            props.wallCheckMask = props.wallCheckMask | (1 << LayerInfo.HiddenLayer);
            props.grappleCheckMask = props.grappleCheckMask | (1 << LayerInfo.HiddenLayer);
        }
        else
        {
            props.groundCheckMask = props.groundCheckMask & ~(1 << LayerInfo.HiddenLayer);
            props.wallCheckMask = props.wallCheckMask & ~(1 << LayerInfo.HiddenLayer);
            props.grappleCheckMask = props.grappleCheckMask & ~(1 << LayerInfo.HiddenLayer);
        }
    }

    /// <summary>
    /// Ties the primary move lock to walking, so ending a walk also clears a primary lock set by
    /// anyone else. Each call resets the arrival flag, and stopping drops the arrival listeners.
    /// </summary>
    public void SetWalkTo(bool walking, Vector3 point, Vector3 dir)
    {
        SetMoveLock(walking);
        walkingToPoint = walking;
        walkToPoint = point;
        walkToLookDir = dir;
        hasReachedWalkToPoint = false;
        if (!walking)
            walkPointReachedEvent.RemoveAllListeners();
    }

    public void SetWalkTo(Vector3 point, Vector3 dir)
    {
        SetWalkTo(true, point, dir);
    }

    /// <summary>
    /// Sends zero vectors, which only matter if walking is turned back on without new values.
    /// </summary>
    public void DisableWalkTo()
    {
        SetWalkTo(false, Vector3.zero, Vector3.zero);
    }
}
