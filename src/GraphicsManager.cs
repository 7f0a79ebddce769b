/*
 * Saves and restores graphics and camera settings as JSON under the name "Graphics". The settings
 * are applied to Unity's QualitySettings, to CameraManager's static camera values and to the
 * static npcDensity. Awake loads them at startup. If loading fails, defaultSettings is applied and
 * written straight back, so the next launch finds a readable file. Saving copies the live engine
 * state, not a stored object, so whatever QualitySettings holds at that moment is what gets
 * written. GraphicsSettings is the plain serializable record used in both directions.
 */
using UnityEngine;

[System.Serializable]
public class GraphicsSettings
{
    /// <summary>
    /// Declared explicitly because the parameterized constructor below would otherwise remove C#'s
    /// implicit parameterless one.
    /// </summary>
    public GraphicsSettings() { }

    /// <summary>
    /// Argument order must match the order CreateSaveSettings passes values in, since both sides
    /// are positional.
    /// </summary>
    public GraphicsSettings(int quality, int vs, int texture, AnisotropicFiltering af, int aa, ShadowQuality sq, ShadowResolution sr, float sd, float lb, float camFov, float camDist, float npcDens)
    {
        qualityLevel = quality;
        vsync = vs;
        // Feeds masterTextureLimit: 0 means full-resolution textures, 1 half, 2 quarter, and so
        // on.
        textureSize = texture;
        aniso = af;
        antialiasing = aa;
        shadowMode = sq;
        shadowRes = sr;
        shadowDist = sd;
        lodBias = lb;
        cameraFov = camFov;
        cameraDist = camDist;
        npcDensity = npcDens;
    }

    public int qualityLevel;

    public int vsync;

    public int textureSize;

    public AnisotropicFiltering aniso;

    public int antialiasing;

    public ShadowQuality shadowMode;

    public ShadowResolution shadowRes;

    public float shadowDist;

    public float lodBias;

    public float cameraFov;

    public float cameraDist;

    public float npcDensity;
}

public class GraphicsManager : MonoBehaviour
{
    private void Awake()
    {
        LoadSettings();
    }

    
    public void SaveSettings()
    {
        GraphicsSettings settings = CreateSaveSettings();

        SaveManager.SaveDataJson(settings, "Graphics", true);
    }

    public void LoadSettings()
    {
        bool fileNotFound = false;
        if (SaveManager.LoadDataJson(out GraphicsSettings settings, "Graphics", out fileNotFound))
        {
            LoadSettings(settings);
        }
        else
        {
            // A missing file is the normal first-run case, so the user is warned only when an
            // existing file failed to load.
            if (!fileNotFound)
            {
                ExceptionNotifier.Throw("Could not load Graphics settings, restored to defaults.");
            }

            LoadSettings(defaultSettings);
            SaveSettings();
        }
    }

    public void LoadSettings(GraphicsSettings settings)
    {
        // The quality level goes first because switching levels overwrites vSync, shadows and the
        // other individual values with that level's presets; the assignments after it then
        // override those presets.
        QualitySettings.SetQualityLevel(settings.qualityLevel, true);
        QualitySettings.vSyncCount = settings.vsync;
        QualitySettings.masterTextureLimit = settings.textureSize;
        
        QualitySettings.anisotropicFiltering = settings.aniso;
        QualitySettings.antiAliasing = settings.antialiasing;
        
        QualitySettings.shadows = settings.shadowMode;
        QualitySettings.shadowResolution = settings.shadowRes;
        QualitySettings.shadowDistance = settings.shadowDist;

        QualitySettings.lodBias = settings.lodBias;

        CameraManager.cameraFov = settings.cameraFov;
        CameraManager.cameraDistance = settings.cameraDist;

        // The field is static, so every GraphicsManager and every reader of
        // GraphicsManager.npcDensity sees this one value.
        npcDensity = settings.npcDensity;
    }

    public GraphicsSettings CreateSaveSettings()
    {
        return new GraphicsSettings(
            QualitySettings.GetQualityLevel(),
            QualitySettings.vSyncCount,
            QualitySettings.masterTextureLimit,
            QualitySettings.anisotropicFiltering,
            QualitySettings.antiAliasing,
            QualitySettings.shadows,
            QualitySettings.shadowResolution,
            QualitySettings.shadowDistance,
            QualitySettings.lodBias,
            CameraManager.cameraFov,
            CameraManager.cameraDistance,
            npcDensity);
    }

    /// <summary>
    /// Set in the inspector; applied and saved when the file is missing or unreadable.
    /// </summary>
    public GraphicsSettings defaultSettings;

    /// <summary>
    /// Keeps 1 until LoadSettings overwrites it from saved or default settings.
    /// </summary>
    public static float npcDensity = 1f;
}
