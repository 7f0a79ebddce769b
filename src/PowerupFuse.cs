using UnityEngine;

/// <summary>
/// create the fuse powerup
/// </summary>
[CreateAssetMenu]
public class PowerupFuse : Powerup
{
}
