using UnityEngine;

/// <summary>
/// Subclasses carry no data; PowerupUser tells the kinds apart by their concrete type.
/// </summary>
public abstract class Powerup : ScriptableObject
{
    /// <summary>
    /// powerups, in the order they appear in PowerupUser's powerup times array
    /// </summary>
    public enum Type 
    {
        /// <summary>
        /// The order must match the powerupTimes indices in PowerupUser, which casts between index
        /// and enum.
        /// </summary>
        SpeedJump, // allows double jumps
        Damage, // damages enemies instead of getting damaged
        Invincibility, // no damage, can halt things of normal speed
        RevealGeometry, // see hidden geometry that's placed
        FreezeTime, // slow down all objects
        Fuse // set a room's items to light up, has no effect if there are no fuses
    }

    /// <summary>
    /// default amount of time for this powerup
    /// </summary>
    public float baseDuration = 5f;
}
