using UnityEngine;

/// <summary>
/// create the damage powerup
/// </summary>
[CreateAssetMenu]
public class PowerupDamage : Powerup
{
}
