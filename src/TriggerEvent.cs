/*
 * Invokes trigger when a collider on a layer in mask enters.
 */
using UnityEngine.Events;
using UnityEngine;

public class TriggerEvent : MonoBehaviour
{
    public LayerMask mask;
    public UnityEvent trigger;

    void OnTriggerEnter (Collider other)
    {
        // OR-ing in the layer's bit leaves mask unchanged only if that bit was already set; for
        // example, layer 8 passes when mask includes 256.
        if (mask == (mask | 1 << other.gameObject.layer))
        {
            trigger.Invoke();
        }
    }
}
