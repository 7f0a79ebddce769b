/*
 * Holds the game's input configuration: named single-value actions, named 2D actions, shared
 * device axes, and global preferences kept in static fields. Awake hands every action the manager
 * or the shared axes, then loads the saved "Controls" settings; if loading fails it falls back to
 * the defaults and writes them back. Rebinding runs as a coroutine that clears a binding slot and
 * polls each frame until a key or a trigger is pressed. The action classes below combine two
 * keyboard slots, two mouse slots and two gamepad or device slots into one value. Their serialized
 * counterparts carry only key and gamepad bindings for JSON storage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Any 2D vector shorter than this becomes zero in Convert2DInput. LoadSettings overwrites the
    /// value.
    /// </summary>
    public static float inputDeadZone = 0.1f;
    /// <summary>
    /// The magnitude treated as full deflection. For example, 0.45 rescales to 0.5.
    /// </summary>
    public static float inputMax = 0.9f; // from 0.0 - 1.0
    public static bool camForwardGrapple = false;
    public static bool camAutoRotateEnabled = false;
    public static float cameraMouseSensitivity = 15f;
    public static float cameraStickSensitivity = 20f;
    public static float cameraZoomSpeedMouse = 25f;
    public static float cameraZoomSpeedGamepad = 20f;
    public static bool cameraZoomScrollWheel = true;
    public static bool invertCameraX = false;
    public static bool invertCameraY = false;

    // -- variables loaded in after runtime preferences -- //
    public static KeyCode[] allKeys;

    /// <summary>
    /// Indexed by MouseInput value minus one, so the order must match the enum with None left out.
    /// </summary>
    public string[] mouseInputAxisNames;    // string versions, 
    /// <summary>
    /// Indexed by GamepadInput value minus one, so the order must match the enum with None left
    /// out.
    /// </summary>
    public string[] gamepadInputAxisNames;

    public enum MouseInput { None, MouseX, MouseY, LeftClick, RightClick, MiddleClick, ScrollWheel };
    public enum GamepadInput { None, GamepadA, GamepadB, GamepadX, GamepadY, RightBumper, LeftBumper, RightTrigger, LeftTrigger, LeftStickX, LeftStickY, RightStickX, RightStickY, DPadX, DPadY, LeftStickButton, RightStickButton, Start, Back};
    public enum Input2D { None, Mouse, LeftStick, RightStick, DPad};

    public MouseAxis2D mouseInput;
    public GamepadAxis2D leftStickInput;
    public GamepadAxis2D rightStickInput;
    public GamepadAxis2D dPadInput;
    public InputAction2D mouseMoveInput;                  // builtin universal move input axes
    public InputActionSimple mouseScrollWheelInput;

    /// <summary>
    /// These advance once per frame in Update. PollTriggers reads their ButtonDown during
    /// rebinding.
    /// </summary>
    public GamepadAxisButton rightTriggerButton;
    public GamepadAxisButton leftTriggerButton;

    [Header("Input Configuration")]
    [SerializeField] public InputActionClamped[] inputsClamped;
    [SerializeField] public InputAction2D[] inputs2D;
    [SerializeField] public InputSettings defaultSettings;

    void Awake()
    {
        // PollKey is static but reads this cache, so it depends on some InputManager having run
        // Awake.
        allKeys = (KeyCode[])System.Enum.GetValues(typeof(KeyCode));        // get the keycodes

        // initialize inputs
        for(int i = 0; i < inputsClamped.Length; i++)
            inputsClamped[i].Initialize(this);
        
        // The four shared axes are passed by reference to every 2D action, so all 2D actions read
        // the same device axes.
        mouseInput.Initialize(this);
        leftStickInput.Initialize(this);
        rightStickInput.Initialize(this);
        dPadInput.Initialize(this);

        for(int i = 0; i < inputs2D.Length; i++)
            inputs2D[i].Initialize(mouseInput, leftStickInput, rightStickInput, dPadInput);

        mouseMoveInput.Initialize(mouseInput, leftStickInput, rightStickInput, dPadInput);
        mouseScrollWheelInput.Initialize(this);

        rightTriggerButton.Initialize(this);
        leftTriggerButton.Initialize(this);

        // This runs last, so saved bindings overwrite the inspector values in actions that are
        // already initialized.
        LoadSettings();
    }

    void Update()
    {
        rightTriggerButton.Update();
        leftTriggerButton.Update();
    }

    public void ResetSettings()
    {
        // The defaults are written back right away, so the next launch loads them instead of the
        // old save.
        LoadSettings(defaultSettings);
        SaveSettings();
    }

    public InputSettings CreateSaveSettings()
    {
        // inputMax is not included, so it always keeps its value from code.
        return new InputSettings(inputsClamped, inputs2D, inputDeadZone, camForwardGrapple, camAutoRotateEnabled, cameraMouseSensitivity, cameraStickSensitivity, 
                                 cameraZoomSpeedMouse, cameraZoomSpeedGamepad, cameraZoomScrollWheel, invertCameraX, invertCameraY);
    }

    public void SaveSettings()
    {
        SaveManager.SaveDataJson(CreateSaveSettings(), "Controls", true);
    }

    public void LoadSettings()
    {
        InputSettings load;
        bool missing = false;

        // A failed load with missing set means no save exists yet, which is silent. A failed load
        // of an existing file notifies the user. In both cases the defaults are applied and saved.
        if(SaveManager.LoadDataJson(out load, "Controls", out missing))
        {
            LoadSettings(load);
        }
        else
        {
            if(!missing)
                ExceptionNotifier.Throw("Could not load Input settings, restored to defaults.");

            LoadSettings(defaultSettings);
            SaveSettings();
        }
    }

    public void LoadSettings(InputSettings settings)
    {
        // load input conditions
        for(int i = 0; i < Mathf.Min(inputsClamped.Length, settings.inputsClamped.Length); i++)
        {
            inputsClamped[i].Deserialize(settings.inputsClamped[i]);
            // Initialize runs again after each Deserialize so the mouse and gamepad slots have the
            // manager set.
            inputsClamped[i].Initialize(this);
        }

        for(int i = 0; i < Mathf.Min(inputs2D.Length, settings.inputs2D.Length); i++)
        {
            inputs2D[i].Deserialize(settings.inputs2D[i]);
            inputs2D[i].Initialize(mouseInput, leftStickInput, rightStickInput, dPadInput);
        }

        // load preferences
        inputDeadZone = settings.inputDeadZone;
        camForwardGrapple = settings.camForwardGrapple;
        camAutoRotateEnabled    = settings.camAutoRotateEnabled;
        cameraMouseSensitivity  = settings.cameraMouseSensitivity;
        cameraStickSensitivity  = settings.cameraStickSensitivity;
        cameraZoomSpeedMouse    = settings.cameraZoomSpeedMouse;
        cameraZoomSpeedGamepad  = settings.cameraZoomSpeedGamepad;
        cameraZoomScrollWheel   = settings.cameraZoomScrollWheel;
        invertCameraX           = settings.invertCameraX;
        invertCameraY           = settings.invertCameraY;
    }


    /// <summary>
    /// Setting keys clears the device selection for that slot, and SetPrimaryAction2D does the
    /// reverse, so each slot uses either keys or a device. An unknown name does nothing.
    /// </summary>
    public void SetPrimaryAction2DKeys(string name, KeyCode right, KeyCode left, KeyCode up, KeyCode down)
    {
        InputAction2D act = FindAction2D(name);
        if(act != null)
        {
            act.keyInput.xAxis.positive.input = right;
            act.keyInput.xAxis.negative.input = left;
            act.keyInput.yAxis.positive.input = up;
            act.keyInput.yAxis.negative.input = down;
            act.inputSelection = Input2D.None;
        }
    }

    public void SetSecondaryAction2DKeys(string name, KeyCode right, KeyCode left, KeyCode up, KeyCode down)
    {
        InputAction2D act = FindAction2D(name);
        if(act != null)
        {
            act.keyInput2.xAxis.positive.input = right;
            act.keyInput2.xAxis.negative.input = left;
            act.keyInput2.yAxis.positive.input = up;
            act.keyInput2.yAxis.negative.input = down;
            act.inputSelection2 = Input2D.None;
        }
    }

    public void SetPrimaryAction2D(string name, Input2D input)
    {
        InputAction2D act = FindAction2D(name);

        if(act != null)
        {
            act.inputSelection = input;
            act.keyInput.xAxis.positive.input = KeyCode.None;
            act.keyInput.xAxis.negative.input = KeyCode.None;
            act.keyInput.yAxis.positive.input = KeyCode.None;
            act.keyInput.yAxis.negative.input = KeyCode.None;
        }
    }

    public void SetSecondaryAction2D(string name, Input2D input)
    {
        InputAction2D act = FindAction2D(name);

        if(act != null)
        {
            act.inputSelection2 = input;
            act.keyInput2.xAxis.positive.input = KeyCode.None;
            act.keyInput2.xAxis.negative.input = KeyCode.None;
            act.keyInput2.yAxis.positive.input = KeyCode.None;
            act.keyInput2.yAxis.negative.input = KeyCode.None;
        }
    }

    public void PollPrimaryAction(string name, System.Action endCallback)
    {
        InputActionClamped act = FindAction(name);
        if(act != null)
        {
            // This cancels any rebinding already in progress, and its callback never runs. It also
            // stops every other coroutine on this component.
            StopAllCoroutines();
            StartCoroutine(SetActionClampedPrimary(act, endCallback));
        }
    }

    public void PollSecondaryAction(string name, System.Action endCallback)
    {
        InputActionClamped act = FindAction(name);
        if(act != null)
        {
            StopAllCoroutines();
            StartCoroutine(SetActionClampedSecondary(act, endCallback));
        }
    }


    /// <summary>
    /// A linear search that returns the first match or null. GetInputActionClamped behaves the same
    /// way.
    /// </summary>
    public InputActionClamped FindAction(string name)
    {
        for(int i = 0; i < inputsClamped.Length; i++)
        {
            if(inputsClamped[i].name == name)
                return inputsClamped[i];
        }

        return null;
    }

    public InputAction2D FindAction2D(string name)
    {
        for(int i = 0; i < inputs2D.Length; i++)
        {
            if(inputs2D[i].name == name)
                return inputs2D[i];
        }

        return null;
    }

    // -- Input assignment --
    IEnumerator SetActionClampedPrimary(InputActionClamped action, System.Action endCallback)
    {
        // The primary bindings are cleared at once, so the action has no primary binding until the
        // player presses something.
        action.keyInput.Reset();
        action.mouseInput.Reset();
        action.gamepadInput.Reset();

        bool set = false;

        while(!set)
        {
            KeyCode keyInput = PollKey();
            if(keyInput != KeyCode.None)
            {
                // Pressing Escape leaves the key slot unbound instead of binding Escape itself.
                action.keyInput.input = keyInput == KeyCode.Escape ? KeyCode.None : keyInput;
                set = true;
            }

            // Only the two triggers are detected as gamepad input. A key and a trigger pressed in
            // the same frame are both bound.
            GamepadInput gpInput = PollTriggers();
            if(gpInput != GamepadInput.None)
            {
                action.gamepadInput.input = gpInput;
                set = true;
            }

            // The coroutine polls once per frame. endCallback runs after the frame in which a
            // binding was set.
            yield return null;
        }

        endCallback();
    }

    IEnumerator SetActionClampedSecondary(InputActionClamped action, System.Action endCallback)
    {
        action.keyInput2.Reset();
        action.mouseInput2.Reset();
        action.gamepadInput2.Reset();

        bool set = false;

        while(!set)
        {
            KeyCode keyInput = PollKey();
            if(keyInput != KeyCode.None)
            {
                action.keyInput2.input = keyInput == KeyCode.Escape ? KeyCode.None : keyInput;
                set = true;
            }

            GamepadInput gpInput = PollTriggers();
            if(gpInput != GamepadInput.None)
            {
                action.gamepadInput2.input = gpInput;
                set = true;
            }

            yield return null;
        }

        endCallback();
    }
    
    public static KeyCode PollKey()
    {
        // Returns the first key, in enum order, that went down this frame.
        foreach(KeyCode kc in allKeys)
        {
            if(Input.GetKeyDown(kc))
                return kc;
        }

        return KeyCode.None;
    }

    GamepadInput PollTriggers()
    {
        if(rightTriggerButton.ButtonDown())
            return GamepadInput.RightTrigger;
        
        if(leftTriggerButton.ButtonDown())
            return GamepadInput.LeftTrigger;

        return GamepadInput.None;
    }

    public string GetMouseAxis(MouseInput mi)
    {
        if(mi == MouseInput.None)
            return "";

        // For example, MouseY has value 2, so it reads mouseInputAxisNames[1].
        return mouseInputAxisNames[(int)mi-1];
    }

    public string GetGamepadAxis(GamepadInput gi)
    {
        if(gi == GamepadInput.None)
            return "";

        return gamepadInputAxisNames[(int)gi-1];
    }

    public InputActionClamped GetInputActionClamped(string name)
    {
        for(int i = 0; i < inputsClamped.Length; i++)
        {
            if(inputsClamped[i].name == name)
                return inputsClamped[i];
        }
        return null;
    }

    public InputAction2D GetInputAction2D(string name)
    {
        for(int i = 0; i < inputs2D.Length; i++)
        {
            if(inputs2D[i].name == name)
                return inputs2D[i];
        }
        return null;
    }

    // -- input extensions --
    public static Vector2 Convert2DInput(float xInput, float yInput)
    {
        Vector2 input = new Vector2(xInput, yInput);

        // Input below the dead zone becomes the zero vector, and normalizing zero gives zero, so
        // the result is zero.
        if(input.magnitude < inputDeadZone)
            input = Vector2.zero;

        // With inputMax 0.9, (0.45, 0) has magnitude 0.45 and becomes (0.5, 0). (1, 1) has
        // magnitude 1.414, which caps at 0.9 and rescales to 1, giving (0.707, 0.707), so
        // diagonals never exceed unit length.
        return input.normalized * (Mathf.Min(input.magnitude, inputMax) / inputMax);
    }

    public static Vector3 CameraTransformInput(Vector3 dir)
    {
        if(Camera.main == null)
            return dir;

        // The camera forward is projected onto the ground plane, so camera pitch does not affect
        // direction.
        Quaternion camRot = Quaternion.LookRotation(Vector3.ProjectOnPlane(Camera.main.transform.forward, Vector3.up), Vector3.up);
        // For example, with the camera facing +x, the input (0, 0, 1) becomes (1, 0, 0).
        return camRot * dir;
    }
}


// ------ Structure ------- //

[System.Serializable]
public abstract class InputAction
{
    /// <summary>
    /// The key used by FindAction, GetInputActionClamped and the 2D lookups.
    /// </summary>
    public string name;

    public virtual void Initialize(InputManager im) {}
    public virtual FetchedInput GetInput(){ return new FetchedInput();} 
    public virtual bool GetInputDown(){ return false;} 
}

[System.Serializable]
public class InputActionClamped : InputAction
{
    public KeyboardInputType keyInput;
    public KeyboardInputType keyInput2;
    public MouseInputType mouseInput;
    public MouseInputType mouseInput2;
    public GamepadInputType gamepadInput;
    public GamepadInputType gamepadInput2;

    public InputActionClamped()
    {}

    /// <summary>
    /// The input objects must exist before Deserialize writes their input fields. They are not
    /// initialized, so their manager stays null until Initialize is called.
    /// </summary>
    public InputActionClamped(InputActionClampedSerialized serialized)
    {
        keyInput = new KeyboardInputType();
        keyInput2 = new KeyboardInputType();
        mouseInput = new MouseInputType();
        mouseInput2 = new MouseInputType();
        gamepadInput = new GamepadInputType();
        gamepadInput2 = new GamepadInputType();

        Deserialize(serialized);
    }

    public override void Initialize(InputManager im)
    {
        mouseInput.Initialize(im);
        mouseInput2.Initialize(im);
        gamepadInput.Initialize(im);
        gamepadInput2.Initialize(im);
    }

    public override FetchedInput GetInput()
    { // order: 0 - pk1, 1 - pk2, 2 - pm1, 3 - pm2, 4 - pg1, 5 - pg2
        // Key and gamepad values are clamped to 0..1, but mouse values are only floored at 0 and
        // so may exceed 1.
        float[] vals = new float[6];

        vals[0] = Mathf.Clamp01(keyInput.GetInput());
        vals[1] = Mathf.Clamp01(keyInput2.GetInput());
        vals[2] = Mathf.Max(0, mouseInput.GetInput());
        vals[3] = Mathf.Max(0, mouseInput2.GetInput());
        vals[4] = Mathf.Clamp01(gamepadInput.GetInput());
        vals[5] = Mathf.Clamp01(gamepadInput2.GetInput());

        return new FetchedInput(F.MaxAbs(vals));
    }

    public override bool GetInputDown()
    {
        // All six slots are read before the OR is taken, so every source is polled on every call.
        bool[] vals = new bool[6];

        vals[0] = keyInput.GetInputDown();
        vals[1] = keyInput2.GetInputDown();
        vals[2] = mouseInput.GetInputDown();
        vals[3] = mouseInput2.GetInputDown();
        vals[4] = gamepadInput.GetInputDown();
        vals[5] = gamepadInput2.GetInputDown();

        return vals[0] || vals[1] || vals[2] || vals[3] || vals[4] || vals[5];
    }


    public string ToStringPrimary()
    {
        // The display prefers the gamepad binding over the key binding. Mouse bindings are never
        // shown.
        if(gamepadInput.input != InputManager.GamepadInput.None)
            return gamepadInput.input.ToString();

        return keyInput.input.ToString();
    }

    public string ToStringSecondary()
    {
        if(gamepadInput2.input != InputManager.GamepadInput.None)
            return gamepadInput2.input.ToString();

        return keyInput2.input.ToString();
    }

    public InputActionClampedSerialized Serialize()
    {
        // Mouse bindings are not included, so they always keep their inspector values.
        return new InputActionClampedSerialized(name, keyInput, keyInput2, gamepadInput, gamepadInput2);
    }

    public void Deserialize(InputActionClampedSerialized serialized)
    {
        name = serialized.name;
        keyInput.input = serialized.keyInput;
        keyInput2.input = serialized.keyInput2;
        gamepadInput.input = serialized.gamepadInput;
        gamepadInput2.input = serialized.gamepadInput2;
    }
}

[System.Serializable] // needed for serializing/deserializing as json
public class InputActionClampedSerialized
{
    public string name;
    public KeyCode keyInput;
    public KeyCode keyInput2;
    public InputManager.GamepadInput gamepadInput;
    public InputManager.GamepadInput gamepadInput2;

    public InputActionClampedSerialized()
    {}

    public InputActionClampedSerialized(string s, KeyboardInputType ki, KeyboardInputType ki2, GamepadInputType gi, GamepadInputType gi2)
    {
        name = s;
        // Only the enum values are copied, not the input objects.
        keyInput = ki.input;
        keyInput2 = ki2.input;
        gamepadInput = gi.input;
        gamepadInput2 = gi2.input;
    }
}

[System.Serializable]
public class InputActionSimple : InputAction
{
    /// <summary>
    /// Each key slot is a positive/negative pair, so it yields -1, 0 or 1.
    /// </summary>
    public KeyAxis keyInput;
    public KeyAxis keyInput2;
    public MouseInputType mouseInput;
    public MouseInputType mouseInput2;
    public GamepadInputType gamepadInput;
    public GamepadInputType gamepadInput2;

    public override void Initialize(InputManager im)
    {
        mouseInput.Initialize(im);
        mouseInput2.Initialize(im);
        gamepadInput.Initialize(im);
        gamepadInput2.Initialize(im);
    }

    public override FetchedInput GetInput()
    { // order: 0 - pk1, 1 - pk2, 2 - pm1, 3 - pm2, 4 - pg1, 5 - pg2
        float[] vals = new float[6];

        // Unlike InputActionClamped, nothing is clamped here, so negative axis values survive.
        vals[0] = keyInput.GetInput();
        vals[1] = keyInput2.GetInput();
        vals[2] = mouseInput.GetInput();
        vals[3] = mouseInput2.GetInput();
        vals[4] = gamepadInput.GetInput();
        vals[5] = gamepadInput2.GetInput();

        return new FetchedInput(F.MaxAbs(vals));
    }
}

[System.Serializable]
public class InputAction2D
{
    public string name;
    public KeyAxis2D keyInput;
    public KeyAxis2D keyInput2;

    /// <summary>
    /// The device used by the primary slot. None means the primary key axes are used.
    /// </summary>
    public InputManager.Input2D inputSelection;
    public InputManager.Input2D inputSelection2;

    /// <summary>
    /// These are private and so not serialized. They stay null until Initialize runs, and until
    /// then GetInput returns key input only.
    /// </summary>
    private MouseAxis2D mouseInput;
    private GamepadAxis2D leftStickInput;
    private GamepadAxis2D rightStickInput;
    private GamepadAxis2D dPadInput;

    public InputAction2D()
    {}

    /// <summary>
    /// Only the keys and the mouse axis are created. The stick and D-pad fields stay null, so both
    /// special slots read zero until Initialize.
    /// </summary>
    public InputAction2D(InputAction2DSerialized serialized)
    {
        keyInput = new KeyAxis2D();
        keyInput2 = new KeyAxis2D();
        mouseInput = new MouseAxis2D();

        Deserialize(serialized);
    }

    public void Initialize(MouseAxis2D mouse, GamepadAxis2D leftStick, GamepadAxis2D rightStick, GamepadAxis2D dPad)
    {
        mouseInput = mouse;
        leftStickInput = leftStick;
        rightStickInput = rightStick;
        dPadInput = dPad;
    }

    public Vector2 GetInput()
    {
        return GetInput(1f, 1f);
    }
    
    public Vector2 GetInput(float mouseSensitivity, float stickSensitivity)
    {
        Vector2[] vals = new Vector2[4]; // 0 - primary keys, 1 - secondary keys, 2 - primary special, 3 - secondary special

        vals[0] = keyInput.GetInput();
        vals[1] = keyInput2.GetInput();

        // If any one of the four shared axes is missing, both special slots are zeroed.
        if(mouseInput == null || leftStickInput == null || rightStickInput == null || dPadInput == null)
        {
            vals[2] = Vector2.zero;
            vals[3] = Vector2.zero;
        }
        else
        {
            switch(inputSelection)
            {
            case InputManager.Input2D.None:
                vals[2] =  Vector2.zero;
                break;
            case InputManager.Input2D.Mouse:
                // Sensitivity scales the axis after its conversion. For example, mouse (0.2, 0)
                // with sensitivity 15 gives (3, 0).
                vals[2] = mouseInput.GetInput() * mouseSensitivity;
                break;
            case InputManager.Input2D.LeftStick:
                vals[2] = leftStickInput.GetInput() * stickSensitivity;
                break;
            case InputManager.Input2D.RightStick:
                vals[2] = rightStickInput.GetInput() * stickSensitivity;
                break;
            case InputManager.Input2D.DPad:
                vals[2] = dPadInput.GetInput() * stickSensitivity;
                break;
            }

            switch(inputSelection2)
            {
            case InputManager.Input2D.None:
                vals[3] =  Vector2.zero;
                break;
            case InputManager.Input2D.Mouse:
                vals[3] = mouseInput.GetInput() * mouseSensitivity;
                break;
            case InputManager.Input2D.LeftStick:
                vals[3] = leftStickInput.GetInput() * stickSensitivity;
                break;
            case InputManager.Input2D.RightStick:
                vals[3] = rightStickInput.GetInput() * stickSensitivity;
                break;
            case InputManager.Input2D.DPad:
                vals[3] = dPadInput.GetInput() * stickSensitivity;
                break;
            }
        }

        return F.MaxVector2(vals);
    }

    public string ToStringPrimary()
    {
        // A device selection takes priority; otherwise the primary key list is shown.
        if(inputSelection != InputManager.Input2D.None)
            return inputSelection.ToString();

        return keyInput.ToString();
    }

    public string ToStringSecondary()
    {
        if(inputSelection2 != InputManager.Input2D.None)
            return inputSelection2.ToString();

        return keyInput2.ToString();
    }

    public InputAction2DSerialized Serialize()
    {
        // Both key axes and both special selections are saved.
        return new InputAction2DSerialized(name, keyInput.xAxis.positive.input, keyInput.xAxis.negative.input,
                                           keyInput.yAxis.positive.input, keyInput.yAxis.negative.input,
                                           inputSelection, inputSelection2)
        {
            xPosKey2 = keyInput2.xAxis.positive.input, xNegKey2 = keyInput2.xAxis.negative.input,
            yPosKey2 = keyInput2.yAxis.positive.input, yNegKey2 = keyInput2.yAxis.negative.input
        };
    }

    public void Deserialize(InputAction2DSerialized serialized)
    {
        name = serialized.name;
        // Mirrors Serialize field for field, so a save and load round trip keeps both key sets and
        // both device selections.
        keyInput.xAxis.positive.input = serialized.xPosKey;
        keyInput.xAxis.negative.input = serialized.xNegKey;
        keyInput.yAxis.positive.input = serialized.yPosKey;
        keyInput.yAxis.negative.input = serialized.yNegKey;
        keyInput2.xAxis.positive.input = serialized.xPosKey2;
        keyInput2.xAxis.negative.input = serialized.xNegKey2;
        keyInput2.yAxis.positive.input = serialized.yPosKey2;
        keyInput2.yAxis.negative.input = serialized.yNegKey2;
        inputSelection = serialized.inputSelection;
        inputSelection2 = serialized.inputSelection2;
    }
}

[System.Serializable] // needed for serializing/deserializing as json
public class InputAction2DSerialized
{
    public string name;
    public KeyCode xPosKey;
    public KeyCode xNegKey;
    public KeyCode yPosKey;
    public KeyCode yNegKey;
    public KeyCode xPosKey2;
    public KeyCode xNegKey2;
    public KeyCode yPosKey2;
    public KeyCode yNegKey2;
    public InputManager.Input2D inputSelection;
    public InputManager.Input2D inputSelection2;

    public InputAction2DSerialized()
    {}

    public InputAction2DSerialized(string s, KeyCode xp, KeyCode xn, KeyCode yp, KeyCode yn, InputManager.Input2D ins, InputManager.Input2D ins2)
    {
        name = s;
        xPosKey = xp;
        xNegKey = xn;
        yPosKey = yp;
        yNegKey = yn;
        inputSelection = ins;
        inputSelection2 = ins2;
    }
}


// ------ Components -------------
[System.Serializable]
public class KeyAxis
{
    public KeyboardInputType positive;
    public KeyboardInputType negative;

    public KeyAxis()
    {
        positive = new KeyboardInputType();
        negative = new KeyboardInputType();
    }

    public float GetInput()
    {
        // Holding both keys gives 0; holding only the negative key gives -1.
        return positive.GetInput() - negative.GetInput();
    }

    public override string ToString()
    {
        // KeyAxis2D compares against this exact "None" string to detect an unbound axis.
        if(positive.input == KeyCode.None && negative.input == KeyCode.None)
            return "None";

        return positive.input.ToString() + ", " + negative.input.ToString();
    }
}

[System.Serializable]
public class KeyAxis2D
{
    public KeyAxis xAxis;
    public KeyAxis yAxis;

    public KeyAxis2D()
    {
        xAxis = new KeyAxis();
        yAxis = new KeyAxis();
    }

    public Vector2 GetInput()
    {
        // Holding right and up gives (1, 1), which Convert2DInput rescales to (0.707, 0.707).
        return InputManager.Convert2DInput(xAxis.GetInput(), yAxis.GetInput());
    }

    public override string ToString()
    {
        if(xAxis.ToString() == "None" && yAxis.ToString() == "None")
            return "None";

        return xAxis.ToString() + ", " + yAxis.ToString();
    }
}

[System.Serializable]
public class GamepadAxis2D
{
    public GamepadInputType xAxis;
    public GamepadInputType yAxis;

    public void Initialize(InputManager im)
    {
        xAxis.Initialize(im);
        yAxis.Initialize(im);
    }

    public Vector2 GetInput()
    {
        return InputManager.Convert2DInput(xAxis.GetInput(), yAxis.GetInput());
    }
}

[System.Serializable]
public class MouseAxis2D
{
    public MouseInputType xAxis;
    public MouseInputType yAxis;

    public MouseAxis2D()
    {
        xAxis = new MouseInputType();
        yAxis = new MouseInputType();
    }

    public void Initialize(InputManager im)
    {
        xAxis.Initialize(im);
        yAxis.Initialize(im);
    }

    public Vector2 GetInput()
    {
        // Mouse axes bypass Convert2DInput, so they get no dead zone and no magnitude cap.
        return new Vector2(xAxis.GetInput(), yAxis.GetInput());
    }
}

// -- Component types
[System.Serializable]
public abstract class InputType
{
    /// <summary>
    /// Set by Initialize and null until then.
    /// </summary>
    protected InputManager manager;

    public virtual void Initialize(InputManager im)
    {
        manager = im;
    }

    public virtual void Reset() {}

    public virtual float GetInput(){ return 0;}
    public virtual bool GetInputDown(){ return false;}
}

[System.Serializable]
public class KeyboardInputType:InputType
{
    public KeyCode input;

    public override void Reset(){
        input = KeyCode.None;
    }

    public override float GetInput()
    { 
        // An unbound slot never reads the keyboard.
        if(input == KeyCode.None)
            return 0;

        // A digital key gives only 0 or 1.
        return Input.GetKey(input) ? 1f : 0f;
    }

    public override bool GetInputDown()
    {
        if(input == KeyCode.None)
            return false;

        return Input.GetKeyDown(input);
    }
}
