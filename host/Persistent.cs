// The prefab that PersistentSpawner creates once: the managers every scene shares, on one object.
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using GI = InputManager.GamepadInput;

public static class Persistent
{
    /// <summary>
    /// Holds the built prefab. It is null until Prefab is first read, and null again after Reset.
    /// </summary>
    static GameObject prefab;

    /// <summary>
    /// The first read builds the managers inside EngineHost.Asset, so they stay an asset that gets
    /// no messages and that FindObjectOfType skips. Every later read returns that same object until
    /// Reset clears the field.
    /// </summary>
    public static GameObject Prefab => prefab != null ? prefab : (prefab = EngineHost.Asset(Build));

    /// <summary>Forgets the prefab, so a fresh player gets a fresh one.</summary>
    public static void Reset() => prefab = null;

    static GameObject Build()
    {
        // Every manager is a component of this one root. Child objects are made only for the
        // loader's transition, its canvas and the loading animation.
        var root = new GameObject("PersistentManagers");
        var pm = root.AddComponent<PersistentManager>();
        // The level names are Project.Levels in build order, the same array that fills
        // GlobalSettings' level data below.
        pm.levelNames = Project.Levels;

        BuildInput(root.AddComponent<InputManager>());

        var audio = root.AddComponent<AudioManager>();
        audio.masterMixer = new AudioMixer { name = "Master" };

        var graphics = root.AddComponent<GraphicsManager>();
        graphics.defaultSettings = new GraphicsSettings(3, 1, 0, AnisotropicFiltering.Enable, 2, ShadowQuality.All, ShadowResolution.Medium, 40f, 1f, 60f, 6f, 1f);

        var global = root.AddComponent<GlobalSettings>();
        // Makes one LevelMetadata per name, in the same order, so entry i describes level i. With
        // { "Level1", "Hub" }, index 0 is Level1 and index 1 is Hub.
        global.defaultSettings.levelData = System.Array.ConvertAll(Project.Levels, n => new LevelMetadata { name = n });

        root.AddComponent<ExceptionNotifier>();
        BuildLoader(root);
        BuildMusic(root);
        return root;
    }

    static void BuildLoader(GameObject root)
    {
        var loader = root.AddComponent<Loader>();
        // The transition sits under the root, so it stays with the managers. Its camera, Black and
        // Mask children all start inactive and reach LoadTransition only through its fields.
        var transition = new GameObject("LoadTransition");
        transition.transform.SetParent(root.transform);
        var lt = transition.AddComponent<LoadTransition>();
        lt.transitionRate = 1.5f;

        var cam = new GameObject("TransitionCamera", typeof(Camera));
        cam.transform.SetParent(transition.transform);
        // The camera renders into its own 256×256 texture, with depth 0, so no depth buffer.
        // TransitionImage below is a RawImage, the UI element that displays a texture.
        cam.GetComponent<Camera>().targetTexture = new RenderTexture(256, 256, 0);
        cam.SetActive(false);
        lt.cam = cam;
        lt.black = new GameObject("Black").transform;
        lt.black.SetParent(transition.transform);
        lt.black.gameObject.SetActive(false);
        lt.mask = new GameObject("Mask").transform;
        lt.mask.SetParent(transition.transform);
        lt.mask.gameObject.SetActive(false);

        // Ui.Node gives the canvas a RectTransform and the UI layer. The transition and black
        // images are children of the canvas, while the loading animation hangs from the root
        // directly.
        var canvas = Ui.Node("TransitionCanvas", root.transform);
        loader.loadTransition = lt;
        loader.transitionCanvas = canvas;
        loader.transitionImage = Ui.Node("TransitionImage", canvas.transform, typeof(RawImage)).GetComponent<RawImage>();
        loader.blackImage = Ui.Image(canvas.transform, "Black");
        loader.loadAnim = Ui.Image(root.transform, "LoadingAnimation");
    }

    static void BuildMusic(GameObject root)
    {
        var player = root.AddComponent<MusicPlayer>();
        // Adds two sources to the root itself and hands them to MusicPlayer in this order.
        player.sources = new[] { root.AddComponent<AudioSource>(), root.AddComponent<AudioSource>() };
        var song = ScriptableObject.CreateInstance<Song>();
        song.name = "Theme";
        song.bpm = 120;
        song.introBeats = 8;
        song.mainBeats = 32;
        // The clip lengths come from the song's own time methods, so bpm and the beat counts must
        // be set before these two lines.
        song.intro = AudioClip.Silent("ThemeIntro", song.GetIntroTime());
        song.main = AudioClip.Silent("ThemeMain", song.GetMainTime());
        player.songs = new[] { song };
    }

    static void BuildInput(InputManager im)
    {
        // The name lists come from Project, whose Setup registers each of these names as an input
        // axis.
        im.mouseInputAxisNames = Project.MouseAxisNames;
        im.gamepadInputAxisNames = Project.GamepadAxisNames;
        im.mouseInput.xAxis.input = InputManager.MouseInput.MouseX;
        im.mouseInput.yAxis.input = InputManager.MouseInput.MouseY;
        Axes(im.leftStickInput, GI.LeftStickX, GI.LeftStickY);
        Axes(im.rightStickInput, GI.RightStickX, GI.RightStickY);
        Axes(im.dPadInput, GI.DPadX, GI.DPadY);
        im.mouseMoveInput.name = "Mouse Move";
        im.mouseMoveInput.inputSelection = InputManager.Input2D.Mouse;
        im.mouseScrollWheelInput.name = "Scroll Wheel";
        im.mouseScrollWheelInput.mouseInput.input = InputManager.MouseInput.ScrollWheel;
        im.rightTriggerButton.axis = GI.RightTrigger;
        im.leftTriggerButton.axis = GI.LeftTrigger;

        // Each action pairs a keyboard key with a gamepad input; for example, Jump is Space or the
        // A button. Grapple and Crouch take the triggers, whose button axes are set just above.
        im.inputsClamped = new[]
        {
            Action("Jump", KeyCode.Space, GI.GamepadA),
            Action("Dash", KeyCode.LeftShift, GI.GamepadX),
            Action("Grapple", KeyCode.Q, GI.RightTrigger),
            Action("Spin", KeyCode.K, GI.GamepadB),
            Action("Crouch", KeyCode.LeftControl, GI.LeftTrigger),
            Action("Interact", KeyCode.E, GI.GamepadY),
            Action("Respawn", KeyCode.R, GI.Back),
            Action("Camera Reset", KeyCode.Tab, GI.RightStickButton),
            Action("Camera Zoom In", KeyCode.Equals, GI.RightBumper),
            Action("Camera Zoom Out", KeyCode.Minus, GI.LeftBumper),
        };
        im.inputs2D = new[]
        {
            Action2D("Move", KeyCode.D, KeyCode.A, KeyCode.W, KeyCode.S, InputManager.Input2D.None, InputManager.Input2D.LeftStick),
            Action2D("Camera Move", KeyCode.None, KeyCode.None, KeyCode.None, KeyCode.None, InputManager.Input2D.Mouse, InputManager.Input2D.RightStick),
        };
        // The settings are built from the two arrays just assigned, so those assignments must come
        // first.
        im.defaultSettings = new InputSettings(im.inputsClamped, im.inputs2D, 0.1f, false, false, 15f, 20f, 25f, 20f, true, false, false);
    }

    static void Axes(GamepadAxis2D axis, GI x, GI y)
    {
        // Points both axes of one stick or pad at the given pair of gamepad inputs.
        axis.xAxis.input = x;
        axis.yAxis.input = y;
    }

    static InputActionClamped Action(string name, KeyCode key, GI pad)
    {
        // Fills only the name, the key and the second gamepad slot. The other serialized fields
        // keep their defaults.
        return new InputActionClamped(new InputActionClampedSerialized { name = name, keyInput = key, gamepadInput2 = pad });
    }

    static InputAction2D Action2D(string name, KeyCode right, KeyCode left, KeyCode up, KeyCode down,
        InputManager.Input2D primary, InputManager.Input2D secondary)
    {
        return new InputAction2D(new InputAction2DSerialized(name, right, left, up, down, primary, secondary));
    }
}
