// The project's settings as Unity keeps them: scene list in build order, layer and tag names, and the
// Input Manager's axis table.
using System.Collections.Generic;
using UnityEngine;

public static class Project
{
    /// <summary>
    /// Lists the levels in build order. Setup registers MainMenu before them, so the scene indices
    /// are MainMenu 0, Level1 1, Hub 2.
    /// </summary>
    public static readonly string[] Levels = { "Level1", "Hub" };

    public static void Setup()
    {
        // Makes 32 slots, Unity's number of layers. The names are copied in from slot 0, so the
        // player layer is 8, enemy 9, loose part 10 and hidden 11, up to 15. Slots 3, 6, 7 and 16
        // to 31 stay null.
        string[] layers = new string[32];
        string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            LayerInfo.playerLayerName, LayerInfo.enemyLayerName, LayerInfo.loosePartLayerName, LayerInfo.hiddenLayerName,
            LayerInfo.postProcessingExludeConversationsLayerName, LayerInfo.conversationItemLayerName,
            LayerInfo.conversationParticipantLeftLayerName, LayerInfo.conversationParticipantRightLayerName };
        names.CopyTo(layers, 0);
        EngineHost.layerNames = layers;
        // Hidden geometry is solid only to the player's own queries (the reveal powerup adds its layer to them).
        EngineHost.ignoredLayerPairs.Clear();
        EngineHost.ignoredLayerPairs.Add((LayerInfo.playerLayer, LayerInfo.HiddenLayer));

        var axes = EngineHost.axes;
        axes.Clear();
        // Each helper writes into the shared axes table, so a later entry with the same name
        // replaces the earlier one.
        void Keys(string name, KeyCode[] pos, params KeyCode[] neg) => axes[name] = new InputAxis { positive = pos, negative = neg };
        void Mouse(string name, string axis) => axes[name] = new InputAxis { mouse = axis };
        KeyCode[] K(params KeyCode[] k) => k;

        Keys("Horizontal", K(KeyCode.RightArrow, KeyCode.D), KeyCode.LeftArrow, KeyCode.A);
        Keys("Vertical", K(KeyCode.UpArrow, KeyCode.W), KeyCode.DownArrow, KeyCode.S);
        Keys("Submit", K(KeyCode.Return, KeyCode.JoystickButton0));
        Keys("Cancel", K(KeyCode.Escape, KeyCode.JoystickButton1));
        // Escape drives both Cancel and Pause.
        Keys("Pause", K(KeyCode.Escape, KeyCode.JoystickButton7));
        Keys("Interact", K(KeyCode.E, KeyCode.JoystickButton2));
        Keys("Flip", K(KeyCode.F));
        Mouse("Mouse X", "Mouse X");
        Mouse("Mouse Y", "Mouse Y");
        Mouse("Mouse ScrollWheel", "Mouse ScrollWheel");
        Keys("Mouse Left", K(KeyCode.Mouse0));
        Keys("Mouse Right", K(KeyCode.Mouse1));
        Keys("Mouse Middle", K(KeyCode.Mouse2));
        // Gamepad: buttons by joystick button, sticks, triggers and d-pad as axes no key drives.
        string[] buttons = { "A Button", "B Button", "X Button", "Y Button", "Left Bumper", "Right Bumper", "Back Button", "Start Button", "Left Stick Button", "Right Stick Button" };
        // JoystickButton0 + i maps the A Button to button 0 through the Right Stick Button at 9.
        // Submit also uses button 0.
        for (int i = 0; i < buttons.Length; i++) Keys(buttons[i], K(KeyCode.JoystickButton0 + i));
        // The stick, trigger and d-pad axes read their values from EngineHost.mouseAxes under
        // their own names.
        foreach (var a in new[] { "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "Right Trigger", "Left Trigger", "DPad X", "DPad Y" })
            Mouse(a, a);

        EngineHost.scenes.Clear();
        EngineHost.RegisterScene("MainMenu", MainMenuScene.Build);
        // Each lambda captures its own loop variable, so only the scene named "Hub" is built with
        // the hub flag.
        foreach (var level in Levels) EngineHost.RegisterScene(level, () => LevelScene.Build(level == "Hub"));
    }

    public static readonly string[] MouseAxisNames = { "Mouse X", "Mouse Y", "Mouse Left", "Mouse Right", "Mouse Middle", "Mouse ScrollWheel" };
    /// <summary>
    /// The order here differs from the buttons table above; for example, Right Bumper comes before
    /// Left Bumper.
    /// </summary>
    public static readonly string[] GamepadAxisNames = { "A Button", "B Button", "X Button", "Y Button", "Right Bumper", "Left Bumper",
        "Right Trigger", "Left Trigger", "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "DPad X", "DPad Y",
        "Left Stick Button", "Right Stick Button", "Start Button", "Back Button" };
}
