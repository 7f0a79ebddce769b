/*
 * Links the character to the scene's LevelTimer in Awake: finishing spawning starts the timer and
 * ending the level stops it, while the timer's start and end events start and stop input
 * recording.
 */
using UnityEngine;

public class CharacterTimerConnector : MonoBehaviour
{

    private CharacterSimple cs;
    private CharacterInput ci;

    private void Awake()
    {
        cs = GetComponent<CharacterSimple>();
        ci = GetComponent<CharacterInput>();
        LevelTimer lt = FindObjectOfType<LevelTimer>();
        if(lt != null)
        {
            cs.DoneSpawningEvent.AddListener(lt.StartTimer);
            cs.levelEndEvent.AddListener(lt.EndTimer);
            lt.startTimerEvent.AddListener(ci.StartRecording);
            lt.endTimerEvent.AddListener(ci.StopRecording);
        }
    }
}
