/*
 * Keeps the SFX and music volumes as 0 to 1 values, pushes them to the mixer as decibels, and
 * saves or loads them under the "Audio" key. Start loads them, falling back to defaultSettings
 * when nothing usable is stored. Each frame Update pauses the audio listener while the level is
 * paused or the Steam overlay is up. It also drives the master volume from the load transition
 * progress.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public AudioMixer masterMixer;
    private float sfxVol = 1f;
    private float musicVol = .5f;
    public AudioSettings defaultSettings;

    bool paused = false;

    void Start()
    {
        LoadSettings();
    }

    /// <summary>
    /// Maps a linear level to decibels: 1 gives 0 dB and .5 gives about -6 dB. Zero or less is
    /// clamped to .0001, giving -80 dB, because Log10 of 0 is undefined.
    /// </summary>
    public static float CalculateVolume(float vol)
    {
        return Mathf.Log10(Mathf.Clamp(vol, .0001f, 1f)) * 20f;
    }

    public float GetSFXVolume()
    {
        return sfxVol;
    }

    public float GetMusicVolume()
    {
        return musicVol;
    }

    public void SetSFXVolume(float vol)
    {
        sfxVol = vol;
        // The value is kept even when there is no mixer, so CreateSaveSettings still returns it.
        if (masterMixer != null)
        {
            masterMixer.SetFloat("SFXVol", CalculateVolume(sfxVol));
        }
    }

    public void SetMusicVolume(float vol)
    {
        musicVol = vol;
        if (masterMixer != null)
        {
            masterMixer.SetFloat("MusicVol", CalculateVolume(musicVol));
        }
    }

    public void SaveSettings()
    {
        SaveManager.SaveDataJson(CreateSaveSettings(), "Audio");
    }

    public void LoadSettings()
    {
        AudioSettings newSettings;
        bool fileNotFound = false;
        if (SaveManager.LoadDataJson(out newSettings, "Audio", out fileNotFound))
        {
            LoadSettings(newSettings);
        }
        else
        {
            // A missing file is the normal first-run case, so only a file that failed to load gets
            // a notice; defaults are then saved back to replace the bad data.
            if (!fileNotFound)
            {
                ExceptionNotifier.Throw("Could not load Audio settings, restored to defaults.");
            }
            LoadSettings(defaultSettings);
            SaveSettings();
        }
    }

    public void LoadSettings(AudioSettings settings)
    {
        sfxVol = settings.sfxVolume;
        musicVol = settings.musicVolume;
        if (masterMixer != null)
        {
            masterMixer.SetFloat("SFXVol", CalculateVolume(sfxVol));
            masterMixer.SetFloat("MusicVol", CalculateVolume(musicVol));
        }
    }

    public AudioSettings CreateSaveSettings()
    {
        return new AudioSettings(sfxVol, musicVol);
    }

    void Update()
    {
        // The state is recomputed when the level pause flag differs from the cached state, or
        // while unpaused with the overlay open. Once the overlay closes, the cached true differs
        // from an unpaused level, so audio resumes.
        if (paused != LevelStateManager.paused || (!paused && SteamOverlay.OverlayActive))
        {
            paused = LevelStateManager.paused || SteamOverlay.OverlayActive;
            if (paused)
            {
                AudioListener.pause = true;
            }
            else
            {
                AudioListener.pause = false;
            }
        }

        // wasLoading keeps this running for one frame after loading ends, so the final transition
        // progress reaches the mixer.
        if (Loader.loading || wasLoading)
        {
            if (masterMixer != null)
            {
                masterMixer.SetFloat("MasterVol", CalculateVolume(LoadTransition.transitionProgress));
            }
        }

        wasLoading = Loader.loading;
    }

    bool wasLoading = false;
}

/// <summary>
/// Serialized form of the two volumes; its field defaults match AudioManager's.
/// </summary>
[System.Serializable]
public class AudioSettings
{
    public float sfxVolume = 1f;
    public float musicVolume = .5f;

    public AudioSettings()
    {

    }

    public AudioSettings(float sfx, float music)
    {
        sfxVolume = sfx;
        musicVolume = music;
    }
}
