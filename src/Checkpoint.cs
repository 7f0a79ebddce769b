/*
 * Marks a respawn point that activates once when an object on the player layer enters its trigger,
 * or in Start when activateOnAwake is set. Activation invokes the Activation event with this
 * checkpoint, then lights the optional CheckpointEffects and fires its activateEvent. Deactivate
 * only dims the light, and it clears the flag so the checkpoint can fire again.
 */
using UnityEngine;
using UnityEngine.Events;

public class Checkpoint : MonoBehaviour
{
    public Events.CheckpointEvent Activation;
    private bool activated = false;
    private CheckpointEffects effects;

    public bool activateOnAwake = false;

    private void Start()
    {
        // The effects are searched in children first and then on this object; a checkpoint without
        // them still activates.
        effects = GetComponentInChildren<CheckpointEffects>();
        if (effects == null)
        {
            effects = GetComponent<CheckpointEffects>();
        }

        if (activateOnAwake)
        {
            Activate();
        }
    }

    public void Activate()
    {
        if (!activated)
        {
            activated = true;
            // Listeners get this checkpoint before the light animation begins.
            Activation.Invoke(this);
            if (effects != null)
            {
                effects.AnimateLight(true);
                effects.activateEvent.Invoke();
            }
        }
    }

    public void Deactivate()
    {
        if (activated)
        {
            activated = false;
            if (effects != null)
            {
                effects.AnimateLight(false);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerInfo.playerLayer)
        {
            Activate();
        }
    }
}
