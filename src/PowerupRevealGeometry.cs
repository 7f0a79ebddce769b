using UnityEngine;

/// <summary>
/// create the reveal geometry powerup
/// </summary>
[CreateAssetMenu]
public class PowerupRevealGeometry : Powerup
{
}
