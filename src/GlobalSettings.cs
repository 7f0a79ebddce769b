/*
 * Keeps the ghost toggle and per-level metadata in static fields, loads them in Awake under the
 * "Global" key, and saves them on each scene load while enabled. A missing file quietly falls back
 * to defaultSettings. A file that fails to load also shows a notice, and either way the defaults
 * are then saved. Static helpers find a level's entry by name and store its personal time record.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class GlobalSettings : MonoBehaviour
{
    //Handles remembering various outcomes from play and any other global settings saved/loaded
    public static bool ghostsOn = false;
    public static LevelMetadata[] levelData = new LevelMetadata[0];
    public GlobalSettingsSerialized defaultSettings;

    void Awake()
    {
        LoadSettings();
    }

    private void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable keeps a disabled or destroyed
        // instance from saving.
        SceneManager.sceneLoaded += SaveOnSceneLoad;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= SaveOnSceneLoad;
    }

    public void SaveSettings()
    {
        SaveManager.SaveDataJson(CreateSaveSettings(), "Global");
    }

    public static void SaveSettingsStatic()
    {
        // Saves only through the persistent instance; with none, nothing is written.
        GlobalSettings g = PersistentManager.GetPersistentComponent<GlobalSettings>();
        if (g != null)
        {
            SaveManager.SaveDataJson(g.CreateSaveSettings(), "Global");
        }
    }

    private void SaveOnSceneLoad(Scene scene, LoadSceneMode loadSceneMode)
    {
        SaveSettings();
    }

    public void LoadSettings()
    {
        GlobalSettingsSerialized newSettings;
        bool fileNotFound = false;
        if (SaveManager.LoadDataJson(out newSettings, "Global", out fileNotFound))
        {
            LoadSettings(newSettings);
        }
        else
        {
            if (!fileNotFound)
            {
                ExceptionNotifier.Throw("Could not load Global settings, restored to defaults.");
            }
            LoadSettings(defaultSettings);
            SaveSettings();
        }
    }

    public void LoadSettings(GlobalSettingsSerialized settings)
    {
        ghostsOn = settings.ghostsOn;
        // The array is stored by reference, and CreateSaveSettings hands the same array back out,
        // so edits to entries show up in both.
        levelData = settings.levelData;
    }

    public GlobalSettingsSerialized CreateSaveSettings()
    {
        var settings = new GlobalSettingsSerialized();
        settings.ghostsOn = ghostsOn;
        settings.levelData = levelData;
        return settings;
    }

    public static LevelMetadata GetLevelDataByName(string levelName)
    {
        // Linear search by name: the first match wins, and null means no entry has that name.
        for (int i = 0; i < levelData.Length; i++)
        {
            if (levelData[i].name == levelName)
            {
                return levelData[i];
            }
        }
        return null;
    }

    public static void UpdatePersonalTimeRecord(string levelName, float time)
    {
        LevelMetadata dataObj = GetLevelDataByName(levelName);
        if (dataObj != null)
        {
            // The time replaces the old record as given, with no comparison. Entries are reference
            // objects, so this edits the array element itself.
            dataObj.personalTimeRecord = time;
        }
        // The save runs even when no entry has that name.
        SaveSettingsStatic();
    }
}

[System.Serializable]
public class GlobalSettingsSerialized
{
    public bool ghostsOn;
    public LevelMetadata[] levelData;
}

[System.Serializable]
public class LevelMetadata
{
    public string name;
    public float personalTimeRecord;
}
