/*
 * Fills the mover pose from optional callbacks each FixedUpdate; during a transition it freezes
 * only when alwaysUpdate is false.
 */
using UnityEngine;

public class FunctionMover : CameraMover
{
    public bool alwaysUpdate = true;

    public System.Func<Vector3> posFunc;
    public System.Func<Quaternion> rotFunc;

    void FixedUpdate()
    {
        if(!transitioning || alwaysUpdate)
        {
            if(posFunc != null) position = posFunc();
            if(rotFunc != null) rotation = rotFunc();
        }
    }
}
