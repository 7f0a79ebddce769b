/*
 * Controls pause, level reset, scene loading and game exit for one scene. Pause sets timeScale to
 * 0 and the static paused flag. The Steam overlay pause changes only timeScale, so closing the
 * overlay does not undo a menu pause. Scene loads go through the persistent Loader's transition
 * when one exists, and load directly otherwise. A level reset calls Reset on every tracked
 * SpawnMesh, empties the list and then fires ResetEvent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class LevelStateManager : MonoBehaviour
{
    public static bool paused = false;

    [System.NonSerialized]
    public List<SpawnMesh> activeSpawnMeshes = new List<SpawnMesh>();

    [System.NonSerialized]
    public TimeCycle[] timeCycles = new TimeCycle[0];

    public UnityEvent ResetEvent;

    public UnityEvent ResumeEvent;
    
    public bool lockCursor = false;

    public string menuSceneName;

    private bool exitingGame = false;

    private Loader loader;

    // Start is called before the first frame update
    void Start()
    {
        // Static fields survive scene loads, so a new scene would otherwise start with the
        // previous scene's pause state.
        paused = false;

        Cursor.lockState = lockCursor ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !lockCursor;

        if (PersistentManager.instance != null)
        {
            loader = PersistentManager.GetPersistentComponent<Loader>();
        }

        if(loader != null)
        {
            loader.TransitionIn();
        }
    }

    public void TrackSpawnMesh(SpawnMesh sm)
    {
        // The check stops a mesh from being added twice and so from being reset twice in one
        // ResetLevel.
        if (!activeSpawnMeshes.Contains(sm))
        {
            activeSpawnMeshes.Add(sm);
        }
    }

    public void ClearState()
    {
        activeSpawnMeshes.Clear();
    }

    public void ResetLevel()
    {
        for (int i = 0; i < activeSpawnMeshes.Count; i++)
        {
            activeSpawnMeshes[i].Reset();
        }

        // The list is emptied after resetting, so a mesh is reset again only if TrackSpawnMesh
        // registers it anew.
        ClearState();
        ResetEvent.Invoke();
    }

    public void LoadLevel(string name)
    {
        // timeScale also carries across scene loads, so it is restored here; ResumeEvent is
        // skipped because the scene its listeners belong to is being replaced.
        Resume(false);
        SceneManager.LoadScene(name);
    }

    public void LoadLevelWithTransition(string name)
    {
        if (loader != null)
        {
            loader.LoadLevelWithTransition(name);
        }
        else
        {
            LoadLevel(name);
        }
    }

    public void RestartLevel()
    {
        Resume(false);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void RestartLevelWithTransition()
    {
        LoadLevelWithTransition(SceneManager.GetActiveScene().name);
    }

    public void ExitLevel()
    {
        LoadMenuScene();
    }

    /// <summary>
    /// Both exit methods go through LoadMenuScene, which uses the Loader transition whenever a
    /// Loader was found in Start.
    /// </summary>
    public void ExitLevelWithTransition()
    {
        LoadMenuScene();
    }

    public void LoadMenuScene()
    {
        LoadLevelWithTransition(menuSceneName);
    }

    public void LinkRestartToCharacterExit(CharacterSimple cs)
    {
        cs.levelExitEvent.AddListener(LoadMenuScene);
    }

    public void ExitGame()
    {
        // Prevent persistent invokes
        if (exitingGame)
        {
            return;
        }
        exitingGame = true;

        LoadTransition trans = FindObjectOfType<LoadTransition>();

        if(trans != null)
        {
            // Any listeners already on outEndEvent are dropped, so Application.Quit is the only
            // thing it runs once the fade-out ends.
            trans.outEndEvent.RemoveAllListeners();
            
            trans.outEndEvent.AddListener(Application.Quit);
            
            trans.TransitionOut();
        }
        else
        {
            Application.Quit();
        }
    }

    public void Pause()
    {
        Time.timeScale = 0f;
        paused = true;
    }

    public void Resume(bool invokeEvent = true)
    {
        Time.timeScale = 1f;
        paused = false;

        if (invokeEvent)
        {
            ResumeEvent.Invoke();
        }
    }

    public void SecondaryPause()
    {
        Time.timeScale = 0f;
    }

    public void SecondaryResume()
    {
        // The menu pause takes precedence: closing the overlay restores time only when the game
        // was not paused from the menu.
        if(!paused) Time.timeScale = 1f;
    }

    private void OnEnable()
    {
        // The static overlay events are subscribed here and unsubscribed in OnDisable, so a
        // disabled or destroyed manager no longer receives them.
        SteamOverlay.OverlayActivateEvent.AddListener(SecondaryPause);
        SteamOverlay.OverlayDeactivateEvent.AddListener(SecondaryResume);
    }

    private void OnDisable()
    {
        SteamOverlay.OverlayActivateEvent.RemoveListener(SecondaryPause);
        SteamOverlay.OverlayDeactivateEvent.RemoveListener(SecondaryResume);
    }
}
