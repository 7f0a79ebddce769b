using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Audio Menu (has audiomixer hooks)
/// </summary>
public class AudioMenu : Menu
{
    /// <summary>
    /// May be null when the menu is used without the persistent manager; every use checks it.
    /// </summary>
    private AudioManager audioManager; // audiomanager, for setting back player1 settings, if applicable

    /// <summary>
    /// sliders
    /// </summary>
    public Slider sfxVolSlider, musicVolSlider;

    /// <summary>
    /// transform blocks for audio settings
    /// </summary>
    public Transform sfxSettingsHolder, musicSettingsHolder; // accessor for sfx volume, music volume

    public AudioSource sfxPreview, musicPreview; // audio previews for settings

    /// <summary>
    /// Set audio volumes to slider defaults
    /// </summary>
    void Start()
    {
        audioManager = PersistentManager.GetPersistentComponent<AudioManager>();
        if (audioManager != null)
        {
            // Assigning a slider value may fire its value-changed callbacks, which can call
            // SetSFXVolume or SetMusicVolume.
            sfxVolSlider.value = audioManager.GetSFXVolume();
            musicVolSlider.value = audioManager.GetMusicVolume();
        }
        // Lets the previews play while AudioListener is paused, e.g. in a pause menu.
        sfxPreview.ignoreListenerPause = true;
        musicPreview.ignoreListenerPause = true;
    }

    /// <summary>
    /// if a setting underneath music settings is shownn, the music preview 
    /// is shown on loop
    /// </summary>
    protected override void Update()
    {
        base.Update();
        // cGroup is checked for null before each use.
        if (cGroup == null)
        {
            // do nothing
        }
        else if (cGroup.interactable)
        {
            // display loop playing if things are turned on
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                // check if the settings the player is considering are in music
                if (EventSystem.current.currentSelectedGameObject.transform.IsChildOf(musicSettingsHolder))
                {
                    if (!musicPreview.isPlaying)
                    {
                        musicPreview.Play(); // start playing
                    }
                }
                // not considering music, disable audio
                else if (musicPreview.isPlaying)
                {
                    musicPreview.Stop();
                }
            }
            // not considering anything do nothing 
            else if (musicPreview.isPlaying)
            {
                musicPreview.Stop();
            }
        }
        // menu is closed, disable
        else
        {
            if (musicPreview.isPlaying)
            {
                musicPreview.Stop();
            }
        }
    }

    /// <summary>
    /// get the audio manager
    /// </summary>
    protected override void OnActivationEnd()
    {
        // The manager is fetched again here, since it may not have existed at Start.
        base.OnActivationEnd();
        // may be null because if we use this menu independently, not necessarily through the
        // persistent manager, it means the audioManager may not exist yet. Hence a second check
        audioManager = PersistentManager.GetPersistentComponent<AudioManager>();
    }

    /// <summary>
    /// overriding pop menu to save the volume settings
    /// </summary>
    public override void PopMenu()
    {
        // set if applicable
        if (audioManager != null)
        {
            // Saved before the base pop so the settings persist when the menu closes.
            audioManager.SaveSettings();
        }
        base.PopMenu();
    }

    /// <summary>
    /// set volume of sfx; plays a preview sound if the menu is active and none is playing
    /// </summary>
    /// <param name="vol">value of slider</param>
    public void SetSFXVolume(float vol)
    {
        if (audioManager != null)
        {
            audioManager.SetSFXVolume(vol);
        }
        // make sure this has a preview sound
        if (cGroup != null)
        {
            // The interactable check keeps the preview from playing while the slider is set during
            // Start.
            if (cGroup.interactable && !sfxPreview.isPlaying)
            {
                sfxPreview.Play(); // play preview sound
            }
        }
    }

    /// <summary>
    /// set volume of music 
    /// </summary>
    /// <param name="vol">slider value</param>
    public void SetMusicVolume(float vol)
    {
        if (audioManager != null)
        {
            audioManager.SetMusicVolume(vol);
        }
    }
}
