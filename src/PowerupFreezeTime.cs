using UnityEngine;

/// <summary>
/// create the freeze time powerup
/// </summary>
[CreateAssetMenu]
public class PowerupFreezeTime : Powerup
{
}
