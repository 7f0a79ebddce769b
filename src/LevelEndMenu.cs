using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Menu for level end that displays time.
/// </summary>
public class LevelEndMenu : Menu {

    // Level state manager to restart or quit level
    private LevelStateManager levelManager;

    public Text timeText;
    public GameObject newRecordText;

    // Called after object creation
    protected override void Awake()
    {
        base.Awake();

        // Get reference to main system
        levelManager = FindObjectOfType<LevelStateManager>();

        // Reset to default
        newRecordText.SetActive(false);
    }

    /// <summary>
    /// Update time text UI.
    /// </summary>
    protected override void OnActivationEnd()
    {
        base.OnActivationEnd();

        // Shows LevelTimer's total time; the new-record label follows CharacterInput.recordBeaten.
        timeText.text = F.TimeFormat(LevelTimer.totalTime);
        newRecordText.SetActive(CharacterInput.recordBeaten);

        if (levelManager != null)
        {
            // The level is paused once the menu has finished appearing.
            levelManager.Pause();
        }
    }

    public void RestartLevel()
    {
        if (levelManager != null)
        {
            levelManager.RestartLevelWithTransition();
        }
    }

    public void QuitLevel()
    {
        if (levelManager != null)
        {
            levelManager.ExitLevelWithTransition();
        }
    }

}
