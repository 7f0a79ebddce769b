/*
 * Finds the player character and drives its respawns and checkpoints. Death sets a respawn time
 * that Update checks each frame. Drowning either starts a no-load fade-out, whose end triggers
 * DoInstantRespawn, or sets a timer using respawnDrownDuration. Respawns go to the active
 * checkpoint, or to the player's starting pose when no checkpoint is active. Timed respawns run
 * behind the black fade when one exists, and asyncRespawnQueued blocks any other respawn while a
 * fade is pending. A button press gives an immediate respawn unless it is disabled or a transition
 * is running.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class PlayerManager : MonoBehaviour
{
    private CharacterSimple player;

    private Vector3 initialPlayerPos = Vector3.zero;

    private Quaternion initialPlayerRot = Quaternion.identity;

    /// <summary>
    /// Negative means no respawn is pending; otherwise this holds a Time.timeSinceLevelLoad
    /// deadline. For example, a death at 12.0 s with a respawnDuration of 1 gives 13.0.
    /// </summary>
    private float respawnTime = -1f;

    public float respawnDuration = 1f;

    public float respawnDrownDuration = 1f;

    public Checkpoint startPoint;

    private Checkpoint activeCheckpoint;

    public UnityEvent CheckpointEvent;

    public UnityEvent RespawnEvent;
    
    public Events.CharacterEvent CharacterInitializeEvent;

    private bool instantRespawnEnabled = true;

    private bool respawnOverridden = false;

    // Use persistent input system when setting respawn input
    private InputAction respawnAction;

    private LoadTransition loadTrans;
    private BlackFadeTransition fadeTransition;

    private bool asyncRespawnQueued = false;

    private void Awake()
    {
        InputManager inputManager = PersistentManager.GetPersistentComponent<InputManager>();

        if (inputManager != null)
        {
            respawnAction = inputManager.GetInputActionClamped("Respawn");
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // The first character found that is neither a rival racer nor a ghost; FindObjectsOfType
        // does not promise any order if several qualify.
        player = FindObjectsOfType<CharacterSimple>().Where(cs => cs.isRivalRacer == false && cs.isGhost == false).FirstOrDefault();

        if (player != null)
        {
            initialPlayerPos = player.transform.position;
            initialPlayerRot = player.transform.rotation;

            player.dieEvent.AddListener(PlayerDied);
            player.drownEvent.AddListener(PlayerDrowned);

            // If the level manager component is on this gameobject, respawn with splash effect from drown
            LevelManager lm = GetComponent<LevelManager>();
            if(lm != null)
            {
                // The position is read when the event fires, so the splash appears where the
                // player drowned.
                player.drownEvent.AddListener(() => lm.DoSplash(player.transform.position));
            }

            // Level start setup
            if (startPoint != null)
            {
                player.LevelStart(startPoint.transform);
            }

            // This listener is added before the Invoke below, so it also runs for this first
            // player; other listeners on the event receive the same character.
            CharacterInitializeEvent.AddListener((cs) =>
            {
                // Link level exit to the end level menu
                MenuManager mm = FindObjectOfType<MenuManager>();
                if (mm != null) cs.levelExitEvent.AddListener(mm.PushEndLevelMenu);
            });

            CharacterInitializeEvent.Invoke(player);
        }

        loadTrans = PersistentManager.GetPersistentComponent<Loader>().loadTransition;
        if (loadTrans != null)
        {
            // Ends the drown sequence: when a fade-out that loads no scene finishes, the player
            // respawns at once.
            loadTrans.outEndEventNoLoad.AddListener(DoInstantRespawn);
        }

        fadeTransition = FindObjectOfType<BlackFadeTransition>();
    }

    private void Update()
    {
        // A button respawn is blocked while the player or the load transition is mid-transition.
        bool instant = GetRespawnButtonDown() && instantRespawnEnabled;

        if (player != null)
        {
            if(player.inTransition)
            {
                instant = false;
            }
            if (loadTrans != null && loadTrans.IsTransitioning())
            {
                instant = false;
            }
        }

        // Respawn player
        if (respawnTime >= 0f || instant)
        {
            // With a deadline of 13.0, this fires on the first frame where the level time reaches
            // 13.0. It keeps firing each frame until RespawnPlayer sets the time back to -1. While
            // a fade is queued, those repeat calls return early.
            if(Time.timeSinceLevelLoad >= respawnTime || instant)
            {
                Vector3 initPlayerPos = initialPlayerPos;
                Quaternion initPlayerRot = initialPlayerRot;

                if (activeCheckpoint != null)
                {
                    initPlayerPos = activeCheckpoint.transform.position;
                    initPlayerRot = activeCheckpoint.transform.rotation;
                }

                // Only timed respawns fade; an instant respawn skips the fade.
                if (fadeTransition != null && !instant) RespawnPlayerAsync(initPlayerPos, initPlayerRot, instant);
                else RespawnPlayer(initPlayerPos, initPlayerRot, instant);
            }
        }
    }

    public void SetActiveCheckpoint(Checkpoint cp)
    {
        // Choosing the checkpoint that is already active does nothing, so it raises no event and
        // does not reset health.
        if (activeCheckpoint != cp)
        {
            if (activeCheckpoint != null)
            {
                activeCheckpoint.Deactivate();
            }

            activeCheckpoint = cp;
            CheckpointEvent.Invoke();

            if (player != null)
            {
                player.ResetHealth();
            }
        }
    }

    public void SaveLevelState()
    {
        CheckpointEvent.Invoke();
    }

    private void RespawnPlayer(Vector3 pos, Quaternion rot, bool instant)
    {
        // While a fade respawn is pending, direct calls such as DoInstantRespawn are ignored.
        if (asyncRespawnQueued) return;

        // The pending time is cleared and RespawnEvent fires even when the respawn is overridden
        // and the player is not moved.
        respawnTime = -1f;
        if (player != null && !respawnOverridden)
        {
            player.Respawn(pos, rot, instant);
        }
        RespawnEvent.Invoke();
    }

    private void RespawnPlayerAsync(Vector3 pos, Quaternion rot, bool instant)
    {
        if (asyncRespawnQueued) return;

        asyncRespawnQueued = true;
        // The flag is cleared before RespawnPlayer runs, because otherwise RespawnPlayer's own
        // guard would reject the call.
        fadeTransition.Transition(()=> { asyncRespawnQueued = false; RespawnPlayer(pos, rot, instant); });
    }

    private void DoInstantRespawn()
    {
        Vector3 initPlayerPos = initialPlayerPos;
        Quaternion initPlayerRot = initialPlayerRot;

        if (activeCheckpoint != null)
        {
            initPlayerPos = activeCheckpoint.transform.position;
            initPlayerRot = activeCheckpoint.transform.rotation;
        }

        RespawnPlayer(initPlayerPos, initPlayerRot, true);
    }

    public void SetInstantRespawnEnabled(bool on)
    {
        instantRespawnEnabled = on;
    }

    public void SetRespawnOverridden(bool on)
    {
        respawnOverridden = on;
    }

    public bool GetRespawnButtonDown()
    {
        if (LevelStateManager.paused)
        {
            return false;
        }

        // Without a persistent InputManager, the R key is used instead.
        if (respawnAction == null) return Input.GetKeyDown(KeyCode.R);

        return respawnAction.GetInputDown();
    }

    // Invoked to queue a player respawn
    public void PlayerDied()
    {
        respawnTime = Time.timeSinceLevelLoad + respawnDuration;
    }

    public void PlayerDrowned()
    {
        if (loadTrans != null)
        {
            // The false argument makes the fade-out end without loading, which triggers
            // DoInstantRespawn through outEndEventNoLoad.
            loadTrans.TransitionOut(false);
        }
        else
        {
            respawnTime = Time.timeSinceLevelLoad + respawnDrownDuration;
        }
    }

    public void EndLevel(Checkpoint cp)
    {
        if (player != null)
        {
            player.LevelEnd(cp.transform);
        }
    }

    public CharacterSimple GetPlayer()
    {
        return player;
    }
}
