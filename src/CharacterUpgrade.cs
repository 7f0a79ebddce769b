/*
 * Holds one set of character tuning numbers as a ScriptableObject asset, grouped by inspector
 * headers into movement, air movement, crouching, wall, dash, grapple, spin, dive and health.
 * Nothing here reads or applies the values, so their units and effects rest on whatever code
 * consumes the asset.
 */
using UnityEngine;

/// <summary>
/// With no arguments, the attribute adds an asset creation menu entry named after the class.
/// </summary>
[CreateAssetMenu]
public class CharacterUpgrade : ScriptableObject{
    /// <summary>
    /// Header attributes only add labels in the inspector; they don't change how the fields are
    /// stored or serialized.
    /// </summary>
    [Header("Movement")]
    public float speed;
    public float accel;
    public float decel;
    public float sideVelBoost;
    public float sideVelDecel;
    public float jumpDuration;
    public float jumpForce;
    public float jumpStartSpeed;
    [Header("Air Movement")]
    public float airAccel;
    public float airDecel;
    public float airSideVelBoost;
    public float airSideVelDecel;
    public float fallSpeed;
    [Header("Crouching")]
    public float crouchSpeed;
    [Header("Wall")]
    public float wallRunForceFalloff;
    public float wallStickForce;
    public float wallJumpStartForce;
    public float wallJumpForce;
    public float wallJumpDuration;
    [Header("Dash")]
    public float dashForce;
    public float dashSpeed;
    public float dashDuration;
    public float dashDelay;
    public float dashEndDelay;
    public float dashDamage;
    [Header("Grapple")]
    public float grappleSpeed;
    public float grappleReelSpeed;
    public float grappleDistance;
    public float grappleForce;
    public float grappleDelay;
    [Header("Spin")]
    public float spinDuration;
    public float spinDelay;
    public float spinStartFloatSpeed;
    public float spinFloatForce;
    public float spinFloatSpeedLimit;
    public float spinDecayPower;
    public float spinRadius;
    /// <summary>
    /// spinRotations and health are the only whole-number values; every other field is a float.
    /// </summary>
    public int spinRotations;
    public float spinDamage;
    [Header("Dive")]
    public float diveStartDelay;
    public float diveSpeed;
    public float diveForce;
    [Header("Health")]
    public int health;
}
