/*
 * Starts the sibling AudioSource's clip at a random offset when the object wakes.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioRandomTime : MonoBehaviour
{
    private void Awake()
    {
        AudioSource src = GetComponent<AudioSource>();
        src.time = UnityEngine.Random.Range(0, src.clip.length);
    }
}
