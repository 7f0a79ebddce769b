using UnityEngine;

/// <summary>
/// create the Invincibility powerup
/// </summary>
[CreateAssetMenu]
public class PowerupInvincibility : Powerup
{
}
