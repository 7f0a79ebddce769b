// Level1's arena north-east of the start, as the level scene and the enemy prefabs hold it: spawn meshes,
// the enemy manager with one pool per enemy type, a spawn trigger and a gate that opens when a wave is down.
using UnityEngine;

public static class Enemies
{
    /// <summary>
    /// Forwards to Player.Child, so enemy prefabs build their child objects with the same helper as
    /// the player's.
    /// </summary>
    static GameObject Child(string name, Transform parent, params System.Type[] components) => Player.Child(name, parent, components);

    /// <summary>The arena: a ball wave raised by walking near (x 18, z 10), a gate behind it (z 16) that opens once
    /// the wave is down, then a trigger (z 20) that raises a blade (x 12, z 24), a dive enemy (x 24, z 24) and two lava balls (x 18, z 26).</summary>
    public static void Build(LevelStateManager state)
    {
        // Count 2 sets both the point count and the active cap (see Mesh), so this wave is two
        // balls; it is also the one mesh the defeat gate below watches.
        var balls = Mesh("BallSpawn", new Vector3(18, 0.05f, 10), 2, Enemy.EnemyType.Ball);
        balls.playerDetectRadius = 6;
        var arena = new[]
        {
            Mesh("BladeSpawn", new Vector3(12, 0.05f, 24), 1, Enemy.EnemyType.Blade),
            Mesh("DiveSpawn", new Vector3(24, 0.05f, 24), 1, Enemy.EnemyType.Dive),
            Mesh("LavaSpawn", new Vector3(18, 0.05f, 26), 2, Enemy.EnemyType.BallLava),
        };
        // Only the three arena meshes get useTrigger; the ball mesh keeps its detect radius
        // instead, and the arena meshes are spawned through the trigger's Activation wired at the
        // end.
        foreach (var sm in arena) sm.useTrigger = true;

        // The EnemyManager and all its ObjectPool components share this one GameObject; each Pool
        // call adds another ObjectPool component to it.
        var managerObject = new GameObject("EnemyManager");
        var em = managerObject.AddComponent<EnemyManager>();
        // Pool sizes are 2 balls, 3 dive, 3 blade and 3 lava balls; the lava pool reuses BallEnemy
        // with lava true, so it differs from the ball prefab only by its puddle pool and
        // EnemyLava.
        Pool(managerObject, 2, Prefab<BallEnemy>("BallEnemy", false));
        Pool(managerObject, 3, Prefab<DiveEnemy>("DiveEnemy", false));
        Pool(managerObject, 3, Prefab<BladeEnemy>("BladeEnemy", false));
        Pool(managerObject, 3, Prefab<BallEnemy>("LavaBallEnemy", true));
        // Persistent listeners are named by method string, so renaming TrackSpawnMesh or Spawn on
        // the target types silently breaks this wiring.
        em.SpawnEvent.AddPersistentListener(state, "TrackSpawnMesh");
        // Only the arena meshes report to the manager's Spawn; the ball mesh is not added to this
        // loop.
        foreach (var sm in arena) sm.SpawnEvent.AddPersistentListener(em, "Spawn");

        // The gate is an 8 wide, 4 high, 1 deep box centred at z 16, between the ball wave and the
        // spawn trigger at z 20.
        var gate = LevelScene.Box("ArenaGate", new Vector3(18, 2, 16), new Vector3(8, 4, 1));
        var defeat = new GameObject("ArenaGateDefeat").AddComponent<EnemyDefeatGate>();
        // The gate watches only the ball mesh, so the arena enemies play no part in opening it.
        defeat.sm = balls;
        // The trailing false is the stored call argument, so opening the gate means
        // SetActive(false) on its box.
        defeat.openGate.AddPersistentListener(gate, "SetActive", false);

        // Both components are given to the constructor so the GetComponent calls below find them.
        var trigger = new GameObject("ArenaSpawnTrigger", typeof(BoxCollider), typeof(EnemySpawnTrigger));
        trigger.transform.position = new Vector3(18, 1, 20);
        // A 6 by 2 by 2 box centred at (18, 1, 20) covers x 15 to 21 and z 19 to 21, the lane
        // behind the gate.
        trigger.GetComponent<BoxCollider>().size = new Vector3(6, 2, 2);
        trigger.GetComponent<BoxCollider>().isTrigger = true;
        // All three arena meshes listen to the one Activation event, so a single entry spawns the
        // blade, the dive enemy and the lava balls together.
        foreach (var sm in arena) trigger.GetComponent<EnemySpawnTrigger>().Activation.AddPersistentListener(sm, "Spawn");
    }

    /// <summary>
    /// Builds a flat 6 by 0.1 by 6 box as the spawn area; types is params so a mesh could mix enemy
    /// types, though each call here passes one.
    /// </summary>
    static SpawnMesh Mesh(string name, Vector3 position, int count, params Enemy.EnemyType[] types)
    {
        var go = new GameObject(name, typeof(MeshFilter));
        go.transform.position = position;
        go.GetComponent<MeshFilter>().sharedMesh = UnityEngine.Mesh.Box(new Vector3(6, 0.1f, 6));
        var sm = go.AddComponent<SpawnMesh>();
        sm.enemies = types;
        sm.pointCount = count;
        // The active cap is kept equal to the point count, so a count of 2 gives two points and at
        // most two live enemies from that mesh.
        sm.maxActiveEnemies = count;
        return sm;
    }

    /// <summary>
    /// Adds one ObjectPool component per prefab to the manager object; size is how many instances
    /// that pool holds.
    /// </summary>
    static void Pool(GameObject manager, int size, GameObject prefab)
    {
        var pool = manager.AddComponent<ObjectPool>();
        pool.size = size;
        pool.prefab = prefab;
    }

    /// <summary>
    /// Forwards to Player.Sound; the float is the length passed through.
    /// </summary>
    static AudioSource Sound(string name, Transform parent, float length) => Player.Sound(name, parent, length);

    /// <summary>
    /// These two constants feed the lava pool size, EnemyLava's spawnDuration and LavaInstance's
    /// lifeDuration, so changing one keeps all three consistent.
    /// </summary>
    const float lavaSpawnDuration = 0.5f, lavaLifeDuration = 3;

    /// <summary>An enemy's prefab: body, space trigger, breakable parts in its visual holder, effects and audio wired to its events.</summary>
    static GameObject Prefab<T>(string name, bool lava) where T : Enemy => EngineHost.Asset(() =>
    {
        var root = new GameObject(name) { layer = LayerInfo.enemyLayer };
        var t = root.transform;
        root.AddComponent<Rigidbody>();
        // BladeEnemy gets a capsule in its switch case instead, so every other type's body is this
        // 0.5 radius sphere.
        if (typeof(T) != typeof(BladeEnemy)) root.AddComponent<SphereCollider>().radius = 0.5f;
        var space = Child("Space", t, typeof(SphereCollider));
        // The space trigger has radius 1, twice the body radius, and is tagged so it can be told
        // apart from the body collider.
        space.tag = LayerInfo.enemySpaceTag;
        space.GetComponent<SphereCollider>().radius = 1;
        space.GetComponent<SphereCollider>().isTrigger = true;
        var holder = Child("Visual", t);
        var parts = new EnemyPart[3];
        for (int i = 0; i < parts.Length; i++)
        {
            var part = Child("Part" + i, holder.transform, typeof(MeshFilter), typeof(MeshRenderer), typeof(SphereCollider));
            // Three parts 120 degrees apart at radius 0.2: part 0 at (0, 0, 0.2), part 1 at about
            // (0.17, 0, -0.1), part 2 at about (-0.17, 0, -0.1).
            part.transform.localPosition = Quaternion.AngleAxis(120 * i, Vector3.up) * new Vector3(0, 0, 0.2f);
            part.GetComponent<MeshFilter>().sharedMesh = UnityEngine.Mesh.Box(Vector3.one * 0.5f);
            // A new Material per part gives each part its own instance rather than a shared one.
            part.GetComponent<MeshRenderer>().sharedMaterial = new Material("Enemy");
            part.GetComponent<SphereCollider>().radius = 0.25f;
            parts[i] = part.AddComponent<EnemyPart>();
            // These break and damage settings are the same for every enemy type; only the switch
            // below varies per type.
            parts[i].startRadius = 0.5f; parts[i].damageDisplacement = 0.2f; parts[i].damageRotationAmount = 30;
            parts[i].breakUpwardSpeed = 3; parts[i].breakVelMax = 1; parts[i].breakVelSpread = 2; parts[i].breakAngVel = 5; parts[i].lifeTime = 3;
        }
        if (lava)
        {
            // The puddle pool lives on the enemy itself; with a life of 3 and a spawn every 0.5,
            // its size is 3 / 0.5 + 1 = 7.
            root.AddComponent<ObjectPool>();
            // A puddle every spawn duration lives its life duration: the pool holds all that can be alive at once.
            root.GetComponent<ObjectPool>().size = (int)(lavaLifeDuration / lavaSpawnDuration) + 1;
            // LavaPrefab is not wrapped in EngineHost.Asset, so it is called again each time this
            // builder body runs.
            root.GetComponent<ObjectPool>().prefab = LavaPrefab();
        }
        var e = root.AddComponent<T>();
        // These are defaults for every type; the dive and blade cases below override accel, and
        // the blade case also maxMoveSpeed.
        e.maxMoveSpeed = 4; e.accel = 0.3f; e.sideVelDampening = 0.1f; e.oppositeAccelFactor = 1;
        e.groundCheckDistance = 0.8f; e.groundCheckMask = LayerMask.GetMask("Default"); e.groundSpawnMask = LayerMask.GetMask("Default");
        e.spawnRate = 1.5f; e.spawnDepth = 1; e.despawnDist = 50;
        e.knockbackAmount = 1.5f; e.knockbackDecayRate = 6; e.velocityMatchAmount = 0.5f; e.impactDuration = 0.2f; e.spaceForce = 0.1f;
        // The switch matches on the runtime type, so the lava variant, being a BallEnemy, takes
        // the ball case.
        switch (e)
        {
            case BallEnemy ball:
                ball.visualHolder = holder.transform; ball.parts = parts; ball.spaceCol = space.GetComponent<Collider>();
                ball.rollSnd.snd = Sound("RollSound", t, 1);
                break;
            case DiveEnemy dive:
                dive.visualHolder = holder.transform; dive.parts = parts; dive.spaceCol = space.GetComponent<Collider>();
                dive.flyParticles.particles = Player.Particles("FlyParticles", t);
                dive.riseSnd.snd = Sound("RiseSound", t, 1);
                dive.diveSnd.snd = Sound("DiveSound", t, 1);
                dive.rotationRate = 5; dive.riseSpeed = 4; dive.riseAccel = 20; dive.riseDuration = 0.8f;
                dive.diveSpeed = 14; dive.diveAccel = 60; dive.diveDuration = 1; dive.diveInterval = 1.5f; dive.drag = 1;
                // e and dive are the same object; this replaces the default accel 0.3 with 10.
                e.accel = 10;
                break;
            case BladeEnemy blade:
                // A capsule of height 1 and radius 0.5 has height equal to twice its radius, so it
                // is shaped like the 0.5 sphere the other types get.
                blade.col = root.AddComponent<CapsuleCollider>();
                blade.col.height = 1; blade.col.radius = 0.5f;
                blade.visualHolder = holder.transform; blade.parts = parts; blade.spaceCol = space.GetComponent<Collider>();
                // The blade has no separate ball mesh: part 0 doubles as its ball transform.
                blade.ball = parts[0].transform;
                blade.blades = Child("Blades", holder.transform).transform;
                // The blade collider sits under Blades, itself under the visual holder, so it
                // moves with them; its 1.1 trigger radius reaches past the space trigger's 1.
                blade.bladeCol = Child("BladeCollider", blade.blades, typeof(SphereCollider));
                blade.bladeCol.GetComponent<SphereCollider>().radius = 1.1f;
                blade.bladeCol.GetComponent<SphereCollider>().isTrigger = true;
                blade.ballRadius = 0.5f; blade.bladeSpinRate = 360; blade.tiltAmount = 2; blade.maxTilt = 20; blade.rotateRate = 5;
                // Wall checks use the Default layer, the same mask as the ground checks above.
                blade.wallCheckRays = 8; blade.wallCheckDistance = 1.2f; blade.wallCheckHeight = 0.3f; blade.wallCheckMask = LayerMask.GetMask("Default");
                blade.wallBounceForce = 8; blade.maxWallHitDot = 0.5f; blade.hitDuration = 0.5f;
                blade.wallHitParticles = Player.Particles("WallHitParticles", t);
                blade.moveParticles.particles = Player.Particles("MoveParticles", t);
                blade.spinParticles.particles = Player.Particles("SpinParticles", t);
                blade.spinSnd.snd = Sound("SpinSound", t, 1);
                blade.wallHitClips = new[] { AudioClip.Silent("WallHit", 0.3f) };
                // The wall hit event calls two methods on the blade itself, one for particles and
                // one for sound, in that order.
                blade.wallHitEvent.AddPersistentListener(blade, "PlayWallHitParticle");
                blade.wallHitEvent.AddPersistentListener(blade, "PlayWallHitSound");
                // Overrides the defaults 0.3 and 4, so the blade accelerates faster and tops out
                // at 6.
                e.accel = 8; e.maxMoveSpeed = 6;
                break;
        }
        // Only the lava variant gets EnemyLava, added after its puddle pool and the enemy
        // component.
        if (lava) root.AddComponent<EnemyLava>().spawnDuration = lavaSpawnDuration;

        var fx = root.AddComponent<EnemyEffects>();
        fx.spawnParticles.particles = Player.Particles("SpawnParticles", t);
        fx.hitParticles = Player.Particles("HitParticles", t, true);
        fx.landParticles = Player.Particles("LandParticles", t);
        var audio = root.AddComponent<EnemyAudio>();
        audio.oneShotSource = Sound("OneShots", t, 1);
        audio.oneShotClips = new[] { AudioClip.Silent("Land", 0.3f) };
        audio.breakClips = new[] { AudioClip.Silent("Break", 0.5f) };
        audio.spawnSnd.snd = Sound("SpawnSound", t, 1);
        // Spawn goes to the spawn particle, impact to the hit particle, landing to both the land
        // particle and a one-shot sound, and death to the break sound.
        e.spawnEvent.AddPersistentListener(fx, "PlaceSpawnParticle");
        e.sendEnemyImpactEvent.AddPersistentListener(fx, "PlayHitParticle");
        e.landEvent.AddPersistentListener(fx, "PlayLandParticle");
        // The 0 is the stored argument; oneShotClips holds a single clip, Land, at index 0.
        e.landEvent.AddPersistentListener(audio, "PlayOneShotSound", 0);
        e.dieEvent.AddPersistentListener(audio, "PlayBreakSound");
        return root;
    });

    /// <summary>A lava puddle: a flat damaging trigger (local z is the ground's normal) whose first child is its look.</summary>
    static GameObject LavaPrefab()
    {
        // The collider is 1.2 deep along local z, the ground's normal, while its look is only 0.05
        // thick along that axis.
        var go = new GameObject("LavaPuddle", typeof(BoxCollider)) { tag = LayerInfo.damageTag };
        var box = go.GetComponent<BoxCollider>();
        box.size = new Vector3(1.5f, 1.5f, 1.2f);
        box.isTrigger = true;
        var look = Child("Look", go.transform, typeof(MeshFilter), typeof(MeshRenderer));
        look.GetComponent<MeshFilter>().sharedMesh = UnityEngine.Mesh.Box(new Vector3(1.5f, 1.5f, 0.05f));
        // lifeDuration comes from the shared constant, matching the 3 used for the pool size.
        go.AddComponent<LavaInstance>().lifeDuration = lavaLifeDuration;
        return go;
    }
}
