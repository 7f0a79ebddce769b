using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Menu for selecting and playing a level.
/// </summary>
public class LevelSelectMenu : Menu {

    // Level state manager to load levels
    private LevelStateManager levelManager;

    public Toggle ghostToggle;

    private GameObject lastSelectedButton;

    public GameObject playButton;

    // Selected level
    private string selectedLevelName = "";

    // Personal record text and ghost
    public Text personalTimeRecordText;
    public Toggle personalTimeRecordToggle;

    // Ghost toggle group
    public ToggleGroup ghostToggles;

    // Called after object creation
    protected override void Awake()
    {
        base.Awake();

        // Get reference to main system
        levelManager = FindObjectOfType<LevelStateManager>();
    }

    /// <summary>
    /// Set ghost toggle from saved settings.
    /// </summary>
    private void Start()
    {
        ghostToggle.isOn = GlobalSettings.ghostsOn;
    }

    /// <summary>
    /// Save data to disk before popping it off the stack.
    /// </summary>
    public override void PopMenu()
    {
        var settings = PersistentManager.GetPersistentComponent<GlobalSettings>();
        if (settings != null)
        {
            settings.SaveSettings();
        }

        base.PopMenu();
    }

    public void SetGhostsOn(bool on)
    {
        GlobalSettings.ghostsOn = on;
    }

    /// <summary>
    /// Update level info when map button is selected.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // cGroup is used without a null check here.
        if(cGroup.interactable) {
            // Check currently selected options every frame
            GameObject selectedButton = EventSystem.current.currentSelectedGameObject;
            // Level info updates only when the selection changes to a new non-null object;
            // deselecting keeps the last shown info.
            if (selectedButton != lastSelectedButton && selectedButton != null) {
                LevelSelectButton levelSelect = selectedButton.GetComponent<LevelSelectButton>();
                if (levelSelect != null) {
                    UpdateLevelInfo(levelSelect.levelName);
                }
            }
            lastSelectedButton = selectedButton;
        }
    }

    /// <summary>
    /// Update time record and ghost info.
    /// </summary>
    /// <param name="levelName"></param>
    private void UpdateLevelInfo(string levelName)
    {
        selectedLevelName = levelName;

        // Show personal time record
        LevelMetadata data = GlobalSettings.GetLevelDataByName(selectedLevelName);
        if (data != null) {
            // Format text in minutes and seconds, or set to default text
            personalTimeRecordText.text = data.personalTimeRecord > 0f ? F.TimeFormat(data.personalTimeRecord) : "--:--.--";
            personalTimeRecordToggle.interactable = data.personalTimeRecord > 0f;
        }
        else {
            personalTimeRecordText.text = "--:--.--";
            personalTimeRecordToggle.interactable = false;
        }
    }

    public void SelectPlayButton()
    {
        EventSystem.current.SetSelectedGameObject(playButton);
    }

    public void PlayLevel()
    {
        var toggles = ghostToggles.ActiveToggles().ToArray();
        // Cleared first so no ghost loads unless the personal toggle is on and a record exists.
        GhostPlayer.ghostLoadPath = "";
        for(int i = 0; i < toggles.Length; i++) {
            // Matched by object name, so the toggle must be named "PersonalToggle".
            if (personalTimeRecordToggle.interactable && toggles[i].transform.name == "PersonalToggle") {
                GhostPlayer.ghostLoadPath = selectedLevelName + "/PersonalGhost";
            }

        }


        if (levelManager != null)
        {
            // Set before loading so leaving the level returns to level select.
            MenuManager.returnToLevelSelect = true;
            levelManager.LoadLevelWithTransition(selectedLevelName);
        }
    }

}
