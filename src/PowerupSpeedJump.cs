using UnityEngine;

/// <summary>
/// create the speed jump powerup
/// </summary>
[CreateAssetMenu]
public class PowerupSpeedJump : Powerup
{
}
