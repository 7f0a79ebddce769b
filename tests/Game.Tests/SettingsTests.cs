/*
 * Checks the settings menus: graphics and audio changes take effect, key rebinding works, and the
 * reset and quit confirmations behave, with saved values coming back after a restart.
 * TestData.Start returns the data directory, Leave presses Escape to leave a menu and save, and
 * Restart boots a fresh game on that same directory. The order matters: a value must be set, then
 * Leave called, before Restart can find it saved.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;
using static TestData;

[Collection("Engine")]
public class SettingsTests
{
    static void Leave()
    {
        Game.Press(KeyCode.Escape);
        Game.Frames(30);
    }

    /// <summary>
    /// The environment variable is set before Game.Boot so the new game reads the directory the
    /// test saved to.
    /// </summary>
    static void Restart(string dir)
    {
        TestData.FreshPlayer();
        System.Environment.SetEnvironmentVariable("GAME_DATA_PATH", dir);
        Game.Boot();
        Game.Frames(30);
    }

    [Fact]
    public void GraphicsChangesApplyAreSavedOnLeavingAndRestoredAtTheNextStart()
    {
        string dir = TestData.Start();
        Open("Settings", "Graphics");
        // The quality dropdown must list one option per quality level, and the resolution dropdown
        // one per screen resolution.
        Assert.Equal(QualitySettings.names.Length, Game.Find("Quality").GetComponent<Dropdown>().options.Count);
        Assert.Equal(Screen.resolutions.Length, Game.Find("Resolution").GetComponent<Dropdown>().options.Count);

        Game.Set("Quality", "1");
        Game.Set("Shadows", "0");
        Game.Set("CameraFOV", "80");
        Game.Set("NPCDensity", "0.5");
        Game.Set("Resolution", "0");
        Game.Click("Apply");
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
        Assert.Equal(80f, CameraManager.cameraFov);
        Assert.Equal(0.5f, GraphicsManager.npcDensity);
        Assert.Equal(Screen.resolutions[0].width, Screen.width);
        Leave();
        // The saved graphics text must hold quality level 1.
        Assert.Contains("\"qualityLevel\": 1", TestData.Read(dir, "Graphics"));

        Restart(dir);
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(80f, CameraManager.cameraFov);
    }

    [Fact]
    public void AudioSlidersSetTheMixerAndAreRestoredAtTheNextStart()
    {
        string dir = TestData.Start();
        Open("Settings", "Audio");
        Game.Set("SFXVolume", "0.3");
        Game.Set("MusicVolume", "0.2");
        var mixer = PersistentManager.GetPersistentComponent<AudioManager>().masterMixer;
        Assert.True(mixer.GetFloat("SFXVol", out float sfx));
        // The mixer's SFXVol must equal CalculateVolume of the slider value, to three decimals.
        Assert.Equal(AudioManager.CalculateVolume(0.3f), sfx, 3);
        Leave();

        Restart(dir);
        Open("Settings", "Audio");
        Assert.Equal(0.3f, Game.Find("SFXVolume").GetComponent<Slider>().value, 3);
        Assert.Equal(0.2f, Game.Find("MusicVolume").GetComponent<Slider>().value, 3);
        PersistentManager.GetPersistentComponent<AudioManager>().masterMixer.GetFloat("MusicVol", out float music);
        Assert.Equal(AudioManager.CalculateVolume(0.2f), music, 3);
    }

    static string Label(string button) => Game.Find(button).GetComponentInChildren<Text>().text;

    [Fact]
    public void ButtonActionIsReboundByTheNextKeyAndEscapeRemovesIt()
    {
        string dir = TestData.Start();
        Open("Settings", "Controls", "Jump Primary");
        Assert.Contains("Press a button for: Jump", Game.Screen());
        Game.Press(KeyCode.J);
        Game.Frames(30);
        Assert.Equal("J", Label("Jump Primary"));

        var jump = PersistentManager.GetPersistentComponent<InputManager>().GetInputActionClamped("Jump");
        // J is held for a single engine frame, so GetInputDown sees the key go down that frame.
        EngineHost.held.Add(KeyCode.J);
        EngineHost.Frame();
        Assert.True(jump.GetInputDown());
        EngineHost.held.Clear();

        Open("Jump Secondary");
        Game.Press(KeyCode.Escape);
        Game.Frames(30);
        Assert.Equal("None", Label("Jump Secondary"));
        Leave();
        // The key is saved as the KeyCode's integer value.
        Assert.Contains("\"keyInput\": " + (int)KeyCode.J, TestData.Read(dir, "Controls"));

        Restart(dir);
        Assert.Equal(KeyCode.J, PersistentManager.GetPersistentComponent<InputManager>().GetInputActionClamped("Jump").keyInput.input);
    }

    [Fact]
    public void TwoDimensionalActionTakesADeviceOrFourKeys()
    {
        string dir = TestData.Start();
        Open("Settings", "Controls", "Camera Move Secondary", "Left Stick");
        Assert.Equal("LeftStick", Label("Camera Move Secondary"));

        Open("Move Primary", "Keys");
        // Each key is paired with the prompt expected before it is pressed, in the order Right,
        // Left, Up, Down, which the label lists as "L, J, I, K".
        foreach (var (key, prompt) in new[] { (KeyCode.L, "Right"), (KeyCode.J, "Left"), (KeyCode.I, "Up"), (KeyCode.K, "Down") })
        {
            Assert.Contains(prompt, Game.Screen());
            Game.Press(key);
            Game.Frames(5);
        }
        Game.Frames(30);
        Assert.Equal("L, J, I, K", Label("Move Primary"));

        Open("Move Secondary", "Keys");
        foreach (var key in new[] { KeyCode.H, KeyCode.F, KeyCode.T, KeyCode.G })
        {
            Game.Press(key);
            Game.Frames(5);
        }
        Game.Frames(30);
        Leave();
        Restart(dir);
        Open("Settings", "Controls");
        Assert.Equal("H, F, T, G", Label("Move Secondary"));
    }

    [Fact]
    public void CameraOptionsSetTheInputManagerAndResetAsksBeforeRestoringDefaults()
    {
        TestData.Start();
        Open("Settings", "Controls");
        Game.Set("InvertY", "true");
        Game.Set("MouseSensitivity", "30");
        Assert.True(InputManager.invertCameraY);
        Assert.Equal(30f, InputManager.cameraMouseSensitivity);

        Open("Jump Primary");
        Game.Press(KeyCode.J);
        Game.Frames(30);
        Open("ResetDefaults");
        Assert.Contains("reset all input settings", Game.Screen());
        // Picking No must keep both the rebinding and the inverted Y.
        Open("No");
        Assert.Equal("J", Label("Jump Primary"));
        Assert.True(InputManager.invertCameraY);

        Open("ResetDefaults", "Yes");
        // Yes restores the defaults: Space for Jump, Y not inverted and sensitivity 15.
        Assert.Equal("Space", Label("Jump Primary"));
        Assert.False(InputManager.invertCameraY);
        Assert.Equal(15f, InputManager.cameraMouseSensitivity);
    }

    [Fact]
    public void ConfirmationStartsAtNoEachTimeItOpens()
    {
        TestData.Start();
        // Yes was chosen on the reset confirmation, yet the quit confirmation opened after it must
        // start at No, so Escape and 300 frames must not request a quit.
        Open("Settings", "Controls", "ResetDefaults", "Yes", "Back", "Back", "Quit");
        Game.Press(KeyCode.Escape);
        Game.Frames(300);
        Assert.False(EngineHost.quitRequested);
    }
}
