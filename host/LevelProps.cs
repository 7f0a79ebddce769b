// Level1's pickups and props as the level scene and their prefabs hold them: the collectible manager with its
// pools and markers, breakable props, powerup givers, hidden ground and spikes.
using UnityEngine;

public static class LevelProps
{
    /// <summary>The east lane (z 0): treacle, partial collectibles, a barrel beside it (and a crate west of the start), then the powerup givers overhead.</summary>
    public static void Build(PlayerManager pm)
    {
        var cm = new GameObject("Collectibles").AddComponent<CollectibleManager>();
        cm.treacleHeight = 0.5f;
        cm.partialCollectMax = 2;
        cm.treaclePool = Pool("TreaclePool", cm.transform, 30, Collectible("Treacle", false));
        cm.partialCollectiblePool = Pool("PartialPool", cm.transform, 2, Collectible("Partial", true));
        cm.treacleGroup = new GameObject("TreacleMarkers").transform;
        cm.treacleGroup.SetParent(cm.transform);
        foreach (float x in new[] { 2.5f, 3.5f, 4.5f }) Marker(cm.treacleGroup, new Vector3(x, 0, 0));
        cm.partialCollectibleGroup = new GameObject("PartialMarkers").transform;
        cm.partialCollectibleGroup.SetParent(cm.transform);
        Marker(cm.partialCollectibleGroup, new Vector3(6, 0.5f, 0));
        Marker(cm.partialCollectibleGroup, new Vector3(9, 0.5f, 0));
        pm.CheckpointEvent.AddPersistentListener(cm, "TrackCollected");
        pm.CheckpointEvent.AddPersistentListener(cm, "ClearTrackState");
        pm.RespawnEvent.AddPersistentListener(cm, "ResetCollectibles");

        Breakable<BreakableObject>("Barrel", new Vector3(4, 0.5f, 1.6f));
        Breakable<BreakableCrate>("Crate", new Vector3(-2, 0.5f, -1.6f)).treacleCount = 3;

        Giver<PowerupSpeedJump>("SpeedJump", 11);
        Giver<PowerupDamage>("Damage", 14);
        Giver<PowerupInvincibility>("Invincibility", 17);
        Giver<PowerupFreezeTime>("FreezeTime", 20);
        Giver<PowerupFuse>("Fuse", 23);
        // West of the start, before the pit: the reveal powerup and a hidden bridge across the pit.
        Giver<PowerupRevealGeometry>("RevealGeometry", -4);
        LevelScene.Box("HiddenBridge", new Vector3(-12, -0.5f, 0), new Vector3(8, 1, 3)).layer = LayerInfo.HiddenLayer;

        // North of the start, far along: a spike field.
        var spikes = new GameObject("Spikes", typeof(BoxCollider), typeof(Spikes)) { tag = LayerInfo.damageTag };
        spikes.transform.position = new Vector3(0, 0.25f, 24);
        spikes.GetComponent<BoxCollider>().size = new Vector3(4, 0.5f, 4);
        spikes.GetComponent<BoxCollider>().isTrigger = true;
    }

    static GameObject Collectible(string name, bool partial) => EngineHost.Asset(() =>
    {
        var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(Collectible));
        go.GetComponent<MeshFilter>().sharedMesh = Mesh.Box(Vector3.one * 0.3f);
        var c = go.GetComponent<Collectible>();
        c.partial = partial;
        c.collectRadius = 1.2f; c.collectSpeed = 2; c.collectAccel = 2; c.collectArc = 1;
        return go;
    });

    static ObjectPool Pool(string name, Transform parent, int size, GameObject prefab)
    {
        var pool = new GameObject(name, typeof(ObjectPool)).GetComponent<ObjectPool>();
        pool.transform.SetParent(parent);
        pool.size = size;
        pool.prefab = prefab;
        return pool;
    }

    static void Marker(Transform group, Vector3 position)
    {
        var marker = new GameObject("Marker");
        marker.transform.SetParent(group);
        marker.transform.position = position;
    }

    /// <summary>A breakable prop: its collider, sound and LOD group on the root, the break particles as its first child, then its model.</summary>
    static T Breakable<T>(string name, Vector3 position) where T : BreakableObject
    {
        var go = new GameObject(name, typeof(BoxCollider), typeof(AudioSource), typeof(LODGroup));
        go.transform.position = position;
        go.GetComponent<AudioSource>().clip = AudioClip.Silent("Break", 0.5f);
        Player.Particles("BreakParticles", go.transform);
        var model = Player.Child("Model", go.transform, typeof(MeshFilter), typeof(MeshRenderer));
        model.GetComponent<MeshFilter>().sharedMesh = Mesh.Box(Vector3.one);
        return go.AddComponent<T>();
    }

    /// <summary>A powerup giver floating over the lane at x, out of a walker's way: a spin under it breaks it.</summary>
    static void Giver<T>(string name, float x) where T : Powerup
    {
        var giver = Breakable<PowerupGiver>(name + "Giver", new Vector3(x, 2.5f, 0));
        giver.power = ScriptableObject.CreateInstance<T>();
        giver.power.name = name;
    }
}
