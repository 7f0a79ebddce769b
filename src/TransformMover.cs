/*
 * Publishes its own transform's pose each FixedUpdate unless it is transitioning with alwaysUpdate
 * off.
 */
using UnityEngine;

public class TransformMover : CameraMover
{
    public bool alwaysUpdate = true;

    private Transform tr;

    private void Awake()
    {
        tr = transform;
    }

    void FixedUpdate()
    {
        if (!transitioning || alwaysUpdate)
        {
            position = tr.position;
            rotation = tr.rotation;
        }
    }
}
