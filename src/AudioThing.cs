/*
 * Sets its AudioSource to a random point in the clip on wake.
 */
using UnityEngine;

public class AudioThing : MonoBehaviour
{
    private void Awake()
    {
        GetComponent<AudioSource>().time = UnityEngine.Random.Range(0, GetComponent<AudioSource>().clip.length);
    }
}
