/*
 * Holds level-wide values and one reusable splash effect.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    public ParticleSystem splashParticles;

    public AudioSource splashSound;

    // At what height in the level area player should respawn
    public float fallLimit = -100f;

    public void DoSplash(Vector3 position)
    {
        if(splashParticles != null)
        {
            // The single particle system is moved rather than spawned, so a new splash restarts it
            // at the new point.
            splashParticles.transform.position = position + Vector3.up * 0.15f;
            splashParticles.Play();
        }

        if(splashSound != null)
        {
            splashSound.pitch = Random.Range(0.9f, 1.1f);
            splashSound.PlayOneShot(splashSound.clip);
        }
    }
}
