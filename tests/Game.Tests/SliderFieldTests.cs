/*
 * Drives the Controls settings page through the engine host and checks two behaviours. The first
 * is that the mouse sensitivity slider, its text field and InputManager stay in step, including on
 * bad input. The second is that moving the selection down the controls list scrolls the chosen row
 * into view. Both tests begin from TestData.Start, so each runs against a fresh player and data
 * folder.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static TestData;

[Collection("Engine")]
public class SliderFieldTests
{
    [Fact]
    public void ASliderShowsItsValueInItsFieldAndATypedNumberSetsTheSliderAndTheSetting()
    {
        string dir = TestData.Start();
        // Collects only lines starting with "Exception:", so the empty check at the end shows that
        // the empty, fractional, too-large and non-numeric entries were all handled without an
        // exception being logged.
        var log = LoggedExceptions();
        Open("Settings", "Controls");
        var slider = Game.Find("MouseSensitivity").GetComponent<Slider>();
        var field = Game.Find("MouseSensitivityField").GetComponent<InputField>();
        Assert.Equal(slider.value.ToString(), field.text);

        Assert.True(Game.Set("MouseSensitivity", "20"));
        Assert.Equal("20", field.text);
        Assert.True(Game.Set("MouseSensitivityField", "35"));
        Assert.Equal(35, slider.value);
        Assert.Equal(35, InputManager.cameraMouseSensitivity);
        // An empty entry is not applied: the field falls back to the slider's current value, 35.
        Assert.True(Game.Set("MouseSensitivityField", ""));
        Assert.Equal("35", field.text);
        // "20.6" lands as 21, so a typed fraction is rounded to the nearest whole number before it
        // reaches the slider.
        Assert.True(Game.Set("MouseSensitivityField", "20.6"));
        Assert.Equal(21, slider.value);
        // The test expects 80 to be cut back to 50, with the field then showing the value actually
        // kept.
        Assert.True(Game.Set("MouseSensitivityField", "80"));
        Assert.Equal("50", field.text);
        Assert.True(Game.Set("MouseSensitivityField", "abc"));
        Assert.Equal(50, slider.value);
        Assert.Equal("50", field.text);
        Assert.Empty(log);

        Assert.True(Game.Set("DeadZoneField", "0.25"));
        Assert.Equal(0.25f, InputManager.inputDeadZone);
        // Leaving the menu with Escape and waiting is what gets the Controls file written, so the
        // saved sensitivity can be read back from the fresh data folder.
        Game.Press(KeyCode.Escape);
        Game.Frames(30);
        Assert.Contains("\"cameraMouseSensitivity\": 50", TestData.Read(dir, "Controls"));
    }

    [Fact]
    public void MovingTheSelectionDownTheControlsListScrollsItIntoView()
    {
        TestData.Start();
        Open("Settings", "Controls");
        var list = (RectTransform)Game.Find("ControlsList").transform;
        // A position of 1 is the top of the list, and the Crouch row is not yet on screen.
        Assert.Equal(1, list.GetComponent<ScrollRect>().verticalNormalizedPosition);
        Assert.DoesNotContain("  Crouch\n", Game.Screen().Replace("\r", ""));
        for (int i = 0; i < 6; i++) Game.Press(KeyCode.S);
        Assert.Equal("Crouch Primary", EventSystem.current.currentSelectedGameObject.name);
        Game.Frames(60);
        Assert.True(list.GetComponent<ScrollRect>().verticalNormalizedPosition < 1);
        var view = new Vector3[4];
        var row = new Vector3[4];
        // World corners run bottom-left, top-left, top-right, bottom-right, so index 0 and 1 give
        // the bottom and top heights; both of the row's must fall inside the list's viewport.
        list.GetWorldCorners(view);
        ((RectTransform)EventSystem.current.currentSelectedGameObject.transform).GetWorldCorners(row);
        Assert.InRange(row[0].y, view[0].y, view[1].y);
        Assert.InRange(row[1].y, view[0].y, view[1].y);
        Assert.Contains("  Crouch\n", Game.Screen().Replace("\r", ""));
    }
}
