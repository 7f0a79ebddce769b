/*
 * Switches its own GameObject off as soon as Awake runs.
 */
using UnityEngine;

public class DeactivateOnAwake : MonoBehaviour
{
    private void Awake()
    {
        gameObject.SetActive(false);
    }
}
