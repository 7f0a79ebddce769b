using UnityEngine;

/// <summary>
/// Rotates an object around the chosen axis at a given speed (degrees/second)
/// </summary>
public class SimpleRotate : MonoBehaviour
{
    /// <summary>
    /// Cached transform
    /// </summary>
    private Transform tr;
    /// <summary>
    /// Axis to rotate around, default up
    /// </summary>
    public Vector3 rotAxis = Vector3.up;
    /// <summary>
    /// speed in degrees/second, default 1 degree/second
    /// </summary>
    public float speed = 1f;
    /// <summary>
    /// space to rotate around
    /// </summary>
    public Space space = Space.Self;
    /// <summary>
    /// use a sine, with given timePeriod for period; 
    /// </summary>
    public float sinePeriod = 0;
    // cache the transform
    void Awake()
    {
        tr = transform;
    }

    // Run at fixed intervals
    void FixedUpdate()
    {
        // A zero or negative period means constant rotation.
        if (sinePeriod > 0.0f)
        {
            // The speed swings between -speed and +speed, so the object rocks back and forth;
            // sinePeriod acts as angular frequency, a larger value giving faster oscillation.
            tr.Rotate(rotAxis, Mathf.Sin(Time.timeSinceLevelLoad * sinePeriod) * speed * Time.fixedDeltaTime, space);
        }
        else
        {
            tr.Rotate(rotAxis, speed * Time.fixedDeltaTime, space);
        }
    }
}
