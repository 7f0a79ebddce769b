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
        return dir;
    }
}
