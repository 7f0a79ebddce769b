/*
 * Keeps a fixed array of prefab instances, each holding a PoolObject, that are reused instead of
 * created on demand. Initialize must run before any Spawn, because it creates the array and passes
 * the shared PoolInfo to each instance. Every Spawn overload activates the first inactive instance
 * and returns its GameObject. Spawn returns null when all instances are in use.
 */
using UnityEngine;

public class ObjectPool : MonoBehaviour
{
    public int size = 0;
    private PoolObject[] pool;
    public GameObject prefab;

    private PoolInfo info;

    public void Initialize(PoolInfo pi)
    {
        info = pi;

        // The pool never grows; size fixes how many objects can be active at once.
        pool = new PoolObject[size];
        for (int i = 0; i < pool.Length; i++)
        {
            pool[i] = Instantiate(prefab, Vector3.zero, Quaternion.identity).GetComponent<PoolObject>();
            // Initializing each instance also deactivates its GameObject, so the pool starts with
            // every instance free.
            pool[i].Initialize(info);
        }
    }

    public GameObject Spawn(Vector3 pos)
    {
        // The scan is linear and always picks the lowest-index free object.
        for (int i = 0; i < pool.Length; i++)
        {
            if (!pool[i].active)
            {
                pool[i].Activate(pos);
                return pool[i].gameObject;
            }
        }

        return null;
    }

    public GameObject Spawn(Vector3 pos, Quaternion rot)
    {
        for (int i = 0; i < pool.Length; i++)
        {
            if (!pool[i].active)
            {
                pool[i].Activate(pos, rot);
                return pool[i].gameObject;
            }
        }

        return null;
    }

    public GameObject Spawn(Vector3 pos, SpawnMesh sm)
    {
        for (int i = 0; i < pool.Length; i++)
        {
            if (!pool[i].active)
            {
                pool[i].Activate(pos, sm);
                return pool[i].gameObject;
            }
        }

        return null;
    }
}

/// <summary>
/// Base type for the data a pool passes to its objects; subclasses such as CollectiblePoolInfo add
/// fields.
/// </summary>
public class PoolInfo
{
    
}
