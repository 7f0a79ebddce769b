/*
 * Plays a Song's intro once, then loops its main clip without gaps by scheduling clips on the DSP
 * clock. It alternates between two AudioSources so the next loop is queued while the current one
 * plays.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    public AudioSource[] sources;
    public Song[] songs;

    private Song currentSong;
    private bool playing = false;
    private double nextEventTime = 0;
    private int flip = 0;

    // Start is called before the first frame update
    void Start()
    {
        if (songs.Length == 0) return;

        Play(songs[0]);
    }

    public void Play(Song song)
    {
        // Starting a song while one plays stops both sources first, cancelling the old song's
        // scheduled clips.
        if (playing) Stop();

        playing = true;
        currentSong = song;
        nextEventTime = UnityEngine.AudioSettings.dspTime + 1;

        sources[0].clip = currentSong.intro;
        sources[1].clip = currentSong.main;
        sources[0].PlayScheduled(nextEventTime);
        // The first repeat goes to source 0, after the intro, while source 1 plays main.
        flip = 0;
        nextEventTime += currentSong.GetIntroTime();
        sources[1].PlayScheduled(nextEventTime);
        nextEventTime += currentSong.GetMainTime();
    }

    public void Stop()
    {
        if(playing)
        {
            playing = false;
            sources[0].Stop();
            sources[1].Stop();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Each loop is queued once the DSP clock comes within one second of its start time.
        // nextEventTime then advances by one main length, and the other source takes the loop
        // after that.
        if (playing && UnityEngine.AudioSettings.dspTime + 1 > nextEventTime)
        {
            sources[flip].clip = currentSong.main;
            sources[flip].PlayScheduled(nextEventTime);
            nextEventTime += currentSong.GetMainTime();
            flip = 1 - flip;
        }
    }
}
