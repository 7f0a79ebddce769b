/*
 * Keeps this object ahead of its parent along the parent's smoothed velocity, which is estimated
 * each frame from the change in position over deltaTime.
 */
using UnityEngine;

public class CameraParticles : MonoBehaviour
{
    private Transform tr;
    private Transform parent;

    private Vector3 prevPos;
    private Vector3 velocity = Vector3.zero;
    public float speedScale = 1;
    public float smoothRate = 1;

    void Awake()
    {
        tr = transform;
        parent = tr.parent;
        if (parent != null) prevPos = parent.position;
    }

    // Update is called once per frame
    void Update()
    {
        if (parent == null) return;

        // Velocity eases toward this frame's measured velocity at smoothRate per second. The Max
        // keeps a zero deltaTime from being used as a divisor.
        velocity = Vector3.Lerp(velocity, (parent.position - prevPos) / Mathf.Max(Time.deltaTime, 0.00001f), smoothRate * Time.deltaTime);
        prevPos = parent.position;
        tr.position = parent.position + velocity * speedScale;
    }
}
