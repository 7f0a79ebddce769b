/*
 * Turns every Checkpoint's collider on while the ModeManager on this object is in MainGameplay
 * mode and off in any other mode. Checkpoints are gathered once in Awake.
 */
using UnityEngine;

public class CheckpointManager : MonoBehaviour
{
    private ModeManager mm;
    private Checkpoint[] checkpoints;

    private void Awake()
    {
        mm = GetComponent<ModeManager>();
        // A ModeManager is required on the same GameObject, because the listener is added to it
        // here.
        mm.modeChangeEvent.AddListener(ModeChanged);

        checkpoints = FindObjectsOfType<Checkpoint>();
    }

    private void ModeChanged(Mode mode)
    {
        SetCheckpointsEnabled(mode is MainGameplay);
    }

    private void SetCheckpointsEnabled(bool enabling)
    {
        foreach(Checkpoint checkpoint in checkpoints)
        {
            // Each checkpoint needs a Collider, and disabling it stops OnTriggerEnter, so
            // checkpoints cannot activate outside gameplay.
            checkpoint.GetComponent<Collider>().enabled = enabling;
        }
    }
}
