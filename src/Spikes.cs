/*
 * Knocks back along the spikes' local up axis, whatever their rotation.
 */
using UnityEngine;

public class Spikes : MonoBehaviour, IDamageTrigger
{
    private Transform tr;

    private void Awake()
    {
        tr = transform;
    }

    public Vector3 GetDamageKnockbackDir()
    {
        return tr.up;
    }
}
