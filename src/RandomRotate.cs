using UnityEngine;

/// <summary>
/// Spins with a random start orientation around an axis that swings between two random axes.
/// </summary>
public class RandomRotate : MonoBehaviour
{
    private Transform tr;
    /// <summary>
    /// main rotation axis
    /// </summary>
    private Vector3 rotAxis = Vector3.up; // the main rotation axis for this thing
    /// <summary>
    /// secondary rotation axis (interpolates along with a sine over time)
    /// </summary>
    private Vector3 secondaryAxis = Vector3.up;

    [Tooltip("rotation speed")]
    public float rotSpeed = 1f; // speed to rotate in degrees per second
    [Tooltip("speed to rotate the rotation axis around")]
    public float axisRotSpeed = 1f; // speed to rotate around in degrees per second

    /// <summary>
    /// set initial rotation, store base rotation axis
    /// </summary>
    void Awake()
    {
        tr = transform;
        tr.rotation = UnityEngine.Random.rotation;
        // Rotating forward by a random rotation gives a uniformly random unit axis.
        rotAxis = UnityEngine.Random.rotation * Vector3.forward;
        // Because the swing weight comes from Mathf.Sin it runs from -1 to 1; Slerp clamps it to
        // 0, so for half of each period the object turns about rotAxis only.
        secondaryAxis = UnityEngine.Random.rotation * Vector3.forward;
    }

    // Update is called once per frame
    void Update()
    {
        // Interpolate axis, rotate
        transform.Rotate(Vector3.Slerp(rotAxis, 
            secondaryAxis, Mathf.Sin(Time.time * axisRotSpeed)) 
            * rotSpeed * Time.deltaTime);
    }
}
