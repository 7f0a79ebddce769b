using UnityEngine;

/// <summary>
/// Moves object based on time and offset, using the sine function
/// Note: meant for moving platforms (player sticks to platform)
/// </summary>
[RequireComponent(typeof(MovingPlatform))]
public class SimpleMove : MonoBehaviour
{
    /// <summary>
    /// The path is replayed from the start position every step and never accumulated.
    /// </summary>
    private Transform tr;
    private Vector3 start = Vector3.zero;

    /// <summary>
    /// whether to circle from the starting point to movePath on top, and circleSidePath on the side
    /// </summary>
    public bool circleMove = false;
    /// <summary>
    /// add half the motion in one direction, then move back
    /// </summary>
    public bool startAtCenter;
    /// <summary>
    /// path to move on for a linear sine wave
    /// </summary>
    public Vector3 movePath = Vector3.zero;
    /// <summary>
    /// paths to move on for a cirular function (path and sidePath)
    /// </summary>
    public Vector3 circleSidePath = Vector3.zero;
    /// <summary>
    /// speed of the sine wave
    /// </summary>
    public float speed = 1f;
    /// <summary>
    /// time offset for the sine wave
    /// </summary>
    public float offset = 0f;

    /// <summary>
    /// cache transform, store position
    /// </summary>
    void Awake()
    {
        // The start is recorded once, so moving the object afterwards does not shift its path.
        tr = transform;
        start = tr.position;
    }

    /// <summary>
    /// update movement of the platform, based on time
    /// </summary>
    void FixedUpdate()
    {
        if (circleMove)
        {
            // Sine on movePath and cosine on circleSidePath trace an ellipse centred on start; at
            // time zero the object sits at start + circleSidePath.
            tr.position = start + 
                          movePath * Mathf.Sin(Time.time * speed + offset) + 
                          circleSidePath * Mathf.Cos(Time.time * speed + offset);
        }
        else
        {
            if (startAtCenter)
            {
                // Swings from -movePath to +movePath around the start.
                tr.position = start + movePath * Mathf.Sin(Time.time * speed + offset);
            }
            else
            {
                // Shifted sine stays between start and start + movePath, e.g. at the peak of the
                // sine it is the full movePath.
                tr.position = start + movePath * 0.5f * (1f + Mathf.Sin(Time.time * speed + offset));
            }
        }
    }

    /// <summary>
    /// draw movement path
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!circleMove)
        {
            Gizmos.color = Color.red;
            // Only the linear case is drawn, and from the live position, so during play the line
            // moves along with the object.
            Gizmos.DrawLine(transform.position, transform.position + movePath);
        }
    }
}
