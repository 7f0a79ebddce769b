/*
 * Provides the base for pooled objects. It holds the active flag that ObjectPool checks and the
 * PoolInfo passed in Initialize. The base Activate overloads only raise the flag, and subclasses
 * move and show the object. The SpawnMesh overload also records the object in that mesh's
 * spawnedEnemies list, and Deactivate removes it again before clearing the flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class PoolObject : MonoBehaviour
{
    protected GameObject go;

    [System.NonSerialized]
    public bool active = false;
    [System.NonSerialized]
    public ObjectPool pool;

    protected PoolInfo info;

    private SpawnMesh spawnMesh;

    protected virtual void Awake()
    {
        go = gameObject;
    }

    public virtual void Initialize(PoolInfo pi)
    {
        // go is filled here as well in case Awake has not yet run when the pool initializes the
        // object.
        if (go == null)
        {
            go = gameObject;
        }

        go.SetActive(false);

        info = pi;
    }

    public virtual void Activate(Vector3 pos)
    {
        if (!active)
        {
            active = true;
        }
    }

    public virtual void Activate(Vector3 pos, Quaternion rot)
    {
        // The base ignores the position and rotation; overriding classes decide what to do with
        // them.
        if (!active)
        {
            active = true;
        }
    }

    public virtual void Activate(Vector3 pos, SpawnMesh sm)
    {
        if (!active)
        {
            spawnMesh = sm;
            // The Contains check keeps the same object from being listed twice.
            if (!spawnMesh.spawnedEnemies.Contains(go))
            {
                spawnMesh.spawnedEnemies.Add(go);
            }

            // The virtual call lets a subclass's Activate(pos) run its own setup too.
            Activate(pos);
        }
    }

    public virtual void Deactivate()
    {
        if (active)
        {
            // Only objects spawned through a SpawnMesh have an entry to remove.
            if (spawnMesh != null)
            {
                if (spawnMesh.spawnedEnemies.Contains(go))
                {
                    spawnMesh.spawnedEnemies.Remove(go);
                }
            }

            active = false;
        }
    }
}
