// Scene "MainMenu": the managers' spawner, the menus and their wiring, as the scene holds them.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class MainMenuScene
{
    public static void Build()
    {
        // The spawner is given the same Persistent prefab that the level scenes use.
        var spawner = new GameObject("PersistentSpawner").AddComponent<PersistentSpawner>();
        spawner.prefab = Persistent.Prefab;

        // This scene has a LevelStateManager on its own, with no other level managers beside it.
        var level = new GameObject("LevelStateManager").AddComponent<LevelStateManager>();
        level.menuSceneName = "MainMenu";

        new GameObject("EventSystem", typeof(EventSystem));
        // The MainCamera tag is set while the object is created.
        var cam = new GameObject("Main Camera", typeof(Camera), typeof(AudioListener)) { tag = "MainCamera" };
        cam.transform.position = new Vector3(0, 1, -10);

        var canvas = Ui.Node("MenuCanvas", null, typeof(CanvasGroup), typeof(MenuManager));
        var mm = canvas.GetComponent<MenuManager>();
        mm.mainMenuSceneName = "MainMenu";
        // Shared runs before any button that passes mm.confirmationMenu as an argument, such as
        // Quit below.
        Menus.Shared(mm, canvas.transform);

        var main = Ui.Menu<MainMenu>(canvas.transform, "MainMenu", "PLATFORMER");
        // The submenus are built before the main menu's buttons, because PushMenu takes the target
        // menu object as its argument.
        var levelSelect = LevelSelect(canvas.transform);
        var settings = Settings(canvas.transform, mm);
        mm.mainMenu = main;
        mm.levelSelectMenu = levelSelect;
        main.firstSelected = Ui.Button(main.transform, "Play", "Play", main, "PushMenu", levelSelect).gameObject;
        Ui.Button(main.transform, "Settings", "Settings", main, "PushMenu", settings);
        Ui.Button(main.transform, "Quit", "Quit", main, "PushMenuQuit", mm.confirmationMenu);
    }

    static LevelSelectMenu LevelSelect(Transform canvas)
    {
        var menu = Ui.Menu<LevelSelectMenu>(canvas, "LevelSelectMenu", "Level Select");
        // Each name in Project.Levels gets one button, and the first one created becomes
        // firstSelected. With an empty list firstSelected stays null.
        foreach (var name in Project.Levels)
        {
            var b = Ui.Button(menu.transform, name, name, menu, "SelectPlayButton");
            // The level name is carried by a LevelSelectButton added to the button's object.
            b.gameObject.AddComponent<LevelSelectButton>().levelName = name;
            if (menu.firstSelected == null) menu.firstSelected = b.gameObject;
        }
        Ui.Label(menu.transform, "RecordLabel", "Personal record");
        menu.personalTimeRecordText = Ui.Label(menu.transform, "PersonalTimeRecord", "--:--.--");
        // Both ghost toggles are put in one ToggleGroup so only one is on at a time. "No ghost"
        // starts on.
        menu.ghostToggles = Ui.Node("GhostToggles", menu.transform, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
        var none = Ui.Toggle(menu.ghostToggles.transform, "NoGhostToggle", "No ghost");
        none.group = menu.ghostToggles;
        none.isOn = true;
        menu.personalTimeRecordToggle = Ui.Toggle(menu.ghostToggles.transform, "PersonalToggle", "Personal ghost");
        menu.personalTimeRecordToggle.group = menu.ghostToggles;
        // The "Show ghosts" toggle sits outside the group and calls SetGhostsOn.
        menu.ghostToggle = Ui.Toggle(menu.transform, "GhostsToggle", "Show ghosts", menu, "SetGhostsOn");
        menu.playButton = Ui.Button(menu.transform, "PlayLevel", "Play", menu, "PlayLevel").gameObject;
        Ui.Button(menu.transform, "Back", "Back", menu, "PopMenu");
        return menu;
    }

    static SettingsMenu Settings(Transform canvas, MenuManager mm)
    {
        var menu = Ui.Menu<SettingsMenu>(canvas, "SettingsMenu", "Settings");
        // The three submenus are parented to the canvas, not to the settings menu. The settings
        // buttons then push them as arguments.
        var graphics = Graphics(canvas);
        var audio = Audio(canvas);
        var controls = Controls(canvas, mm);
        menu.firstSelected = Ui.Button(menu.transform, "Graphics", "Graphics", menu, "PushMenu", graphics).gameObject;
        Ui.Button(menu.transform, "Audio", "Audio", menu, "PushMenu", audio);
        Ui.Button(menu.transform, "Controls", "Controls", menu, "PushMenu", controls);
        Ui.Button(menu.transform, "Back", "Back", menu, "PopMenu");
        return menu;
    }

    static GraphicsMenu Graphics(Transform canvas)
    {
        var menu = Ui.Menu<GraphicsMenu>(canvas, "GraphicsMenu", "Graphics");
        var t = menu.transform;
        // The resolution and full-screen dropdowns have no listener of their own; the Apply button
        // below is wired to ApplyResolution. The dropdowns after it each call their own setter.
        menu.resDropdown = Ui.Dropdown(t, "Resolution", "Resolution");
        menu.fullScreenDropdown = Ui.Dropdown(t, "FullScreen", "Full screen");
        menu.firstSelected = Ui.Button(t, "Apply", "Apply resolution", menu, "ApplyResolution").gameObject;
        menu.qualityDropdown = Ui.Dropdown(t, "Quality", "Quality", menu, "SetQualitySetting");
        menu.vsyncDropdown = Ui.Dropdown(t, "VSync", "V-sync", menu, "SetVSync");
        menu.textureDropdown = Ui.Dropdown(t, "TextureSize", "Texture size", menu, "SetTextureSize");
        menu.anisoDropdown = Ui.Dropdown(t, "Anisotropic", "Anisotropic filtering", menu, "SetAnisoFiltering");
        menu.aliasDropdown = Ui.Dropdown(t, "AntiAliasing", "Anti-aliasing", menu, "SetAntiAliasing");
        menu.shadowModeDropdown = Ui.Dropdown(t, "Shadows", "Shadows", menu, "SetShadowMode");
        menu.shadowResDropdown = Ui.Dropdown(t, "ShadowResolution", "Shadow resolution", menu, "SetShadowResolution");
        // Each slider takes a minimum and maximum: shadow distance 0 to 150, LOD bias 0.3 to 2,
        // FOV 40 to 100, camera distance 2 to 12 and NPC density 0 to 1.
        menu.shadowSlider = Ui.Slider(t, "ShadowDistance", "Shadow distance", 0, 150, menu, "SetShadowDistance", true);
        menu.lodSlider = Ui.Slider(t, "LODBias", "LOD bias", 0.3f, 2, menu, "SetLODBias", false);
        menu.cameraFovSlider = Ui.Slider(t, "CameraFOV", "Camera FOV", 40, 100, menu, "SetCameraFOV", true);
        menu.cameraDistanceSlider = Ui.Slider(t, "CameraDistance", "Camera distance", 2, 12, menu, "SetCameraDistance", false);
        menu.npcCountSlider = Ui.Slider(t, "NPCDensity", "NPC density", 0, 1, menu, "SetNpcDensity", false);
        Ui.Button(t, "Back", "Back", menu, "PopMenu");
        return menu;
    }

    static AudioMenu Audio(Transform canvas)
    {
        var menu = Ui.Menu<AudioMenu>(canvas, "AudioMenu", "Audio");
        // The holders group each volume slider with its preview source, which is added to the
        // holder object itself.
        menu.sfxSettingsHolder = Ui.Node("SFXSettings", menu.transform).transform;
        menu.musicSettingsHolder = Ui.Node("MusicSettings", menu.transform).transform;
        menu.sfxVolSlider = Ui.Slider(menu.sfxSettingsHolder, "SFXVolume", "SFX volume", 0, 1, menu, "SetSFXVolume", false);
        menu.musicVolSlider = Ui.Slider(menu.musicSettingsHolder, "MusicVolume", "Music volume", 0, 1, menu, "SetMusicVolume", false);
        menu.sfxPreview = menu.sfxSettingsHolder.gameObject.AddComponent<AudioSource>();
        menu.sfxPreview.clip = AudioClip.Silent("SFXPreview", 0.5f);
        menu.musicPreview = menu.musicSettingsHolder.gameObject.AddComponent<AudioSource>();
        menu.musicPreview.clip = AudioClip.Silent("MusicPreview", 8f);
        // Only the music preview is set to loop.
        menu.musicPreview.loop = true;
        menu.firstSelected = menu.sfxVolSlider.gameObject;
        Ui.Button(menu.transform, "Back", "Back", menu, "PopMenu");
        return menu;
    }

    /// <summary>
    /// The twelve entries set the order of the control rows. Only Move and Camera Move are marked
    /// as 2D.
    /// </summary>
    static readonly (string name, bool is2D)[] controlItems =
    {
        ("Move", true), ("Camera Move", true), ("Jump", false), ("Dash", false), ("Grapple", false), ("Spin", false),
        ("Crouch", false), ("Interact", false), ("Respawn", false), ("Camera Reset", false), ("Camera Zoom In", false), ("Camera Zoom Out", false),
    };

    static ControlsMenu Controls(Transform canvas, MenuManager mm)
    {
        var menu = Ui.Menu<ControlsMenu>(canvas, "ControlsMenu", "Controls");
        var t = menu.transform;
        // The inputs array is sized to controlItems, so each row fills the slot at its own index.
        menu.inputs = new MenuInputItem[controlItems.Length];
        // The bindings list: a 160 high ScrollRect above the menu's other controls, its content a row of 40 per input,
        // primary and secondary buttons side by side, kept in view by ScrollRectContainSelected.
        var list = Ui.Node("ControlsList", t, typeof(ScrollRect));
        list.transform.localPosition = new Vector3(0, 1000, 0);
        EngineHost.SetRectSize((RectTransform)list.transform, new Vector2(400, 160));
        var content = Ui.Node("Content", list.transform);
        // The content is 40 per row, 480 for twelve rows, inside a 160-high list, so 4 rows fit at
        // once.
        EngineHost.SetRectSize((RectTransform)content.transform, new Vector2(400, 40 * controlItems.Length));
        // A normalized position of 1 starts the list scrolled to the top.
        list.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        list.AddComponent<ScrollRectContainSelected>().scrollRate = 2;
        for (int i = 0; i < controlItems.Length; i++)
        {
            var row = Ui.Node(controlItems[i].name, content.transform);
            // With twelve rows this gives y = 220 - 40i: row 0 sits at 220 and row 11 at -220,
            // spaced 40 apart around the content's centre.
            row.transform.localPosition = new Vector3(0, 20 * controlItems.Length - 20 - 40 * i, 0);
            EngineHost.SetRectSize((RectTransform)row.transform, new Vector2(400, 40));
            Ui.Label(row.transform, "Name", controlItems[i].name);
            var primary = Ui.Button(row.transform, controlItems[i].name + " Primary", "");
            var secondary = Ui.Button(row.transform, controlItems[i].name + " Secondary", "");
            // The secondary button is shifted 150 to the right of the primary, which keeps its
            // default position.
            secondary.transform.localPosition = new Vector3(150, 0, 0);
            menu.inputs[i] = new MenuInputItem
            {
                inputName = controlItems[i].name, is2D = controlItems[i].is2D,
                primaryButton = primary, secondaryButton = secondary,
                primary = primary.GetComponentInChildren<Text>(true), secondary = secondary.GetComponentInChildren<Text>(true),
            };
        }
        // The first row's primary button is selected first, which relies on controlItems having at
        // least one entry.
        menu.firstSelected = menu.inputs[0].primaryButton.gameObject;
        menu.camForwardGrappleToggle = Ui.Toggle(t, "CamForwardGrapple", "Grapple where the camera looks", menu, "SetCamForwardGrapple");
        menu.camAutoRotateToggle = Ui.Toggle(t, "CamAutoRotate", "Camera auto rotate", menu, "SetCamAutoRotate");
        menu.cameraZoomScrollWheelToggle = Ui.Toggle(t, "ScrollWheelZoom", "Scroll wheel zoom", menu, "SetCameraZoomScrollWheel");
        menu.invertCameraXToggle = Ui.Toggle(t, "InvertX", "Invert camera X", menu, "SetInvertCameraX");
        menu.invertCameraYToggle = Ui.Toggle(t, "InvertY", "Invert camera Y", menu, "SetInvertCameraY");
        menu.cameraMouseSensitivitySlider = Ui.Slider(t, "MouseSensitivity", "Mouse sensitivity", 1, 50, menu, "SetCameraMouseSensitivity", true);
        menu.cameraStickSensitivitySlider = Ui.Slider(t, "StickSensitivity", "Stick sensitivity", 1, 50, menu, "SetCameraStickSensitivity", true);
        menu.cameraZoomSpeedMouseSlider = Ui.Slider(t, "ZoomSpeedMouse", "Mouse zoom speed", 1, 50, menu, "SetCameraZoomSpeedMouse", true);
        menu.cameraZoomSpeedGamepadSlider = Ui.Slider(t, "ZoomSpeedGamepad", "Gamepad zoom speed", 1, 50, menu, "SetCameraZoomSpeedGamepad", true);
        menu.inputDeadZoneSlider = Ui.Slider(t, "DeadZone", "Dead zone", 0, 0.5f, menu, "SetInputDeadZone", false);
        // Reset to defaults goes through the shared confirmation menu.
        Ui.Button(t, "ResetDefaults", "Reset to defaults", menu, "PushMenu", mm.confirmationMenu);
        Ui.Button(t, "Back", "Back", menu, "PopMenu");

        // Both poll menus are built on the canvas, not under the controls menu, and start with
        // empty messages.
        menu.pollMenu = Ui.Menu<InputPollMenu>(canvas, "InputPollMenu", null);
        menu.pollMenu.message = Ui.Label(menu.pollMenu.transform, "Message", "");
        var poll2D = menu.pollMenu2D = Ui.Menu<Input2DMenu>(canvas, "Input2DMenu", null);
        poll2D.message = Ui.Label(poll2D.transform, "Message", "");
        poll2D.inputPanel = Ui.Node("InputPanel", poll2D.transform);
        string[] devices = { "Mouse", "Left Stick", "Right Stick", "D-Pad" };
        for (int i = 0; i < devices.Length; i++)
        {
            // SetInput gets i + 1, so Mouse passes 1, Left Stick 2, Right Stick 3 and D-Pad 4.
            var b = Ui.Button(poll2D.inputPanel.transform, devices[i], devices[i], poll2D, "SetInput", i + 1);
            if (i == 0) poll2D.firstSelected = b.gameObject;
        }
        // The Keys button does not call SetInput; it calls StartKeyPollSequence.
        Ui.Button(poll2D.inputPanel.transform, "Keys", "Keys", poll2D, "StartKeyPollSequence");
        poll2D.keyText = Ui.Label(poll2D.transform, "KeyPrompt", "");
        return menu;
    }
}
