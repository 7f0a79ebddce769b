/*
 * Asset pairing intro and main clips with tempo data that converts beat counts to seconds.
 */
using UnityEngine;

[CreateAssetMenu]
public class Song : ScriptableObject
{
    public AudioClip intro;
    public AudioClip main;

    public float bpm;
    public float introBeats;
    public float mainBeats;

    public float GetIntroTime()
    {
        // At 120 bpm with 8 intro beats: 60 / 120 * 8 = 4 seconds.
        return 60 / bpm * introBeats;
    }

    public float GetMainTime()
    {
        return 60 / bpm * mainBeats;
    }

}
