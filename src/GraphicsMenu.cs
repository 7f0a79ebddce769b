/*
 * Drives the video settings menu. Awake fills every dropdown's options once, while Start and each
 * quality-level change copy the live Screen, QualitySettings, CameraManager and GraphicsManager
 * values into the controls. Each setter writes one control's value straight back. Dropdown indexes
 * map to settings by enum order, by a fixed label list, or by a power-of-two sample count for
 * anti-aliasing. Resolution and full-screen mode take effect together only through
 * ApplyResolution, Update tracks whether a dropdown has focus, and popping the menu saves through
 * GraphicsManager.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Menu for changing various video settings.
/// </summary>
public class GraphicsMenu : Menu {

    public Dropdown resDropdown;
    public Dropdown fullScreenDropdown;

    public Dropdown qualityDropdown;
    public Dropdown vsyncDropdown;
    public Dropdown textureDropdown;
    public Dropdown anisoDropdown;
    public Dropdown aliasDropdown;

    public Dropdown shadowModeDropdown;
    public Dropdown shadowResDropdown;
    public Slider shadowSlider;

    public Slider lodSlider;

    public Slider cameraFovSlider;
    public Slider cameraDistanceSlider;

    public Slider npcCountSlider;

    /// <summary>
    /// Options are built here rather than in Start so they exist before UpdateDropdowns selects
    /// indexes into them.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        resDropdown.ClearOptions();
        List<string> resolutions = new List<string>();
        // Option i corresponds to Screen.resolutions[i]; UpdateDropdowns and ApplyResolution both
        // rely on that index match.
        foreach(Resolution res in Screen.resolutions) {
            resolutions.Add(res.ToString());
        }
        resDropdown.AddOptions(resolutions);

        fullScreenDropdown.ClearOptions();
        // Enum dropdowns list values in Enum.GetValues order, which sorts by underlying value; the
        // int casts used when reading and writing these settings assume those values run 0, 1, 2
        // and so on.
        var fullscreenModes = (FullScreenMode[])System.Enum.GetValues(typeof(FullScreenMode));
        List<string> fullscreenOptions = new List<string>();
        foreach(FullScreenMode mode in fullscreenModes) {
            fullscreenOptions.Add(mode.ToString());
        }
        fullScreenDropdown.AddOptions(fullscreenOptions);

        qualityDropdown.ClearOptions();
        qualityDropdown.AddOptions(QualitySettings.names.ToList());

        vsyncDropdown.ClearOptions();
        // The index is used directly as QualitySettings.vSyncCount, so these three labels stand
        // for counts 0, 1 and 2.
        vsyncDropdown.AddOptions(new string[]{"Don't Sync", "Every V Blank", "Every Second V Blank"}.ToList());

        textureDropdown.ClearOptions();
        // The index is used as masterTextureLimit, so index 2 (Quarter) halves texture size twice.
        textureDropdown.AddOptions(new string[] { "Full", "Half", "Quarter", "Eighth" }.ToList());

        anisoDropdown.ClearOptions();
        var anisoQuality = (AnisotropicFiltering[])System.Enum.GetValues(typeof(AnisotropicFiltering));
        List<string> anisoOptions = new List<string>();
        foreach (AnisotropicFiltering aniso in anisoQuality) {
            anisoOptions.Add(aniso.ToString());
        }
        anisoDropdown.AddOptions(anisoOptions);

        aliasDropdown.ClearOptions();
        aliasDropdown.AddOptions(new string[] { "Disabled", "2x Multi Sampling", "4x Multi Sampling", "8x Multi Sampling" }.ToList());

        shadowModeDropdown.ClearOptions();
        var shadowModes = (ShadowQuality[])System.Enum.GetValues(typeof(ShadowQuality));
        List<string> shadowOptions = new List<string>();
        foreach (ShadowQuality mode in shadowModes) {
            shadowOptions.Add(mode.ToString());
        }
        shadowModeDropdown.AddOptions(shadowOptions);

        shadowResDropdown.ClearOptions();
        var shadowResolutions = (ShadowResolution[])System.Enum.GetValues(typeof(ShadowResolution));
        List<string> shadowResOptions = new List<string>();
        foreach (ShadowResolution res in shadowResolutions) {
            shadowResOptions.Add(res.ToString());
        }
        shadowResDropdown.AddOptions(shadowResOptions);
    }

    private void Start()
    {
        UpdateDropdowns();
    }

    /// <summary>
    /// Dropdowns are set with SetValueWithoutNotify so refreshing the display does not call the
    /// setters back; the sliders use value, which does raise their change event.
    /// </summary>
    private void UpdateDropdowns()
    {
        int resolution = 0;
        // When several entries share the current width and height, for example at different
        // refresh rates, the loop keeps the last one; with no match, index 0 is shown.
        for(int i = 0; i < Screen.resolutions.Length; i++) {
            Resolution res = Screen.resolutions[i];
            if(Mathf.Approximately(res.width, Screen.width) && Mathf.Approximately(res.height, Screen.height)) {
                resolution = i;
            }
        }
        resDropdown.SetValueWithoutNotify(resolution);
        fullScreenDropdown.SetValueWithoutNotify((int)Screen.fullScreenMode);

        vsyncDropdown.SetValueWithoutNotify(QualitySettings.vSyncCount);
        qualityDropdown.SetValueWithoutNotify(QualitySettings.GetQualityLevel());
        textureDropdown.SetValueWithoutNotify(QualitySettings.masterTextureLimit);
        anisoDropdown.SetValueWithoutNotify((int)QualitySettings.anisotropicFiltering);
        // Sample count (0, 2, 4, 8) to dropdown index (0, 1, 2, 3)
        aliasDropdown.SetValueWithoutNotify(QualitySettings.antiAliasing > 1 ? Mathf.RoundToInt(Mathf.Log(QualitySettings.antiAliasing, 2f)) : 0);

        shadowModeDropdown.SetValueWithoutNotify((int)QualitySettings.shadows);
        shadowResDropdown.SetValueWithoutNotify((int)QualitySettings.shadowResolution);
        shadowSlider.value = QualitySettings.shadowDistance;
        lodSlider.value = QualitySettings.lodBias;

        cameraFovSlider.value = CameraManager.cameraFov;
        cameraDistanceSlider.value = CameraManager.cameraDistance;

        npcCountSlider.value = GraphicsManager.npcDensity;
    }

    public void ApplyResolution()
    {
        // The dropdown index is clamped into the resolution list, so a stale index of 12 with ten
        // entries selects entry 9.
        Resolution res = Screen.resolutions[Mathf.Max(0, Mathf.Min(resDropdown.value, Screen.resolutions.Length - 1))];
        // The full-screen dropdown's index is cast back to FullScreenMode, so both dropdowns are
        // applied together in this one call.
        Screen.SetResolution(res.width, res.height, (FullScreenMode)fullScreenDropdown.value);
    }

    public void SetQualitySetting(int index)
    {
        // Passing true applies expensive changes too; the refresh afterwards is needed because a
        // new level replaces the vsync, texture, shadow and other values on display.
        QualitySettings.SetQualityLevel(index, true);
        UpdateDropdowns();
    }

    public void SetVSync(int index)
    {
        QualitySettings.vSyncCount = index;
    }

    public void SetTextureSize(int index)
    {
        QualitySettings.masterTextureLimit = index;
    }

    public void SetAnisoFiltering(int index)
    {
        QualitySettings.anisotropicFiltering = (AnisotropicFiltering)index;
    }

    public void SetAntiAliasing(int index)
    {
        // Dropdown index (0, 1, 2, 3) to sample count (0, 2, 4, 8)
        QualitySettings.antiAliasing = index > 0 ? 1 << index : 0;
    }

    public void SetShadowMode(int index)
    {
        QualitySettings.shadows = (ShadowQuality)index;
    }

    public void SetShadowResolution(int index)
    {
        QualitySettings.shadowResolution = (ShadowResolution)index;
    }

    public void SetShadowDistance(float val)
    {
        QualitySettings.shadowDistance = val;
    }

    public void SetLODBias(float val)
    {
        QualitySettings.lodBias = val;
    }

    /// <summary>
    /// These two setters write CameraManager statics and SetNpcDensity writes GraphicsManager; none
    /// touch QualitySettings, so a quality-level change leaves them unchanged.
    /// </summary>
    public void SetCameraFOV(float val)
    {
        CameraManager.cameraFov = val;
    }

    public void SetCameraDistance(float val)
    {
        CameraManager.cameraDistance = val;
    }

    public void SetNpcDensity(float val)
    {
        GraphicsManager.npcDensity = val;
    }

    /// <summary>
    /// dropdownOpen is recomputed each frame: it is true only while the group is interactable and
    /// F.GetFirstParentComponent returns a Dropdown for the selected object's transform, and false
    /// otherwise. When cGroup is null it keeps its last value.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (cGroup != null) {
            if (cGroup.interactable) {
                if (EventSystem.current.currentSelectedGameObject != null) {
                    dropdownOpen = F.GetFirstParentComponent<Dropdown>(EventSystem.current.currentSelectedGameObject.transform) != null;
                }
                else {
                    dropdownOpen = false;
                }
            }
            else {
                dropdownOpen = false;
            }
        }
    }

    public override void PopMenu()
    {
        // Values changed through the setters persist only through this save on closing;
        // base.PopMenu runs even without a GraphicsManager.
        var graphics = PersistentManager.GetPersistentComponent<GraphicsManager>();
        if (graphics != null)
        {
            graphics.SaveSettings();
        }

        base.PopMenu();
    }

}
