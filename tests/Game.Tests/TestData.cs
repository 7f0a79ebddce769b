using System;
using System.IO;
using UnityEngine;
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

    public static string Read(string dir, string file) => File.ReadAllText(Path.Combine(dir, file + ".razorlocks"));
}
