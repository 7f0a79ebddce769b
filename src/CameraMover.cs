/*
 * Base for camera sources: holds the pose a CameraController reads, plus its transitioning flag.
 */
using UnityEngine;

public class CameraMover : MonoBehaviour
{
    [System.NonSerialized] public bool transitioning = false;
    [System.NonSerialized] public Vector3 position = Vector3.zero;
    [System.NonSerialized] public Quaternion rotation = Quaternion.identity;
}
