using UnityEngine;

/// <summary>
/// Gives the hit player the given power
/// </summary>
public class PowerupGiver : BreakableObject
{
    /// <summary>
    /// powerup to give upon collision
    /// </summary>
    public Powerup power;

    /// <summary>
    /// Time until this thing respawns again
    /// </summary>
    public float respawnTime = 2f;
    /// <summary>
    /// store time of breakage for repawn timer
    /// </summary>
    private float breakTime = 0f;

    /// <summary>
    /// if broken, count down resapwn time to respawn ourselves
    /// </summary>
    public void Update()
    {
        // Uses level-load time, matching the value stored in Break.
        if (broken && Time.timeSinceLevelLoad - breakTime > respawnTime)
        {
            Reset(); // respawn
        }
    }

    /// <summary>
    /// Break, start counting respawn timer
    /// </summary>
    /// <param name="breakDir">direction of the break (!!! can break with length 0)</param>
    public override void Break(Vector3 breakDir)
    {
        // The timer is taken only on the first break, so repeated hits do not delay the respawn.
        if (!broken)
        {
            breakTime = Time.timeSinceLevelLoad;
        }
        base.Break(breakDir);
    }

    /// check if the character has powerups, and give them the powerup provided
    public override void SendPlayerImpact(CharacterSimple player)
    {
        // The base impact runs first; the powerup is then given on every impact, without checking
        // broken here.
        base.SendPlayerImpact(player);
        if (player != null)
        {
            PowerupUser user = player.GetComponent<PowerupUser>(); 
            if (user != null)
            {
                // A Powerup subtype that UsePowerup does not match is ignored there.
                user.UsePowerup(power);
            }
        }
    }
}
