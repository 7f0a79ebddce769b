/*
 * Uses its direct children as named markers for ImportantObjects, and Awake hides the markers'
 * renderers. TeleportObjects moves each named object to its active marker. CaptureTransforms does
 * the reverse, copying the objects' current poses onto the markers.
 */
using System.Linq;
using UnityEngine;

public class TeleportSetup : MonoBehaviour
{
    private void Awake()
    {
        foreach (Transform child in transform)
        {
            var childRenderer = child.GetComponent<Renderer>();
            if (childRenderer != null)
            {
                childRenderer.enabled = false;
            }
        }
    }

    public void TeleportObjects(ImportantObject[] importantObjects)
    {
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                // Matching is by exact GameObject name, and with duplicate names only the first
                // object found is used.
                var obj = importantObjects.FirstOrDefault(o => o.name == child.name);
                if (obj != null)
                {
                    var cs = obj.GetComponent<CharacterSimple>();
                    if (cs != null)
                    {
                        // Characters go through Respawn, and cameras with both a controller and a
                        // mover snap through TransitionToInstant, which is not given the marker's
                        // pose. Anything else is placed directly.
                        cs.Respawn(child.position, child.rotation, true);
                    } else {
                        var cc = obj.GetComponent<CameraController>();
                        var cm = obj.GetComponent<CameraMover>();
                        if (cc != null && cm != null)
                        {
                            cc.TransitionToInstant(cm);
                        } else {
                            obj.transform.SetPositionAndRotation(child.position, child.rotation);
                        }
                    }
                }
            }
        }
    }

    public void CaptureTransforms()
    {
        var objects = FindObjectsOfType<ImportantObject>();
        // Unlike TeleportObjects, this also updates inactive markers.
        foreach (Transform child in transform)
        {
            var obj = objects.FirstOrDefault(o => o.name == child.name);
            if (obj != null)
            {
                child.SetPositionAndRotation(obj.transform.position, obj.transform.rotation);
            }
        }
    }
}
