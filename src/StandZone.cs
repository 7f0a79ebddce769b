/*
 * Gives a facing direction: standDir turned from local into world space, then rotated about world
 * up by a random angle within plus or minus randOffset degrees.
 */
using UnityEngine;

public class StandZone : MonoBehaviour
{
    public Vector3 standDir;
    public float randOffset;
    public int[] excludePoses;

    public Vector3 GetStandDir()
    {
        return Quaternion.AngleAxis(Random.Range(-randOffset, randOffset), Vector3.up) *
            transform.TransformDirection(standDir);
    }
}
