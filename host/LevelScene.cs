// The level scenes ("Level1", "Hub"): the level object and its managers, ground and walls, the start
// point, the HUD, the timer and the menus, as a level scene holds them.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class LevelScene
{
    public static void Build()
    {
        var spawner = new GameObject("PersistentSpawner").AddComponent<PersistentSpawner>();
        spawner.prefab = Persistent.Prefab;

        var level = new GameObject("Level", typeof(ModeManager), typeof(MainGameplay), typeof(PlayerManager), typeof(CheckpointManager), typeof(LevelStateManager), typeof(LevelManager));
        level.GetComponent<LevelStateManager>().menuSceneName = "MainMenu";

        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(60, 1, 60));
        Box("WallNorth", new Vector3(0, 4, 30), new Vector3(60, 10, 1));
        Box("WallEast", new Vector3(30, 4, 0), new Vector3(1, 10, 60));
        // A wall to run along and grapple to, right of the start point.
        Box("RunWall", new Vector3(6, 2.5f, 12), new Vector3(1, 5, 20));

        var start = new GameObject("StartPoint", typeof(SphereCollider), typeof(Checkpoint));
        start.GetComponent<SphereCollider>().isTrigger = true;
        start.transform.position = new Vector3(0, 0.8f, 0);
        level.GetComponent<PlayerManager>().startPoint = start.GetComponent<Checkpoint>();

        var player = Player.Build(start.transform.position);
        level.GetComponent<MainGameplay>().mainCam = Player.Camera(player.transform);

        new GameObject("EventSystem", typeof(EventSystem));
        new GameObject("BlackFadeTransition", typeof(BlackFadeTransition));
        new GameObject("ObjectTeleporter", typeof(ObjectTeleporter));
        new GameObject("LevelTimer", typeof(LevelTimer));

        var hud = Ui.Node("HUD", null, typeof(PrototypeUI)).GetComponent<PrototypeUI>();
        hud.health = Ui.Image(hud.transform, "Health", true);
        hud.collectibleText = Ui.Label(hud.transform, "Collectibles", "");
        hud.partialCollectibleText = Ui.Label(hud.transform, "PartialCollectibles", "");
        hud.timeText = Ui.Label(hud.transform, "Time", "");
        hud.racePositionText = Ui.Label(hud.transform, "RacePosition", "");
        hud.countdownText = Ui.Label(hud.transform, "Countdown", "");
        hud.raceFinishText = Ui.Label(hud.transform, "RaceFinish", "");
        hud.raceRestartText = Ui.Label(hud.transform, "RaceRestart", "");

        var canvas = Ui.Node("MenuCanvas", null, typeof(CanvasGroup), typeof(MenuManager));
        var mm = canvas.GetComponent<MenuManager>();
        mm.mainMenuSceneName = "MainMenu";
        Menus.Shared(mm, canvas.transform);

        var pause = mm.pauseMenu = Ui.Menu<PauseMenu>(canvas.transform, "PauseMenu", "Paused");
        pause.firstSelected = Ui.Button(pause.transform, "Resume", "Resume", pause, "PopMenu").gameObject;
        Ui.Button(pause.transform, "Restart", "Restart", pause, "PushMenuRestart", mm.confirmationMenu);
        Ui.Button(pause.transform, "QuitLevel", "Quit", pause, "PushMenuQuit", mm.confirmationMenu);

        var end = mm.levelEndMenu = Ui.Menu<LevelEndMenu>(canvas.transform, "LevelEndMenu", "Level complete");
        end.timeText = Ui.Label(end.transform, "Time", "");
        end.newRecordText = Ui.Label(end.transform, "NewRecord", "New record!").gameObject;
        end.firstSelected = Ui.Button(end.transform, "Continue", "Continue", end, "QuitLevel").gameObject;
    }

    static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        var go = new GameObject(name, typeof(BoxCollider), typeof(MeshFilter), typeof(MeshRenderer));
        go.transform.position = position;
        go.GetComponent<BoxCollider>().size = size;
        go.GetComponent<MeshFilter>().sharedMesh = Mesh.Box(size);
        return go;
    }
}
