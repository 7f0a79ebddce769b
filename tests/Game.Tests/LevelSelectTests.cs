/*
 * Checks level select. A record of 125.5 s is saved before the menu opens and shows for Level1 as
 * 02:05.50, with the personal toggle usable. Hub, which has no record, shows dashes and disables
 * the toggle. PlayLevel runs the load transition while MainMenu is still active, and quitting from
 * the pause menu returns to level select.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestData;

[Collection("Engine")]
public class LevelSelectTests
{
    [Fact]
    public void SelectedLevelShowsItsRecordAndPlayGoesThroughTheTransitionAndBack()
    {
        TestData.Start();
        GlobalSettings.UpdatePersonalTimeRecord("Level1", 125.5f);
        Open("Play");
        var personal = Game.Find("PersonalToggle").GetComponent<Toggle>();

        Open("Hub");
        Assert.Contains("--:--.--", Game.Screen());
        Assert.False(personal.interactable);

        Open("Level1");
        Assert.Contains("02:05.50", Game.Screen());
        Assert.True(personal.interactable);

        Open("PlayLevel", 10);
        // Ten frames after PlayLevel the transition is still running and the old scene is still
        // active.
        Assert.True(LoadTransition.transitioning);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Game.Frames(200);
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);

        Game.Press(KeyCode.Escape);
        Game.Frames(30);
        Open("QuitLevel");
        Open("Yes", 300);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.IsType<LevelSelectMenu>(Object.FindObjectOfType<MenuManager>().GetActiveMenu());
    }
}
