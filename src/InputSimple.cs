using UnityEngine;

// Enforced by Input Manager; does not contain
// any direct references to PInput, but relies on whatever
// gets set in the Input Manager. By keeping the calls in
// their own class, we make it easier to keep track of
// the Input Manager calls.
public class InputSimple : MonoBehaviour
{
    // Gets a Vector2 from the Horizontal and Vertical axes.
    public static Vector2 GetMoveInput()
    {
        // Raw axes skip input smoothing, so the dead zone and scaling below act on unfiltered
        // values.
        Vector2 ret = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));

        // Input below the dead zone is zeroed. Normalizing a zero vector gives zero, so this also
        // yields zero movement.
        if (ret.magnitude < InputManager.inputDeadZone) ret = Vector2.zero;
        // Rescales the magnitude so that inputMax counts as full input. For example, with inputMax
        // 0.8 a 0.4 push gives 0.5 and anything at or above 0.8 gives 1.
        return ret.normalized * (Mathf.Min(ret.magnitude, InputManager.inputMax) / InputManager.inputMax);
    }

    // Use jump button, held
    public static bool GetJumpButton()
    {
        return Input.GetButton("A Button");
    }

    // Use jump button, triggered
    public static bool GetJumpButtonDown()
    {
        return Input.GetButtonDown("A Button");
    }

    // Use dash button
    public static bool GetDashButtonDown()
    {
        return Input.GetButtonDown("X Button");
    }
    
    // Use grapple button
    public static bool GetGrappleButtonDown()
    {
        return Input.GetButtonDown("Right Bumper");
    }

    // Use spin button
    public static bool GetSpinButtonDown()
    {
        return Input.GetButtonDown("Y Button");
    }

    // Use flip button
    public static bool GetFlipButtonDown()
    {
        return Input.GetButtonDown("Flip");
    }

    // Use crouch button, held
    public static bool GetCrouchButton()
    {
        return Input.GetButton("B Button");
    }

    // Use crouch button, triggered
    public static bool GetCrouchButtonDown()
    {
        return Input.GetButtonDown("B Button");
    }

    // Use camera reset
    public static bool GetCamResetButtonDown()
    {
        return Input.GetButtonDown("Right Stick Button");
    }

    // Use interact button
    public static bool GetInteractButtonDown()
    {
        return Input.GetButtonDown("Interact");
    }

    // Use Mouse and Right Stick for camera rotation
    public static Vector2 GetCameraInput()
    {
        Vector2 mouse = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        // Stick values are scaled by the sensitivity and by 0.1 so they are roughly on the same
        // scale as mouse deltas before the two are compared.
        Vector2 stick = new Vector2(Input.GetAxis("Right Stick X"), Input.GetAxis("Right Stick Y")) * InputManager.cameraStickSensitivity * 0.1f;

        // Whichever device moved more this frame wins, so mouse and stick are never summed.
        if (stick.sqrMagnitude > mouse.sqrMagnitude)
        {
            return stick;
        }

        return mouse;
    }

    // Use Right Stick for camera rotation
    public static Vector2 GetCameraInputStick()
    {
        return new Vector2(Input.GetAxis("Right Stick X"), Input.GetAxis("Right Stick Y")) * InputManager.cameraStickSensitivity * 0.1f;
    }

    // Use Mouse for camera rotation
    public static Vector2 GetCameraInputMouse()
    {
        return new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
    }

    // Gets a float from the ScrollWheel axis.
    public static float GetCameraZoomInputMouse()
    {
        return Input.GetAxis("Mouse ScrollWheel");
    }

    // Use left and right trigger for camera zoom
    public static float GetCameraZoomInputGamepad()
    {
        return Input.GetAxis("Right Trigger") - Input.GetAxis("Left Trigger");
    }

    // Use right trigger for camera zoom in
    public static float GetCameraZoomInInputGamepad()
    {
        return Input.GetAxis("Right Trigger");
    }

    // Use left trigger for camera zoom out
    public static float GetCameraZoomOutInputGamepad()
    {
        return Input.GetAxis("Left Trigger");
    }

    /// <summary>
    /// Rotates a local input direction into world space relative to the camera's yaw only. Camera
    /// pitch is ignored, so the result stays horizontal.
    /// </summary>
    public static Vector3 CameraTransformInput(Vector3 dir)
    {
        // Without a main camera there is no frame to rotate into, so no movement is returned.
        if (Camera.main == null) return Vector3.zero;

        // LookRotation is degenerate if the camera looks straight up or down, because the
        // projected forward is then zero.
        Quaternion transInputRot = Quaternion.LookRotation(Vector3.ProjectOnPlane(Camera.main.transform.forward, Vector3.up), Vector3.up);
        return transInputRot * dir;
    }
}
