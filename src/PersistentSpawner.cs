using UnityEngine;

// Spawns a prefab only if no persistent manager has already been defined
public class PersistentSpawner : MonoBehaviour
{
    public GameObject prefab;

    void Awake()
    {
        // Lets any scene be played on its own: the shared managers are created only if none has
        // been carried over from an earlier scene.
        if(PersistentManager.instance == null && prefab != null) Instantiate(prefab);
    }
}
