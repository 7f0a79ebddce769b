/*
 * Saves a personal time record through GlobalSettings and reads it back from Global.razorlocks.
 * The test builds a GlobalSettings from a prefab whose default level data lists Level1, then
 * writes the record, wipes the static level data and reloads.
 */
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class GlobalSettingsTests
{
    [Fact]
    public void PersonalTimeRecordIsSavedToGlobalFileAndReadBack()
    {
        TestData.FreshPlayer();
        var prefab = EngineHost.Asset(() => new GameObject("Persistent", typeof(PersistentManager), typeof(GlobalSettings)));
        prefab.GetComponent<GlobalSettings>().defaultSettings.levelData = new[] { new LevelMetadata { name = "Level1" } };
        var globals = Object.Instantiate(prefab).GetComponent<GlobalSettings>();

        GlobalSettings.UpdatePersonalTimeRecord("Level1", 42.5f);

        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Global.razorlocks")));
        // Wiping the static level data makes the final assert depend on the file and not on the
        // copy in memory.
        GlobalSettings.levelData = new LevelMetadata[0];
        globals.LoadSettings();
        Assert.Equal(42.5f, GlobalSettings.GetLevelDataByName("Level1").personalTimeRecord);
    }
}
