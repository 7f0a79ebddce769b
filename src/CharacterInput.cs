/*
 * Turns device input into camera-relative movement and button states for one character, and can
 * record a run as a replayable stream. Each query reads a named action from the persistent
 * InputManager if Awake found one, and otherwise falls back to InputSimple. While recording, the
 * button-down queries append timestamped press events to the InputStream, and FixedUpdate appends
 * one sample per physics step of rigidbody state, held inputs and dash state. StartRecording
 * clears the stream and sets the time base. StopRecording stores the duration, compares it to the
 * level's personal record and saves the stream as a ghost when the record is beaten.
 */
using UnityEngine;

public class CharacterInput : MonoBehaviour
{
    /// <summary>
    /// Static and shared by every instance. StopRecording resets it to false on each stop and sets
    /// it to true only when the run beats the stored personal record, or when no record exists yet.
    /// </summary>
    public static bool recordBeaten = false;

    protected Rigidbody rb;
    [System.NonSerialized]
    public CharacterSimple cs;  // characterSimple being used by this class

    private InputManager im;
    private InputAction2D moveAction;
    private InputAction jumpAction;
    private InputAction dashAction;
    private InputAction grappleAction;
    private InputAction spinAction;
    private InputAction crouchAction;

    private bool recording = false;
    private float recordStartTime = 0;
    public InputStream stream;

    /// <summary>
    /// Seconds since StartRecording. For example, if recording began at 12.0 s and the query comes
    /// at 15.5 s, the result is 3.5. The time base is timeSinceLevelLoad, so it restarts whenever a
    /// level loads.
    /// </summary>
    private float currentRecordTime{ get { return Time.timeSinceLevelLoad - recordStartTime; } }

    protected virtual void Awake()
    {
        rb = GetComponent<Rigidbody>();
        cs = GetComponent<CharacterSimple>();

        im = PersistentManager.GetPersistentComponent<InputManager>();
        ConnectActions();

        // A stream assigned in the inspector is kept as is. Only a newly created stream gets the
        // compression amount of 10.
        if(stream == null)
        {
            stream = ScriptableObject.CreateInstance<InputStream>();
            stream.compressionAmount = 10;
        }
    }

    private void ConnectActions(){
        // Without an InputManager every action field stays null, so every getter falls back to
        // InputSimple.
        if(im == null)
            return;

        moveAction   = im.GetInputAction2D("Move");
        jumpAction   = im.GetInputActionClamped("Jump");
        dashAction   = im.GetInputActionClamped("Dash");
        grappleAction = im.GetInputActionClamped("Grapple");
        spinAction   = im.GetInputActionClamped("Spin");
        crouchAction = im.GetInputActionClamped("Crouch");
    }

    public virtual Vector3 GetMoveInput()
    {
        Vector3 move = moveAction == null ? InputSimple.GetMoveInput() : moveAction.GetInput(); // xz input where move vector = (x, 0, z)
        move = InputManager.CameraTransformInput(new Vector3(move.x, 0, move.y)); // transform to camera view

        return move.Flatten();
    }

    public virtual bool GetJumpButton()
    {
        return jumpAction == null ? InputSimple.GetJumpButton() : jumpAction.GetInput().boolValue;
    }

    public virtual bool GetJumpButtonDown()
    {
        // The pause check comes before the action is read, so a press during pause is neither
        // reported nor recorded.
        if(LevelStateManager.paused)
            return false;

        bool ret = jumpAction == null ? InputSimple.GetJumpButtonDown() : jumpAction.GetInputDown();

        // A press is recorded only when some caller invokes this method in that frame and it
        // returns true. Presses that nobody polls never reach the stream.
        if(recording && ret)
            stream.pressEvents.Add(new InputStream.InputPressEvent(InputStream.PressedInput.Jump, currentRecordTime));

        return ret;
    }

    public virtual bool GetDashButtonDown() 
    {
        if(LevelStateManager.paused)
            return false;

        bool ret = dashAction == null ? InputSimple.GetDashButtonDown() : dashAction.GetInputDown();

        if(recording && ret)
            stream.pressEvents.Add(new InputStream.InputPressEvent(InputStream.PressedInput.Dash, currentRecordTime));
        
        return ret;
    }

    public virtual bool GetDashState()
    {
        // This base version always reports false. FixedUpdate records dash state from
        // CharacterSimple, not from this method.
        return false;
    }

    public virtual bool GetGrappleButtonDown()
    {
        // The recorded grapple event then carries a zero direction.
        return GetGrappleButtonDown(Vector3.zero);
    }

    public virtual bool GetGrappleButtonDown(Vector3 grappleDir)
    {
        if(LevelStateManager.paused)
            return false;

        bool ret = grappleAction == null ? InputSimple.GetGrappleButtonDown() : grappleAction.GetInputDown();

        if(recording && ret)
            stream.pressEvents.Add(new InputStream.InputPressEvent(InputStream.PressedInput.Grapple, currentRecordTime, grappleDir));

        return ret;
    }

    public virtual Vector3 GetGrappleDir()
    {
        return Vector3.zero;
    }

    public virtual bool GetSpinButtonDown()
    {
        if(LevelStateManager.paused)
            return false;

        bool ret = spinAction == null ? InputSimple.GetSpinButtonDown() : spinAction.GetInputDown();

        if(recording && ret)
            stream.pressEvents.Add(new InputStream.InputPressEvent(InputStream.PressedInput.Spin, currentRecordTime));
        
        return ret;
    }

    public virtual bool GetCrouchButton()
    {
        return crouchAction == null ? InputSimple.GetCrouchButton() : crouchAction.GetInput().boolValue;
    }

    public virtual bool GetCrouchButtonDown()
    {
        if(LevelStateManager.paused)
            return false;

        bool ret = crouchAction == null ? InputSimple.GetCrouchButtonDown() : crouchAction.GetInputDown();

        if(recording && ret)
            stream.pressEvents.Add(new InputStream.InputPressEvent(InputStream.PressedInput.Crouch, currentRecordTime));

        return ret;
    }


    // ---- Recording functions ----
    public void StartRecording()
    {
        // A second call while already recording is ignored, so it neither moves the time base nor
        // wipes the samples collected so far.
        if(recording == false && stream != null)
        {
            recording = true;

            recordStartTime = Time.timeSinceLevelLoad;
            stream.Clear();
        }
    }

    protected virtual void FixedUpdate()
    {
        // One sample is added per physics step to each list, so all the per-step lists stay the
        // same length, and a sample's index times the fixed timestep gives its time.
        if(recording)
        {
            stream.positions.Add(rb.position);
            stream.rotations.Add(rb.rotation * Vector3.forward);
            stream.velocities.Add(rb.velocity);

            // This repeats the camera transform from GetMoveInput but leaves out the Flatten step.
            // Unlike the button-down getters, it has no pause check, so sampling continues during
            // pause.
            Vector3 move = moveAction == null ? InputSimple.GetMoveInput() : moveAction.GetInput();
            move = InputManager.CameraTransformInput(new Vector3(move.x, 0, move.y));

            stream.moveInputs.Add(move);
            stream.jumpInputs.Add(jumpAction == null ? InputSimple.GetJumpButton() : jumpAction.GetInput().boolValue);
            stream.crouchInputs.Add(crouchAction == null ? InputSimple.GetCrouchButton() : crouchAction.GetInput().boolValue);
            // Dash state is read from CharacterSimple, not from this class's GetDashState.
            stream.dashStates.Add(cs.GetDashState());
        }
    }

    public void StopRecording()
    {
        if(recording && stream != null)
        {
            recording = false;

            // The duration comes from LevelTimer.totalTime, not from currentRecordTime.
            stream.timeDuration = LevelTimer.totalTime;
            stream.isRival = cs.doubleLocks;

            // Beating the ghost only writes a log line; nothing else depends on it.
            if(stream.timeDuration < GhostPlayer.ghostTime && GlobalSettings.ghostsOn)
                Debug.Log("Ghost was beaten");

            // The flag is cleared before the check so a true value from an earlier run does not
            // carry over.
            recordBeaten = false;
            
            LevelMetadata metadata = GlobalSettings.GetLevelDataByName(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            
            if(metadata != null)
            {
                // A record of zero or less counts as no record. For example, with a record of 0, a
                // run of 42.3 is saved; with a record of 40, a run of 42.3 is not.
                if(stream.timeDuration < metadata.personalTimeRecord || metadata.personalTimeRecord <= 0)
                {
                    Debug.Log("Personal time beaten");
                    recordBeaten = true;
                    GhostPlayer.SaveGhost(stream);
                    GlobalSettings.UpdatePersonalTimeRecord(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, stream.timeDuration);
                }
            }
        }
    }
}
