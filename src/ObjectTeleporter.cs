/*
 * Gathers every ImportantObject in Awake and hands them to a TeleportSetup when asked to teleport.
 */
using UnityEngine;

public class ObjectTeleporter : MonoBehaviour
{
    private ImportantObject[] importantObjects;

    private void Awake()
    {
        importantObjects = FindObjectsOfType<ImportantObject>();
    }

    public void TeleportObjects(TeleportSetup setup)
    {
        setup.TeleportObjects(importantObjects);
    }
}
