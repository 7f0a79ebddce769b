/*
 * Runs a race mode. On activation it disables rival NPC behaviour and enemies, respawns the player
 * and rivals at their start points, resets every participant and the checkpoint chain, and runs a
 * countdown that unlocks movement at GO. While the race is active it re-sorts participants every
 * frame to show the player's place. Finishers are recorded in arrival order, which decides final
 * places and which results event fires after a delay. Deactivation restores NPCs, enemies and the
 * UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class RaceManager : Mode {
  public GameObject player;
  PlayerManager pm;
  CharacterSimple playerController;

  public GameObject[] rivals;
  RaceRivalAgent[] rivalControllers;

  public Transform playerStartPoint;
  public Transform[] rivalStartPoints;
  /// <summary>
  /// Filled in Awake with the player first, then rivals. It is re-sorted every frame by
  /// RaceParticipantComparer, so an index is a live place.
  /// </summary>
  List<RaceParticipant> participants = new List<RaceParticipant>();

  // that's right - a racetrack is one long linked list
  public RaceCheckpoint StartCheckpoint;
  public RaceRivalWaypoint[] StartWaypoints;

  [System.NonSerialized] public RaceParticipant playerParticipant;
  bool raceActive;

  public UnityEvent raceStartEvent;
  public UnityEvent raceEndEvent;
  public UnityEvent resultsEndEvent;
  public UnityEvent resultsEndEventLoss;

  public Transform endCheckpoint;
  public FunctionMover endCam;
  public CameraSimple mainCam;
  public Vector3 endWalkOffset;
  public Vector3 endCamPos;

  /// <summary>
  /// Racers in the order they finished; an index is a final place.
  /// </summary>
  List<CharacterSimple> finishedRacers = new List<CharacterSimple>();

  EnemyManager em;
  LevelStateManager levelManager;

  InputManager im;
  InputAction restartAction;

  // score display
  public Text countdownText;
  public Text positionText;
  public Text finishText;
  public Text restartText;

  void Awake () {
    if (player != null) {
      playerController = player.GetComponent<CharacterSimple>();
      // When the race ends, the player walks to a point offset in the end checkpoint's own axes
      // and faces along the checkpoint's -up.
      raceEndEvent.AddListener(() => playerController.SetWalkTo(endCheckpoint.position + endCheckpoint.rotation * endWalkOffset, -endCheckpoint.up));

      RaceParticipant p = playerController.GetComponent<RaceParticipant>();
      if (p != null) {
        playerParticipant = p;
        participants.Add(p);
      }
    }

    if (rivals != null && rivals.Length > 0) {
      rivalControllers = new RaceRivalAgent[rivals.Length];

      for (int i = 0; i < rivals.Length; i++) {
        rivalControllers[i] = rivals[i].GetComponent<RaceRivalAgent>();

        RaceParticipant p = rivalControllers[i].GetComponent<RaceParticipant>();
        if (p != null) {
          participants.Add(p);
        }
      }
    }

    RaceCheckpoint[] cps = FindObjectsOfType<RaceCheckpoint>();
    foreach (RaceCheckpoint c in cps) {
      // Each checkpoint in the scene gets a reference back to this manager.
      c.rm = this;
    }

    if (endCam != null) {
      // The end camera is placed relative to the end checkpoint and looks along its up axis.
      endCam.posFunc = () => {
        if (playerController != null) {
          return endCheckpoint.position + endCheckpoint.rotation * endCamPos;
        }
        return Vector3.zero;
      };
      endCam.rotFunc = delegate {
        return Quaternion.LookRotation(endCheckpoint.up, Vector3.up);
      };
    }

    // Checkpoints are numbered from 1 by following nextPoint links from the start until a null
    // link.
    int j = 1;
    RaceCheckpoint checkpoint = StartCheckpoint;
    while (checkpoint != null) {
      checkpoint.index = j;
      j++;
      checkpoint = checkpoint.nextPoint;
    }

    pm = FindObjectOfType<PlayerManager>();
    em = FindObjectOfType<EnemyManager>();
    levelManager = FindObjectOfType<LevelStateManager>();

    im = PersistentManager.GetPersistentComponent<InputManager>();
    // The restart binding is looked up here so the countdown can show it in the restart prompt.
    restartAction = im.GetInputActionClamped("Respawn");

    countdownText.enabled = false;
    positionText.enabled = false;
    finishText.enabled = false;
    restartText.enabled = false;
  }

  public override void Activate (Object activationData = null) {
    base.Activate(null);

    if (playerController != null) {
      // During the race the player is limited to instant respawns.
      playerController.onlyInstantRespawn = true;
    }

    if (rivalControllers != null && rivalControllers.Length > 0) {
      // disable the LevelNPC of the rivals
      foreach (RaceRivalAgent riv in rivalControllers) {
        LevelNPC npc = riv.cs.GetComponent<LevelNPC>();
        if (npc != null) {
          npc.Disable();
        }
      }
    }

    // disable enemies
    if (em != null) {
      em.SetEnemyState(false);
      em.DeactivateAllEnemiesNow();
    }

    // start the race
    StartRace();
  }

  public override void Deactivate () {
    base.Deactivate();

    if (levelManager != null) {
      // Stops level resets from restarting a race that is no longer running.
      levelManager.ResetEvent.RemoveListener(StartRace);
    }

    if (player != null) {
      playerController.DisableWalkTo();
      playerController.GetComponent<CharacterAnimation>().EmoteAnimationEnd();
    }

    if (rivalControllers != null && rivalControllers.Length > 0) {
      foreach (RaceRivalAgent riv in rivalControllers) {
        riv.StopRacing();
        riv.cs.DisableWalkTo();
        riv.cs.GetComponent<CharacterAnimation>().EmoteAnimationEnd();

        LevelNPC npc = riv.cs.GetComponent<LevelNPC>();
        if (npc != null) {
          npc.Initialize();
        }
      }
    }

    DeactivateCheckpoints(StartCheckpoint);

    // enable enemies
    if (em != null) {
      em.SetEnemyState(true);
    }

    raceActive = false;

    countdownText.enabled = false;
    positionText.enabled = false;
    finishText.enabled = false;
    restartText.enabled = false;
  }

  /// <summary>
  /// Recursively walks the nextPoint chain and deactivates each checkpoint.
  /// </summary>
  private void DeactivateCheckpoints (RaceCheckpoint checkpoint) {
    if (checkpoint != null) {
      checkpoint.Deactivate();
      DeactivateCheckpoints(checkpoint.nextPoint);
    }
  }

  public void StartRace () {
    if (levelManager != null) {
      // Removing before adding keeps exactly one StartRace listener, however many times a restart
      // happens.
      levelManager.ResetEvent.RemoveListener(StartRace);
      levelManager.ResetEvent.AddListener(StartRace);
    }

    if (pm != null) {
      pm.SaveLevelState();
    }

    if (mainCam != null) {
      mainCam.InstantReset();
      mainCam.SetInputEnabled(false);
    }

    // player
    if (playerController != null && playerStartPoint != null) {
      // The start facing is flattened onto the horizontal plane so racers stand upright even if a
      // start point is tilted.
      playerController.Respawn(playerStartPoint.position, Quaternion.LookRotation(Vector3.ProjectOnPlane(playerStartPoint.forward, Vector3.up).normalized, Vector3.up), true);
      playerController.SetMoveLock(true);

      // Clearing first stops emote listeners from stacking across restarts. The victory or loss
      // emote is chosen when the walk point is reached, using CharacterWon.
      playerController.walkPointReachedEvent.RemoveAllListeners();
      playerController.walkPointReachedEvent.AddListener(delegate {
        playerController.GetComponent<CharacterAnimation>().PlayEmote(CharacterWon(playerController) ? "EmoteVictory" : "EmoteLoss");
      });
    }

    // rivals
    if (rivalControllers != null && rivalControllers.Length > 0 && rivalStartPoints != null && rivalStartPoints.Length > 0 && rivalControllers.Length == rivalStartPoints.Length) {
      for (int i = 0; i < rivalControllers.Length; i++) {
        rivalControllers[i].ResetInput();
        rivalControllers[i].cs.Respawn(rivalStartPoints[i].position, Quaternion.LookRotation(Vector3.ProjectOnPlane(rivalStartPoints[i].forward, Vector3.up).normalized, Vector3.up), true);
        // Rival i targets StartWaypoints[i], clamped so extra rivals share the last waypoint. For
        // example, with 3 rivals and 2 waypoints, rival 2 gets waypoint 1.
        rivalControllers[i].targetPoint = StartWaypoints[Mathf.Clamp(i, 0, StartWaypoints.Length - 1)];
        rivalControllers[i].curPoint = null;
      }
    }

    foreach (RaceParticipant p in participants) {
      p.StartRace(StartCheckpoint);
    }

    // All checkpoints are cleared, then only the first one is enabled.
    if (StartCheckpoint != null) {
      DeactivateCheckpoints(StartCheckpoint);
      StartCheckpoint.Activate();
    }

    raceActive = true;
    finishedRacers.Clear();
    raceStartEvent.Invoke();

    // Cancels a running countdown or results delay, so a restart mid-countdown or after finishing
    // begins cleanly.
    StopAllCoroutines();
    StartCoroutine(RaceCountdown());
  }

  /// <summary>
  /// Timeline from the call: the restart prompt at once, "3" at 0.5 s, "2" at 1.5 s, "1" at 2.5 s,
  /// and "GO!" at 3.5 s, when movement unlocks. The countdown text is hidden at 4.5 s.
  /// </summary>
  IEnumerator RaceCountdown () {
    countdownText.enabled = false;
    positionText.enabled = false;
    finishText.enabled = false;
    restartText.enabled = true;

    if (restartAction != null) {
      string primary = ((InputActionClamped)restartAction).ToStringPrimary();
      string secondary = ((InputActionClamped)restartAction).ToStringSecondary();
      // Both bindings are listed only when they differ.
      restartText.text = ((primary != secondary) ? ("Press <b>" + primary + "</b> or <b>" + secondary + "</b> to restart the race") : ("Press <b>" + primary + "</b> to restart the race"));
    }

    yield return new WaitForSeconds(0.5f);
    // start emotes
    PlayStartEmotes();

    countdownText.enabled = true;
    countdownText.text = "3";

    yield return new WaitForSeconds(1f);
    // start emotes
    PlayStartEmotes();

    countdownText.text = "2";

    mainCam.InstantReset();
    mainCam.GetComponent<CameraController>().TransitionTo(mainCam, 0.5f, false);

    yield return new WaitForSeconds(1f);
    // start emotes
    PlayStartEmotes();

    countdownText.text = "1";

    
    // deactivate enemies
    if (em != null) {
      // Enemies are cleared again just before GO, in case any became active during the countdown.
      em.DeactivateAllEnemiesNow();
    }

    yield return new WaitForSeconds(1f);

    countdownText.text = "GO!";
    positionText.enabled = true;

    if (mainCam != null) {
      mainCam.SetInputEnabled(true);
    }

    playerController.GetComponent<CharacterAnimation>().EmoteAnimationEnd();
    playerController.SetMoveLock(false);
    // start the rivals moving
    for (int i = 0; i < rivalControllers.Length; i++) {
      rivalControllers[i].cs.GetComponent<CharacterAnimation>().EmoteAnimationEnd();
      // Starts each rival toward its assigned target waypoint.
      rivalControllers[i].AdvancePoint(true);
    }

    yield return new WaitForSeconds(1f);
    countdownText.enabled = false;
  }

  public void PlayerFinished () {
    Debug.Log("player finished");
    if (levelManager != null) {
      levelManager.ResetEvent.RemoveListener(StartRace);
    }
    if (pm != null) {
      pm.SetInstantRespawnEnabled(false);
      pm.SetRespawnOverridden(true);
    }
    if (mainCam != null) {
      mainCam.SetInputEnabled(false);
    }
    
    // Clearing raceActive stops the per-frame sort, so the place display no longer updates.
    raceActive = false;

    // The player is appended after any rivals who already finished, so its index equals the number
    // of rivals ahead.
    finishedRacers.Add(playerController);
    raceEndEvent.Invoke();

    // update score display
    positionText.enabled = false;
    restartText.enabled = false;

    finishText.enabled = true;
    // Places are zero-based, so index 0 becomes "1st".
    finishText.text = F.IntToOrdinal(GetPositionOfParticipant(playerParticipant) + 1) + " Place!";

    StopAllCoroutines();
    StartCoroutine(RaceEnd());
  }

  public void RivalFinished (CharacterSimple rival) {
    finishedRacers.Add(rival);
    Debug.Log("rival finished");
  }

  IEnumerator RaceEnd () {
    // Shows the finish text for 5 seconds, then fires the win event only if the player finished
    // first.
    yield return new WaitForSeconds(5f);

    // start the end screen sequence
    if (finishedRacers.Count > 0 && finishedRacers[0] == playerController) {
      resultsEndEvent.Invoke();
    }
    else {
      resultsEndEventLoss.Invoke();
    }
  }

  public int GetPositionOfParticipant (RaceParticipant participant) {
    // if participant is finished, use that position
    // else use their current place
    return (finishedRacers.Contains(participant.cs)) ? finishedRacers.IndexOf(participant.cs) : participants.IndexOf(participant);
  }

  public bool CharacterWon (CharacterSimple character) {
    // False while nobody has finished.
    return (finishedRacers.Count > 0) ? finishedRacers[0] == character : false;
  }

  private void PlayStartEmotes () {
    playerController.GetComponent<CharacterAnimation>().PlayEmote("EmoteStartRace");
    for (int i = 0; i < rivalControllers.Length; i++) {
      rivalControllers[i].cs.GetComponent<CharacterAnimation>().PlayEmote("EmoteStartRace");
    }
  }

  void Update () {
    if (raceActive) {
      // Places are recomputed every frame while the race runs.
      participants.Sort(new RaceParticipant.RaceParticipantComparer());
      positionText.text = F.IntToOrdinal(GetPositionOfParticipant(playerParticipant) + 1);
    }
  }

  void OnDrawGizmos () {
    if (playerStartPoint != null) {
      Gizmos.color = Color.green;
      GizmosExtra.DrawWireCylinder(playerStartPoint.position, Vector3.up, 0.25f, 1.5f);
      Gizmos.DrawLine(playerStartPoint.position, playerStartPoint.position + playerStartPoint.forward);
    }

    if (rivalStartPoints != null && rivalStartPoints.Length > 0) {
      for (int i = 0; i < rivalStartPoints.Length; i++) {
        // Empty start-point slots are skipped when drawing gizmos.
        if (rivalStartPoints[i] != null) {
          Gizmos.color = Color.red;
          GizmosExtra.DrawWireCylinder(rivalStartPoints[i].position, Vector3.up, 0.25f, 1.5f);
          Gizmos.DrawLine(rivalStartPoints[i].position, rivalStartPoints[i].position + rivalStartPoints[i].forward);
        }
      }
    }
  }
}
