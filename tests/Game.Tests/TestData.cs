using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection { }

public static class TestData
{
    /// <summary>A fresh player with an empty data folder of its own.</summary>
    public static string FreshPlayer()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dir);
        EngineHost.Reset();
        Debug.output = Console.WriteLine;
        // A new process starts with the game's statics as declared.
        LoadTransition.transitioning = false;
        Loader.loading = false;
        MenuManager.returnToLevelSelect = false;
        ExceptionNotifier.notifications.Clear();
        return dir;
    }

    /// <summary>A fresh player started as the host starts it, its main menu faded in.</summary>
    public static string Start()
    {
        string dir = FreshPlayer();
        Game.Boot();
        Game.Frames(30);
        return dir;
    }

    /// <summary>A fresh player with the named scene loaded at once and its player risen in: the player.</summary>
    public static CharacterSimple Scene(string name)
    {
        FreshPlayer();
        Game.Boot();
        SceneManager.LoadScene(name);
        Game.Frames(100);
        return UnityEngine.Object.FindObjectOfType<PlayerManager>().GetPlayer();
    }

    /// <summary>The exceptions the game logs (Debug.LogException) from now until the next fresh player.</summary>
    public static List<string> LoggedExceptions()
    {
        var logged = new List<string>();
        Debug.output = line => { if (line.StartsWith("Exception:")) logged.Add(line); Console.WriteLine(line); };
        return logged;
    }

    /// <summary>Clicks the named UI object, then runs the frames.</summary>
    public static void Open(string button, int frames = 30)
    {
        Assert.True(Game.Click(button), button);
        Game.Frames(frames);
    }

    /// <summary>Clicks each named UI object in turn, 30 frames after each.</summary>
    public static void Open(params string[] buttons)
    {
        foreach (var b in buttons) Open(b);
    }

    /// <summary>Runs frames until the condition holds, at most max of them.</summary>
    public static bool Until(Func<bool> condition, int max = 300)
    {
        for (int i = 0; i < max && !condition(); i++) Game.Frames(1);
        return condition();
    }

    /// <summary>Holds the key until the condition holds (at most max frames), then lets it go.</summary>
    public static bool HoldUntil(KeyCode key, Func<bool> condition, int max = 300)
    {
        EngineHost.held.Add(key);
        bool reached = Until(condition, max);
        EngineHost.held.Clear();
        return reached;
    }

    public static string Read(string dir, string file) => File.ReadAllText(Path.Combine(dir, file + ".razorlocks"));
}
