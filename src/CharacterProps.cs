using UnityEngine;

/// <summary>
/// Changes made to this asset through the editor while in play mode stay in the asset afterwards.
/// Runtime tweaks such as upgrades are therefore best applied to a copy filled by CopyProps, not to
/// the authored asset.
/// </summary>
[CreateAssetMenu(fileName = "Character Props", menuName = "Entity/Character Props")]
public class CharacterProps : ScriptableObject
{
    // ------------------------------ Movement ------------------------------

    /// <summary> Maximum speed of the character. </summary>
    [Header("Movement")]
    public float maxSpeed = 10f;

    /// <summary> Acceleration of the character. </summary>
    public float accel = 10f;

    /// <summary> Decceleration of the character, used for friction only. </summary>
    public float decel = 5f;

    /// <summary> Boost applied when moving forward while moving sideways. </summary>
    public float sideVelBoost = 0.5f;

    /// <summary> Decceleration applied to strip sideways velocity when moving forward. </summary>
    public float sideVelDecel = 2f;

    /// <summary> Length of jump. </summary>
    public float jumpDuration = 0.5f;

    /// <summary> Force of initial jump. </summary>
    public float jumpForce = 10f;

    /// <summary> Start speed of jump. </summary>
    public float jumpStartSpeed = 10f;

    /// <summary> Jump speed at full velocity. </summary>
    public float maxJumpStartSpeed = 10f;

    /// <summary> Jump speed falloff curve by player speed. </summary>
    public float jumpFalloff = 1f;

    /// <summary> Amount that momentum decays when jumping. </summary>
    public float momentumDecayRate = 1f;

    // ------------------------------ Air Movement ------------------------------

    /// <summary> Acceleration of the character, but in the air </summary>
    [Header("Air Movement")]
    public float airAccel = 5f;

    /// <summary> Decceleration of the character, but in the air </summary>
    public float airDecel = 3f;

    /// <summary> Boost applied when mmoving forward while moving sideways in the air </summary>
    public float airSideVelBoost = 0.1f;

    /// <summary> Decceleration applied to strip sideways velocity when moving forward in the air </summary>
    public float airSideVelDecel = 1f;

    /// <summary> Time before ground is considered left after leaving ground </summary>
    public float airGroundTime = 0.1f;

    /// <summary> Max downwards speed. </summary>
    public float fallSpeed = 10f;

    /// <summary> Drag applied to fall speed. </summary>
    public float fallSpeedDrag = 1f;

    // ------------------------------ Crouching ------------------------------

    /// <summary> Maximum speed while crouching. </summary>
    [Header("Crouching")]
    public float crouchSpeed = 5f;

    /// <summary> Jump duration while crouching. </summary>
    public float crouchJumpDuration = 0.5f;

    // ------------------------------ Ground ------------------------------

    /// <summary> Radius of the ground check. </summary>
    [Header("Ground")]
    public float groundCheckRadius = 0.5f;
    /// <summary> Max distance of a raycast to check for ground. </summary>
    public float groundCheckDistance = 1f;
    /// <summary> Height above ground check distance of raycast's starting point for ground check. </summary>
    public float groundCheckHeightStart = 0f;

    /// <summary> Number of rays to use to check for ground. </summary>
    public int groundCheckRays = 8;

    /// <summary> Layermask for ground raycasting. </summary>
    public LayerMask groundCheckMask;

    /// <summary> Target distance pushback should have with ground. </summary>
    public float targetGroundDist = 0.8f;

    /// <summary> Force applied to maintain target distance. </summary>
    public float groundForce = 100f;

    /// <summary> Ground force dampening factor. </summary>
    public float groundForceDampening = 10f;

    /// <summary> Minimum dot product between ground normal and up to enable ground force. </summary>
    public float minGroundAngleDot = 0.5f;

    /// <summary> Factor to increase ground force by if speed is up to max speed. Applies to ground angle dot. </summary>
    public float groundAngleDotSpeedFactor = 1f;

    /// <summary> Factor to increase ground force by if speed is up to max speed. Applies to ground dot slope with rigidbody velocity. </summary>
    public float groundDotSlopeSpeedFactor = 0.2f;

    /// <summary> Power curve applied to ground dot slope speed factor. </summary>
    public float groundDotSlopeSpeedPower = 2f;

    /// <summary> Minimum ground force applied at height far above ground. </summary>
    public float groundForceMin = 50f;

    /// <summary> Height of feet from center of rigidbody. </summary>
    public float footHeight = -0.5f;

    // ------------------------------ Wall ------------------------------

    /// <summary> Number of cross sections to check for walls. </summary>
    [Header("Wall")]
    public int wallCheckSections = 3;
    /// <summary> Number of rays to check for walls. </summary>
    public int wallCheckRays = 5;
    /// <summary> Height of wall check sections. </summary>
    public float wallCheckHeight = 1f;
    /// <summary> Height above center of rigidbody box collider to start wall check. </summary>
    public float wallCheckHeightStart = 0f;
    /// <summary> Max distance of a raycast to check for walls. </summary>
    public float wallCheckDistance = 0.5f;
    /// <summary> Max assumed distance of wall. </summary>
    public float wallCheckRange = 0.5f;

    /// <summary> Later of walls which points are checked. </summary>
    public LayerMask wallCheckMask;

    /// <summary> Maximum allowed dot product between wall normal and up. </summary>
    public float maxWallAngleDot = 0.5f;

    /// <summary> Force applied to maintain target wall distance. </summary>
    public float wallRunFloatForce = 10f;

    /// <summary> Falloff of float force at higher range from ground. </summary>
    public float wallRunForceFalloff = 1f;

    /// <summary> Force for sticking to wall. </summary>
    public float wallStickForce = 10f;

    /// <summary> Minimum acceleration factor while wall running. </summary>
    public float minWallAccelFactor = 1f;
    /// <summary> Acceleration factor while wall running against player velocity. </summary>
    public float wallAccelFactorPower = 1f;
    /// <summary> Amount to smooth wall normals between frames. </summary>
    public float wallNormalSmoothRate = 20f;

    /// <summary> Start force of wall jump from wall normal. </summary>
    public float wallJumpStartForce = 10f;
    /// <summary> Force of wall jump from wall normal. </summary>
    public float wallJumpForce = 20f;
    /// <summary> Duration of wall jump. </summary>
    public float wallJumpDuration = 1f;

    /// <summary> Force upwards to keep ledge grabbing. </summary>
    public float ledgeGrabForce = 10f;

    // ------------------------------ Water ------------------------------

    [Header("Water")]
    /// <summary> Force to push the player upwards while in water. </summary>
    public float waterFloatForce = 1f;

    // ------------------------------ Dash ------------------------------

    [Header("Dash")]
    /// <summary> Force to apply to character when dashing. </summary>
    public float dashForce = 10f;

    /// <summary> Speed of dash. </summary>
    public float dashSpeed = 20f;

    /// <summary> Duration of dash. </summary>
    public float dashDuration = 0.5f;

    /// <summary> Delay before dash. </summary>
    public float dashDelay = 0.5f;

    /// <summary> Delay after end of dash before other controls available. </summary>
    public float dashEndDelay = 0f;

    /// <summary> Damage to deal to an enemy. </summary>
    public float dashDamage = 0.4f;

    // ------------------------------ Grapple ------------------------------

    /// <summary> Layermask for grapple raycasting. </summary>
    [Header("Grapple")]
    public LayerMask grappleCheckMask;

    /// <summary> Speed player grapples towards a stuck grapple. </summary>
    public float grappleSpeed = 10f;

    /// <summary> Speed player grapples towards a stuck grapple. </summary>
    public float grappleReelSpeed = 5f;

    /// <summary> Max distance that a grapple is stuck before grapple breaks. </summary>
    public float grappleDistance = 10f;

    /// <summary> Force applied to pull player towards grapple point. </summary>
    public float grappleForce = 10f;

    /// <summary> Force applied to stick player towards grapple point. </summary>
    public float grappleStickForce = 10f;

    /// <summary> Factor to dampen player velocity. </summary>
    public float grappleDampening = 10f;

    /// <summary> Delay before grapple fires during wall jump. </summary>
    public float grappleDelay = 0.1f;

    /// <summary> Layermask for grapple enemy check. </summary>
    public LayerMask grappleEnemyMask;

    /// <summary> Radius of grappling an enemy. </summary>
    public float grappleEnemyRadius = 0.1f;

    // ------------------------------ Spin ------------------------------

    /// <summary> Amount of time spent doing spin. </summary>
    [Header("Spin")]
    public float spinDuration = 1f;
    /// <summary> Delay before spin attack. </summary>
    public float spinDelay = 0.5f;
    /// <summary> Upwards velocity spin attack starts floating at. </summary>
    public float spinStartFloatSpeed = 1f;
    /// <summary> Upwards push of spin attack float. </summary>
    public float spinFloatForce = 1f;
    /// <summary> Speed limit for floating in spin attack. </summary>
    public float spinFloatSpeedLimit = 10f;
    /// <summary> Delay after spin attack before other controls available. </summary>
    public float spinEndDelay = 0f;
    /// <summary> 
    /// Power that speed decays by when doing spin attack, e.g. at time 1, speed is multiplied by time^power. 
    /// If Value is an integer, end speed is 0.
    /// </summary>
    public float spinDecayPower = 0f;
    /// <summary> Radius to detect enemies to deal damage to. </summary>
    public float spinRadius = 6f;
    /// <summary> Number of rotations over the course of the spin. </summary>
    public int spinRotations = 4;
    /// <summary> Damage dealth from spin attack. </summary>
    public float spinDamage = 0.4f;

    // ------------------------------ Dive ------------------------------

    /// <summary> Delay before dash effects when dive is performed. </summary>
    [Header("Dive")]
    public float diveStartDelay = 0.2f;

    /// <summary> Starting speed of dash while diving. </summary>
    public float diveSpeed = 20f;

    /// <summary> Force to apply to character when diving. </summary>
    public float diveForce = 10f;
    
    // ------------------------------ Health ------------------------------

    /// <summary> Maximum health of the player. </summary>
    [Header("Health")]
    public int maxHealth = 3;
    /// <summary> Time character is invincible after being hurt. </summary>
    public float hurtInvincibleTime = 3f;
    /// <summary> Length of time sprites and controls are frozen after being hurt. </summary>
    public float damageFreezeTime = 0.1f;

    /// <summary>
    /// Copy all props over from other character props.
    /// </summary>
    public void CopyProps(CharacterProps other)
    {
        // Every assignment is a plain value copy. The LayerMask fields are structs, so this asset
        // gets its own copy and does not share state with other. Afterwards, applying or removing
        // upgrades here leaves other unchanged. A null other throws on this first line, and no
        // fields are changed.
        maxSpeed = other.maxSpeed;
        accel = other.accel;
        decel = other.decel;
        sideVelBoost = other.sideVelBoost;
        sideVelDecel = other.sideVelDecel;
        jumpDuration = other.jumpDuration;
        jumpForce = other.jumpForce;
        jumpStartSpeed = other.jumpStartSpeed;
        maxJumpStartSpeed = other.maxJumpStartSpeed;
        jumpFalloff = other.jumpFalloff;
        momentumDecayRate = other.momentumDecayRate;
        airAccel = other.airAccel;
        airDecel = other.airDecel;
        airSideVelBoost = other.airSideVelBoost;
        airSideVelDecel = other.airSideVelDecel;
        airGroundTime = other.airGroundTime;
        fallSpeed = other.fallSpeed;
        fallSpeedDrag = other.fallSpeedDrag;
        crouchSpeed = other.crouchSpeed;
        crouchJumpDuration = other.crouchJumpDuration;
        groundCheckRadius = other.groundCheckRadius;
        groundCheckDistance = other.groundCheckDistance;
        groundCheckHeightStart = other.groundCheckHeightStart;
        groundCheckRays = other.groundCheckRays;
        groundCheckMask = other.groundCheckMask;
        targetGroundDist = other.targetGroundDist;
        groundForce = other.groundForce;
        groundForceDampening = other.groundForceDampening;
        minGroundAngleDot = other.minGroundAngleDot;
        groundAngleDotSpeedFactor = other.groundAngleDotSpeedFactor;
        groundDotSlopeSpeedFactor = other.groundDotSlopeSpeedFactor;
        groundDotSlopeSpeedPower = other.groundDotSlopeSpeedPower;
        groundForceMin = other.groundForceMin;
        footHeight = other.footHeight;
        wallCheckSections = other.wallCheckSections;
        wallCheckRays = other.wallCheckRays;
        wallCheckHeight = other.wallCheckHeight;
        wallCheckHeightStart = other.wallCheckHeightStart;
        wallCheckDistance = other.wallCheckDistance;
        wallCheckRange = other.wallCheckRange;
        wallCheckMask = other.wallCheckMask;
        maxWallAngleDot = other.maxWallAngleDot;
        wallRunFloatForce = other.wallRunFloatForce;
        wallRunForceFalloff = other.wallRunForceFalloff;
        wallStickForce = other.wallStickForce;
        minWallAccelFactor = other.minWallAccelFactor;
        wallAccelFactorPower = other.wallAccelFactorPower;
        wallNormalSmoothRate = other.wallNormalSmoothRate;
        wallJumpStartForce = other.wallJumpStartForce;
        wallJumpForce = other.wallJumpForce;
        wallJumpDuration = other.wallJumpDuration;
        ledgeGrabForce = other.ledgeGrabForce;
        waterFloatForce = other.waterFloatForce;
        dashForce = other.dashForce;
        dashSpeed = other.dashSpeed;
        dashDuration = other.dashDuration;
        dashDelay = other.dashDelay;
        dashEndDelay = other.dashEndDelay;
        dashDamage = other.dashDamage;
        grappleCheckMask = other.grappleCheckMask;
        grappleSpeed = other.grappleSpeed;
        grappleReelSpeed = other.grappleReelSpeed;
        grappleDistance = other.grappleDistance;
        grappleForce = other.grappleForce;
        grappleStickForce = other.grappleStickForce;
        grappleDampening = other.grappleDampening;
        grappleDelay = other.grappleDelay;
        grappleEnemyRadius = other.grappleEnemyRadius;
        grappleEnemyMask = other.grappleEnemyMask;
        spinDuration = other.spinDuration;
        spinDelay = other.spinDelay;
        spinStartFloatSpeed = other.spinStartFloatSpeed;
        spinFloatForce = other.spinFloatForce;
        spinFloatSpeedLimit = other.spinFloatSpeedLimit;
        spinEndDelay = other.spinEndDelay;
        spinDecayPower = other.spinDecayPower;
        spinRadius = other.spinRadius;
        spinRotations = other.spinRotations;
        spinDamage = other.spinDamage;
        diveStartDelay = other.diveStartDelay;
        diveSpeed = other.diveSpeed;
        diveForce = other.diveForce;
        maxHealth = other.maxHealth;
        hurtInvincibleTime = other.hurtInvincibleTime;
        damageFreezeTime = other.damageFreezeTime;
    }

    /// <summary>
    /// Adds every bonus in the upgrade to the matching field, so an upgrade changes these values by
    /// a fixed amount rather than by a percentage. Nothing is clamped. A negative bonus can push a
    /// value below zero; for example, maxHealth 3 with an upgrade health of -4 gives -1. Applying
    /// the same upgrade twice stacks it. The ground and wall check settings, layer masks,
    /// maxJumpStartSpeed, jumpFalloff, momentumDecayRate, the grapple stick and dampening settings,
    /// the wall float and accel settings and the hurt timers are never touched.
    /// </summary>
    public void ApplyUpgrade(CharacterUpgrade upgrade)
    {
        // The upgrade's speed bonus raises maxSpeed only. crouchSpeed and dashSpeed have their own
        // bonuses further down.
        maxSpeed += upgrade.speed;

        accel += upgrade.accel;

        decel += upgrade.decel;

        sideVelBoost += upgrade.sideVelBoost;

        sideVelDecel += upgrade.sideVelDecel;

        jumpDuration += upgrade.jumpDuration;

        jumpForce += upgrade.jumpForce;

        // Only jumpStartSpeed gets a bonus. maxJumpStartSpeed stays as authored, so a large bonus
        // can make the start speed exceed it.
        jumpStartSpeed += upgrade.jumpStartSpeed;

        airAccel += upgrade.airAccel;

        airDecel += upgrade.airDecel;

        airSideVelBoost += upgrade.airSideVelBoost;

        airSideVelDecel += upgrade.airSideVelDecel;

        fallSpeed += upgrade.fallSpeed;

        // crouchSpeed is raised independently of maxSpeed, so upgrades can make crouching faster
        // than running.
        crouchSpeed += upgrade.crouchSpeed;

        wallRunForceFalloff += upgrade.wallRunForceFalloff;

        wallStickForce += upgrade.wallStickForce;

        wallJumpStartForce += upgrade.wallJumpStartForce;

        wallJumpForce += upgrade.wallJumpForce;

        wallJumpDuration += upgrade.wallJumpDuration;

        dashForce += upgrade.dashForce;

        dashSpeed += upgrade.dashSpeed;

        dashDuration += upgrade.dashDuration;

        // Delays are summed like other values. A bonus of -0.5 on the default 0.5 gives 0.
        dashDelay += upgrade.dashDelay;

        dashEndDelay += upgrade.dashEndDelay;

        dashDamage += upgrade.dashDamage;

        grappleSpeed += upgrade.grappleSpeed;

        grappleReelSpeed += upgrade.grappleReelSpeed;

        // Raising grappleDistance also raises the distance at which a stuck grapple breaks.
        grappleDistance += upgrade.grappleDistance;

        grappleForce += upgrade.grappleForce;

        // A negative bonus here can make the grapple delay negative, since no floor is applied.
        grappleDelay += upgrade.grappleDelay;

        spinDuration += upgrade.spinDuration;

        spinDelay += upgrade.spinDelay;

        spinStartFloatSpeed += upgrade.spinStartFloatSpeed;

        spinFloatForce += upgrade.spinFloatForce;

        spinFloatSpeedLimit += upgrade.spinFloatSpeedLimit;

        // The spin decay exponent is shifted additively. For example, 0 plus an upgrade of 2 gives
        // 2, so the spin decay power changes from 0 to 2.
        spinDecayPower += upgrade.spinDecayPower;

        spinRadius += upgrade.spinRadius;

        // Integer addition here. A negative bonus can make the rotation count zero or negative.
        spinRotations += upgrade.spinRotations;

        spinDamage += upgrade.spinDamage;

        diveStartDelay += upgrade.diveStartDelay;

        diveSpeed += upgrade.diveSpeed;

        diveForce += upgrade.diveForce;

        // The upgrade's health field maps to maxHealth.
        maxHealth += upgrade.health;
    }

    /// <summary>
    /// Undoes ApplyUpgrade by subtracting the same fields, so the two methods must cover exactly
    /// the same set of fields. A field added to only one of them drifts every time an upgrade is
    /// applied and removed. Nothing records which upgrades are active. Removing one that was never
    /// applied still subtracts its bonuses, and removing it twice subtracts them twice.
    /// </summary>
    public void RemoveUpgrade(CharacterUpgrade upgrade)
    {
        // Float fields may not come back bit-exact after adding and then subtracting. For example,
        // 0.1 plus 0.2 minus 0.2 may differ slightly from 0.1. Exact comparisons against authored
        // values can therefore fail after an apply and remove cycle.
        maxSpeed -= upgrade.speed;
        
        accel -= upgrade.accel;
        
        decel -= upgrade.decel;
        
        sideVelBoost -= upgrade.sideVelBoost;
        
        sideVelDecel -= upgrade.sideVelDecel;
        
        jumpDuration -= upgrade.jumpDuration;
        
        jumpForce -= upgrade.jumpForce;
        
        jumpStartSpeed -= upgrade.jumpStartSpeed;
        
        airAccel -= upgrade.airAccel;
        
        airDecel -= upgrade.airDecel;
        
        airSideVelBoost -= upgrade.airSideVelBoost;
        
        airSideVelDecel -= upgrade.airSideVelDecel;
        
        fallSpeed -= upgrade.fallSpeed;
        
        crouchSpeed -= upgrade.crouchSpeed;
        
        wallRunForceFalloff -= upgrade.wallRunForceFalloff;
        
        wallStickForce -= upgrade.wallStickForce;
        
        wallJumpStartForce -= upgrade.wallJumpStartForce;
        
        wallJumpForce -= upgrade.wallJumpForce;
        
        wallJumpDuration -= upgrade.wallJumpDuration;
        
        dashForce -= upgrade.dashForce;
        
        dashSpeed -= upgrade.dashSpeed;
        
        dashDuration -= upgrade.dashDuration;
        
        dashDelay -= upgrade.dashDelay;
        
        dashEndDelay -= upgrade.dashEndDelay;
        
        dashDamage -= upgrade.dashDamage;
        
        grappleSpeed -= upgrade.grappleSpeed;
        
        grappleReelSpeed -= upgrade.grappleReelSpeed;
        
        grappleDistance -= upgrade.grappleDistance;
        
        grappleForce -= upgrade.grappleForce;
        
        grappleDelay -= upgrade.grappleDelay;
        
        spinDuration -= upgrade.spinDuration;
        
        spinDelay -= upgrade.spinDelay;
        
        spinStartFloatSpeed -= upgrade.spinStartFloatSpeed;
        
        spinFloatForce -= upgrade.spinFloatForce;
        
        spinFloatSpeedLimit -= upgrade.spinFloatSpeedLimit;
        
        spinDecayPower -= upgrade.spinDecayPower;
        
        spinRadius -= upgrade.spinRadius;
        
        // Integer subtraction, mirroring the apply step exactly.
        spinRotations -= upgrade.spinRotations;
        
        spinDamage -= upgrade.spinDamage;
        
        diveStartDelay -= upgrade.diveStartDelay;
        
        diveSpeed -= upgrade.diveSpeed;
        
        diveForce -= upgrade.diveForce;
        
        // The int fields maxHealth and spinRotations always return to their exact values after a
        // matching apply and remove, unlike the float fields. Removing health can leave maxHealth
        // below the character's current health. Adjusting current health is left to the caller.
        maxHealth -= upgrade.health;
    }
}
