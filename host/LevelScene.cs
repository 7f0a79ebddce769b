// The level scenes ("Level1", "Hub"): the level object and its managers, ground and walls, the start
// point, the HUD, the timer and the menus, as a level scene holds them.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class LevelScene
{
    public static void Build(bool hub)
    {
        // The spawner is created first and given the shared Persistent prefab, the same prefab the
        // main menu scene uses.
        var spawner = new GameObject("PersistentSpawner").AddComponent<PersistentSpawner>();
        spawner.prefab = Persistent.Prefab;

        // All six managers sit on one object, so each GetComponent below finds its manager on
        // level.
        var level = new GameObject("Level", typeof(ModeManager), typeof(MainGameplay), typeof(PlayerManager), typeof(CheckpointManager), typeof(LevelStateManager), typeof(LevelManager));
        var state = level.GetComponent<LevelStateManager>();
        state.menuSceneName = "MainMenu";
        var pm = level.GetComponent<PlayerManager>();
        // A respawn resets the level state, and reaching a checkpoint clears it.
        pm.RespawnEvent.AddPersistentListener(state, "ResetLevel");
        pm.CheckpointEvent.AddPersistentListener(state, "ClearState");
        var lm = level.GetComponent<LevelManager>();
        // A fall limit of -10 lies above PitBottom at y -20, so a fall into the pit passes the
        // limit before reaching the bottom.
        lm.fallLimit = -10;
        lm.splashParticles = Player.Particles("SplashParticles", level.transform);
        lm.splashSound = Player.Sound("SplashSound", level.transform, 1);

        // The ground, with a pit west of the start whose bottom lies below the fall limit.
        Box("Ground", new Vector3(11, -0.5f, 0), new Vector3(38, 1, 60));
        // Ground spans x -8 to 30 and WestGround spans x -30 to -16. That leaves an 8-wide gap
        // centred at x -12, which matches PitBottom and LevelProps' HiddenBridge.
        Box("WestGround", new Vector3(-23, -0.5f, 0), new Vector3(14, 1, 60));
        Box("PitBottom", new Vector3(-12, -20, 0), new Vector3(8, 1, 60));
        Box("WallNorth", new Vector3(0, 4, 30), new Vector3(60, 10, 1));
        Box("WallEast", new Vector3(30, 4, 0), new Vector3(1, 10, 60));
        // A wall to run along and grapple to, right of the start point.
        Box("RunWall", new Vector3(6, 2.5f, 12), new Vector3(1, 5, 20));

        // The course runs south of the start: two checkpoints, then the goal.
        pm.startPoint = Checkpoint("StartPoint", new Vector3(0, 0.8f, 0), pm, "SetActiveCheckpoint", false);
        Checkpoint("Checkpoint1", new Vector3(0, 0.8f, -6), pm, "SetActiveCheckpoint", true);
        Checkpoint("Checkpoint2", new Vector3(0, 0.8f, -14), pm, "SetActiveCheckpoint", true);
        // The goal uses the same checkpoint builder, but its activation calls EndLevel instead of
        // SetActiveCheckpoint.
        Checkpoint("Goal", new Vector3(0, 0.8f, -24), pm, "EndLevel", true);
        // West of the first checkpoint a death zone; at the end of the east lane a water pool.
        Trigger("DeathZone", new Vector3(-5, 0.5f, -8), new Vector3(2, 1, 4)).tag = LayerInfo.deathTag;
        var water = Trigger("WaterPool", new Vector3(27.5f, 0.5f, 0), new Vector3(3, 1, 4));
        water.tag = LayerInfo.waterTag;
        water.layer = LayerInfo.waterLayer;
        // This needs pm.startPoint, which is assigned above. The player is then built at its
        // position.
        var start = pm.startPoint.gameObject;

        // The player is built before LevelProps, Enemies and the camera.
        var player = Player.Build(start.transform.position);
        LevelProps.Build(pm);
        Enemies.Build(state);
        // The camera is built around the player and stored on MainGameplay. LevelParts below reads
        // it back from there.
        level.GetComponent<MainGameplay>().mainCam = Player.Camera(player.transform);

        new GameObject("EventSystem", typeof(EventSystem));
        new GameObject("BlackFadeTransition", typeof(BlackFadeTransition));
        new GameObject("ObjectTeleporter", typeof(ObjectTeleporter));
        var timer = new GameObject("LevelTimer", typeof(LevelTimer)).GetComponent<LevelTimer>();
        var ghosts = new GameObject("GhostPlayer", typeof(GhostPlayer)).GetComponent<GhostPlayer>();
        // The ghost prefab is made as an asset by building a player at the origin with the second
        // argument true.
        ghosts.ghostPrefab = EngineHost.Asset(() => Player.Build(Vector3.zero, true).gameObject);
        // Starting the timer calls PlayGhost.
        timer.startTimerEvent.AddPersistentListener(ghosts, "PlayGhost");

        // The HUD has to exist before LevelParts, which places its collectible icon under
        // hud.transform.
        var hud = Ui.Node("HUD", null, typeof(PrototypeUI)).GetComponent<PrototypeUI>();
        hud.health = Ui.Image(hud.transform, "Health", true);
        hud.collectibleText = Ui.Label(hud.transform, "Collectibles", "");
        hud.partialCollectibleText = Ui.Label(hud.transform, "PartialCollectibles", "");
        hud.timeText = Ui.Label(hud.transform, "Time", "");
        hud.racePositionText = Ui.Label(hud.transform, "RacePosition", "");
        hud.countdownText = Ui.Label(hud.transform, "Countdown", "");
        hud.raceFinishText = Ui.Label(hud.transform, "RaceFinish", "");
        hud.raceRestartText = Ui.Label(hud.transform, "RaceRestart", "");
        LevelParts.Build(level.GetComponent<MainGameplay>().mainCam.transform, hud.transform);

        var canvas = Ui.Node("MenuCanvas", null, typeof(CanvasGroup), typeof(MenuManager));
        var mm = canvas.GetComponent<MenuManager>();
        mm.mainMenuSceneName = "MainMenu";
        // Shared must run before the pause buttons, because they pass mm.confirmationMenu as an
        // argument. Called later, they would pass null.
        Menus.Shared(mm, canvas.transform);

        var pause = mm.pauseMenu = Ui.Menu<PauseMenu>(canvas.transform, "PauseMenu", "Paused");
        pause.firstSelected = Ui.Button(pause.transform, "Resume", "Resume", pause, "PopMenu").gameObject;
        Ui.Button(pause.transform, "Restart", "Restart", pause, "PushMenuRestart", mm.confirmationMenu);
        Ui.Button(pause.transform, "QuitLevel", "Quit", pause, "PushMenuQuit", mm.confirmationMenu);

        var end = mm.levelEndMenu = Ui.Menu<LevelEndMenu>(canvas.transform, "LevelEndMenu", "Level complete");
        end.timeText = Ui.Label(end.transform, "Time", "");
        end.newRecordText = Ui.Label(end.transform, "NewRecord", "New record!").gameObject;
        end.firstSelected = Ui.Button(end.transform, "Continue", "Continue", end, "QuitLevel").gameObject;

        // Only the hub scene builds this, on top of everything the level built above.
        if (hub) HubScene.Build(level, player, level.GetComponent<MainGameplay>().mainCam, mm, canvas.transform, hud);
    }

    /// <summary>A checkpoint: a trigger sphere whose Activation calls the player manager; with a light cone that its effects animate.</summary>
    static Checkpoint Checkpoint(string name, Vector3 position, PlayerManager pm, string method, bool withLight)
    {
        // The sphere is made a trigger, and its Activation is wired to the named PlayerManager
        // method.
        var cp = new GameObject(name, typeof(SphereCollider), typeof(Checkpoint)).GetComponent<Checkpoint>();
        cp.transform.position = position;
        cp.GetComponent<SphereCollider>().isTrigger = true;
        cp.Activation.AddPersistentListener(pm, method);
        if (withLight)
        {
            // Only lit checkpoints enlarge the sphere to radius 1.5. They also get an Effects
            // child holding a 1x1x4 light cone box.
            cp.GetComponent<SphereCollider>().radius = 1.5f;
            var fx = Player.Child("Effects", cp.transform, typeof(CheckpointEffects)).GetComponent<CheckpointEffects>();
            fx.lightCone = Player.Child("LightCone", fx.transform, typeof(MeshFilter), typeof(MeshRenderer));
            fx.lightCone.GetComponent<MeshFilter>().sharedMesh = Mesh.Box(new Vector3(1, 1, 4));
        }
        return cp;
    }

    static GameObject Trigger(string name, Vector3 position, Vector3 size)
    {
        var go = Box(name, position, size);
        go.GetComponent<BoxCollider>().isTrigger = true;
        return go;
    }

    /// <summary>
    /// Collider size and mesh come from the same size, so what is drawn matches what collides,
    /// centred on the position.
    /// </summary>
    public static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        var go = new GameObject(name, typeof(BoxCollider), typeof(MeshFilter), typeof(MeshRenderer));
        go.transform.position = position;
        go.GetComponent<BoxCollider>().size = size;
        go.GetComponent<MeshFilter>().sharedMesh = Mesh.Box(size);
        return go;
    }
}
