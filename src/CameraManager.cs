/*
 * Holds the camera field of view and follow distance as static values shared by every caller. Each
 * assignment, even of an unchanged value, invokes the matching event with the new value.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    private static float _camFov = 80f;
    public static float cameraFov
    {
        get { return _camFov; }
        set
        {
            _camFov = value;
            UpdateCameraFOV.Invoke(_camFov);
        }
    }
    public static Events.SingleFloat UpdateCameraFOV = new Events.SingleFloat();
    
    private static float _camDist = 6f;
    public static float cameraDistance
    {
        get { return _camDist; }
        set
        {
            _camDist = value;
            UpdateCameraDistance.Invoke(_camDist);
        }
    }
    public static Events.SingleFloat UpdateCameraDistance = new Events.SingleFloat();
}
