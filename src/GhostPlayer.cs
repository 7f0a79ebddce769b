/*
 * Spawns and plays back a recorded ghost racer when ghosts are enabled in the global settings.
 * Start loads the recording named by the static ghostLoadPath if it can. It spawns a deactivated
 * ghost at the PlayerManager's start point, using the rival prefab when the saved ghost is flagged
 * as a rival. PlayGhost later activates the ghost and hands the stream to its InputStreamer.
 * SaveGhost writes under a per-scene folder, so loading it needs a ghostLoadPath naming that
 * folder.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GhostPlayer : MonoBehaviour {

    public GameObject ghostPrefab;
    public GameObject ghostRivalPrefab;
    private bool useRivalPrefab = false;
    /// <summary>
    /// Static, so a value set before this scene's Start is kept across scene loads; it is relative
    /// to the /Ghosts/ folder.
    /// </summary>
    public static string ghostLoadPath = "";
    /// <summary>
    /// Static; PlayGhost sets it to the loaded run's duration.
    /// </summary>
    public static float ghostTime = 0f;
    public bool spawnGhost = false;

    private GameObject ghost;
    private InputStream ghostStream;

    // Use this for initialization
    void Start () {
        spawnGhost = GlobalSettings.ghostsOn;
        if(spawnGhost)
        {
            // Without a PlayerManager or start point, the ghost spawns at the origin, facing world
            // forward.
            Vector3 spawnPos = Vector3.zero;
            Vector3 spawnForward = Vector3.forward;

            PlayerManager pm = FindObjectOfType<PlayerManager>();
            if(pm != null){
                if(pm.startPoint != null){
                    spawnPos = pm.startPoint.transform.position;
                    spawnForward = pm.startPoint.transform.forward;
                }
            }

            // With no path to load, or a ghost that fails to load, ghostTime is infinite, so any
            // finish time counts as beating it, and no stream is kept to play.
            if (string.IsNullOrEmpty(ghostLoadPath) || !LoadGhost(out ghostStream))
            {
                ghostStream = null;
                ghostTime = Mathf.Infinity;
                useRivalPrefab = false;
            }
            ghost = Instantiate(useRivalPrefab ? ghostRivalPrefab : ghostPrefab, spawnPos, Quaternion.LookRotation(spawnForward,Vector3.up) );
            // A ghost is spawned even when loading fails; with no stream, PlayGhost never
            // activates it.
            ghost.GetComponent<CharacterSimple>().Deactivate();
        }
    }

    public void PlayGhost()
    {
        // If loading failed, ghostStream is null, so nothing plays.
        if (ghost != null && ghostStream != null)
        {
            ghostTime = ghostStream.timeDuration;
            ghost.GetComponent<CharacterSimple>().Activate();
            InputStreamer streamer = ghost.GetComponent<InputStreamer>();
            streamer.stream = ghostStream;
            streamer.PlayStream();
        }
    }

    public static bool SaveGhost(InputStream stream)
    {
        return SaveManager.SaveDataJson<SerializedGhost>(stream.Serialize(), "/Ghosts/" + SceneManager.GetActiveScene().name + "/PersonalGhost");
    }

    public bool LoadGhost(out InputStream stream)
    {
        // Created before the load attempt, so the out value is non-null even when false is
        // returned; Start sets it to null in that case.
        stream = ScriptableObject.CreateInstance<InputStream>();
        SerializedGhost serializedGhost;
        bool noFile = false;
        if (SaveManager.LoadDataJson<SerializedGhost>(out serializedGhost, "/Ghosts/" + ghostLoadPath, out noFile))
        {
            stream.Deserialize(serializedGhost);
            useRivalPrefab = serializedGhost.isRival;
            return true;
        }
        else
        {
            useRivalPrefab = false;
            return false;
        }
    }

}
