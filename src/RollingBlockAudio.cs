using UnityEngine;

/// <summary>
/// audio for rolling blocks
/// </summary>
[RequireComponent(typeof(RollingBlock))]
[RequireComponent(typeof(AudioSource))]
public class RollingBlockAudio : MonoBehaviour
{
    /// <summary>
    /// Both components are guaranteed by RequireComponent.
    /// </summary>
    private RollingBlock rb;
    private AudioSource rollSnd;

    void Awake()
    {
        rb = GetComponent<RollingBlock>();
        rollSnd = GetComponent<AudioSource>();
    }
    
    /// <summary>
    /// update sound volume to match roll speed
    /// </summary>
    void Update()
    {
        // The volume eases toward the per-step angle; AudioSource clamps volume to 0..1, so any
        // angle of 1 degree or more gives full volume.
        rollSnd.volume = Mathf.Lerp(rollSnd.volume, rb.GetRollSpeed(), 10f * Time.deltaTime);
    }
}
