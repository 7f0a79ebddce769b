using UnityEngine;

/// <summary>
/// User of powerups. Stores timers for active powerups and deactivates them
/// </summary>
[RequireComponent(typeof(CharacterSimple))]
public class PowerupUser : MonoBehaviour
{
    private CharacterSimple player;
    /// <summary>
    /// array stores power times, indexes with enum powers
    /// </summary>
    private float[] powerupTimes;
    public Material revealGeoMat;

    /// <summary>
    /// initialize power times
    /// </summary>
    void Awake()
    {
        player = GetComponent<CharacterSimple>();
        player.respawnEvent.AddListener(Reset);
        // One slot per enum name, so adding to the enum resizes the array automatically.
        powerupTimes = new float[System.Enum.GetNames(typeof(Powerup.Type)).Length];
    }

    /// <summary>
    /// use a powerup (activates the apprpriate time counter if we can)
    /// </summary>
    /// <param name="power">the powerup being used</param>
    public void UsePowerup(Powerup power)
    {
        if (power is PowerupSpeedJump)
        {
            // Max with 0 turns the -1 marker into 0, so a fresh pickup gets exactly baseDuration
            // and an active one stacks, e.g. 2s left + 5 = 7s.
            powerupTimes[(int)Powerup.Type.SpeedJump] = Mathf.Max(powerupTimes[(int)Powerup.Type.SpeedJump], 0f) + power.baseDuration;
            player.SetSpeedJumpPower(true);
        }
        else if (power is PowerupDamage)
        {
            powerupTimes[(int)Powerup.Type.Damage] = Mathf.Max(powerupTimes[(int)Powerup.Type.Damage], 0f) + power.baseDuration;
            player.SetDamagePower(true);
        }
        else if (power is PowerupInvincibility)
        {
            powerupTimes[(int)Powerup.Type.Invincibility] = Mathf.Max(powerupTimes[(int)Powerup.Type.Invincibility], 0f) + power.baseDuration;
            player.SetInvinciblePower(true);
        }
        else if (power is PowerupRevealGeometry)
        {
            powerupTimes[(int)Powerup.Type.RevealGeometry] = Mathf.Max(powerupTimes[(int)Powerup.Type.RevealGeometry], 0f) + power.baseDuration;
            player.SetHiddenCollisionEnabled(true);
        }
    }

    /// <summary>
    /// end the powerup at the given index (given by enum)
    /// </summary>
    /// <param name="power"></param>
    private void EndPowerup(Powerup.Type power)
    {
        switch (power)
        {
            case Powerup.Type.SpeedJump:
                player.SetSpeedJumpPower(false);
                break;
            case Powerup.Type.Damage:
                player.SetDamagePower(false);
                break;
            case Powerup.Type.Invincibility:
                player.SetInvinciblePower(false);
                break;
            case Powerup.Type.RevealGeometry:
                player.SetHiddenCollisionEnabled(false);
                break;
        }
    }

    /// <summary>
    /// extend all the powerup timers (the ones that are active) by the given duration 
    /// with a powerup that has already been given
    /// </summary>
    /// <param name="duration">amount of time (in seconds) to extend active times by</param>
    public void ExtendTimes(float duration)
    {
        // Only timers that are running are extended; ended ones stay at -1.
        for (int i = 0; i < powerupTimes.Length; i++)
        {
            if (powerupTimes[i] > 0)
            {
                powerupTimes[i] += duration;
            }
        }
    }


    /// <summary>
    /// disable all the powerups (prior to respawn)
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < powerupTimes.Length; i++) 
        {
            if (powerupTimes[i] > 0) 
            {
                // -1 marks an ended timer so it no longer counts as positive and EndPowerup is not
                // called again.
                powerupTimes[i] = -1f;
                EndPowerup((Powerup.Type)i);
            }
        }
    }

    /// <summary>
    /// countdown powerup timers, call end powerups when we reach the end
    /// </summary>
    void FixedUpdate()
    {
        for (int i = 0; i < powerupTimes.Length; i++)
        {
            if (powerupTimes[i] > 0) 
            {
                // Counted in fixed time, so time scale affects it.
                powerupTimes[i] -= Time.fixedDeltaTime;
                if (powerupTimes[i] <= 0) 
                {
                    powerupTimes[i] = -1f;
                    EndPowerup((Powerup.Type)i);
                }
            }
        }
    }

    /// <summary>
    /// Runs every frame, so revealGeoMat must be assigned.
    /// </summary>
    void Update()
    {
        if (powerupTimes[(int)Powerup.Type.RevealGeometry] > 0)
        {
            revealGeoMat.SetVector("_Origin", player.transform.position);
            // The reveal radius shrinks with the time left, e.g. 3s left gives a radius of 6.
            revealGeoMat.SetFloat("_Radius", powerupTimes[(int)Powerup.Type.RevealGeometry] * 2);
        }
        else
        {
            // Set every frame while inactive, so the effect stays hidden after Reset.
            revealGeoMat.SetFloat("_Radius", 0f);
        }
    }
}
