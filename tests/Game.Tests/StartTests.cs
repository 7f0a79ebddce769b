/*
 * Boots the game through the host and checks what a player sees at start. It covers default
 * settings files and the ghost folder on first run, a single PersistentManager after the main menu
 * is loaded again, and recovery from a corrupt settings file. It also covers returning from
 * Settings with Escape and the two-step quit. Each test starts from a fresh data folder and reset
 * statics via TestData, so nothing carries over between tests.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Engine")]
public class StartTests
{
    [Fact]
    public void FirstStartWritesDefaultsAndShowsTheMainMenuWithOneSetOfManagers()
    {
        string dir = TestData.Start();

        foreach (var file in new[] { "Controls", "Graphics", "Audio", "Global" })
            Assert.True(File.Exists(Path.Combine(dir, file + ".razorlocks")), file);
        Assert.True(Directory.Exists(Path.Combine(dir, "Ghosts", "Level1")));
        Assert.Contains("Quit", Game.Screen());

        // Loading MainMenu again must not leave a second PersistentManager beside the one created
        // at boot.
        SceneManager.LoadScene("MainMenu");
        Game.Frames(30);
        Assert.Single(Object.FindObjectsOfType<PersistentManager>());
    }

    [Fact]
    public void UnreadableSettingsFileIsNotedAndRewrittenWithDefaults()
    {
        // FreshPlayer without booting, so the corrupt file is in place before the game first reads
        // its settings.
        string dir = TestData.FreshPlayer();
        File.WriteAllText(Path.Combine(dir, "Graphics.razorlocks"), "not json");
        Game.Boot();
        Game.Frames(30);

        Assert.Contains("Could not load Graphics settings, restored to defaults.", Game.Screen());
        // Only the broken file is reported; the other files loaded normally.
        Assert.DoesNotContain("Could not load Global", Game.Screen());
        // The defaults were written back over the bad text, for example quality level 3.
        Assert.Contains("\"qualityLevel\": 3", TestData.Read(dir, "Graphics"));

        Assert.True(Game.Click("OK"));
        Game.Frames(30);
        Assert.DoesNotContain("Could not load", Game.Screen());
        Assert.Equal("Play", EventSystem.current.currentSelectedGameObject.name);
    }

    [Fact]
    public void EscapeLeavesSettingsForTheMainMenuWithItsButtonSelectedAgain()
    {
        TestData.Start();
        Assert.True(Game.Click("Settings"));
        Game.Frames(30);
        Assert.IsType<SettingsMenu>(Object.FindObjectOfType<MenuManager>().GetActiveMenu());

        Game.Press(KeyCode.Escape);
        Game.Frames(30);
        Assert.IsType<MainMenu>(Object.FindObjectOfType<MenuManager>().GetActiveMenu());
        // Focus returns to the button that opened the Settings menu.
        Assert.Equal("Settings", EventSystem.current.currentSelectedGameObject.name);
    }

    [Fact]
    public void QuitAsksFirstThenEndsAfterTheTransition()
    {
        TestData.Start();
        Game.Click("Quit");
        Game.Frames(30);
        Assert.Contains("Are you sure you want to quit the game?", Game.Screen());
        Game.Click("No");
        Game.Frames(60);
        Assert.False(EngineHost.quitRequested);
        Assert.IsType<MainMenu>(Object.FindObjectOfType<MenuManager>().GetActiveMenu());

        Game.Click("Quit");
        Game.Frames(30);
        Game.Click("Yes");
        // Quit is not requested at once: after 20 frames the transition is running and quit is
        // still false, and only after it has run its course is quit requested.
        Game.Frames(20);
        Assert.True(LoadTransition.transitioning);
        Assert.False(EngineHost.quitRequested);
        Game.Frames(200);
        Assert.True(EngineHost.quitRequested);
    }
}
