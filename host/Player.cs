// The player as its prefab holds it: the character's components, colliders, visual holder, effects and
// sounds, with its events wired to its own parts; and the camera rig that follows it.
using UnityEngine;

public static class Player
{
    /// <summary>
    /// Looks up a layer index by name in the project's layer table, which Project.Setup fills.
    /// </summary>
    static int Layer(string name) => LayerMask.NameToLayer(name);

    /// <summary>
    /// Builds a named child with the given components. With worldPositionStays false, the child
    /// sits at its parent's origin. It copies the parent's layer, so a ghost's parts share the
    /// ghost's layer.
    /// </summary>
    public static GameObject Child(string name, Transform parent, params System.Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        go.layer = parent.gameObject.layer;
        return go;
    }

    /// <summary>
    /// Each system gets its own material, named after it. withChild adds one nested system named
    /// with "Inner", e.g. "SpinParticles" gets "SpinParticlesInner". The nested call leaves
    /// withChild false, so the nesting stops at one level.
    /// </summary>
    public static ParticleSystem Particles(string name, Transform parent, bool withChild = false)
    {
        var ps = Child(name, parent, typeof(ParticleSystem), typeof(ParticleSystemRenderer)).GetComponent<ParticleSystem>();
        ps.GetComponent<ParticleSystemRenderer>().sharedMaterial = new Material(name);
        if (withChild) Particles(name + "Inner", ps.transform);
        return ps;
    }

    /// <summary>
    /// Makes a child AudioSource holding a silent clip of the given length, named after the object.
    /// </summary>
    public static AudioSource Sound(string name, Transform parent, float length)
    {
        var s = Child(name, parent, typeof(AudioSource)).GetComponent<AudioSource>();
        s.clip = AudioClip.Silent(name, length);
        return s;
    }

    /// <summary>The character's tuning. Forces of ForceMode.VelocityChange are given per physics step.</summary>
    public static CharacterProps Props()
    {
        // Each call creates a new instance, so no two characters share or edit the same props.
        var p = ScriptableObject.CreateInstance<CharacterProps>();
        p.name = "Player Props";
        // Ground, wall and grapple checks all hit only the Default layer. Grapple targets use the
        // enemy layer separately.
        int ground = LayerMask.GetMask("Default");
        p.groundCheckMask = ground;
        p.wallCheckMask = ground;
        p.grappleCheckMask = ground;
        p.grappleEnemyMask = LayerMask.GetMask(LayerInfo.enemyLayerName);
        p.maxSpeed = 10; p.accel = 0.15f; p.decel = 0.15f; p.sideVelBoost = 0.1f; p.sideVelDecel = 0.5f;
        p.airAccel = 0.05f; p.airDecel = 0.05f; p.airSideVelBoost = 0.05f; p.airSideVelDecel = 0.2f;
        p.jumpDuration = 0.4f; p.crouchJumpDuration = 0.3f; p.jumpForce = 0.3f; p.jumpStartSpeed = 5; p.maxJumpStartSpeed = 4; p.jumpFalloff = 1;
        p.fallSpeed = 25; p.fallSpeedDrag = 0.1f; p.crouchSpeed = 4; p.momentumDecayRate = 0.5f;
        p.groundCheckRadius = 0.3f; p.groundCheckDistance = 1; p.groundCheckHeightStart = 0; p.groundCheckRays = 8;
        p.targetGroundDist = 0.8f; p.groundForce = 3; p.groundForceMin = 2; p.groundForceDampening = 0.3f;
        p.groundAngleDotSpeedFactor = 0.2f; p.groundDotSlopeSpeedFactor = 0.2f; p.footHeight = -0.5f;
        p.wallCheckSections = 3; p.wallCheckRays = 5; p.wallCheckHeight = 0.8f; p.wallCheckDistance = 0.6f; p.wallCheckRange = 0.5f;
        p.maxWallAngleDot = 0.5f; p.wallRunFloatForce = 0.015f; p.wallRunForceFalloff = 1; p.wallStickForce = 0.3f;
        p.minWallAccelFactor = 0.5f; p.wallAccelFactorPower = 1; p.wallNormalSmoothRate = 20;
        p.wallJumpStartForce = 8; p.wallJumpForce = 0.6f; p.wallJumpDuration = 0.5f; p.ledgeGrabForce = 0;
        p.dashForce = 3; p.dashSpeed = 20; p.dashDuration = 0.3f; p.dashDelay = 0.5f; p.dashEndDelay = 0.1f;
        p.grappleSpeed = 40; p.grappleReelSpeed = 15; p.grappleDistance = 12; p.grappleForce = 0.3f; p.grappleDelay = 0.1f; p.grappleEnemyRadius = 0.3f;
        p.spinDuration = 0.6f; p.spinDelay = 0.3f; p.spinFloatForce = 0.3f; p.spinFloatSpeedLimit = 3; p.spinEndDelay = 0.1f; p.spinRadius = 3;
        p.diveStartDelay = 0; p.diveSpeed = 30; p.diveForce = 1;
        p.maxHealth = 3; p.hurtInvincibleTime = 2; p.damageFreezeTime = 0.1f;
        return p;
    }

    /// <summary>The player; as a ghost (its prefab for GhostPlayer) it replays a recording through InputStreamer,
    /// on a layer of its own with trigger colliders, so it touches neither the player nor the checkpoints. A named
    /// NPC is the same character standing at its spot (LevelNPC), its input an InputStreamer that plays nothing; a
    /// rival racer's input is its RaceRivalAgent.</summary>
    public static CharacterSimple Build(Vector3 position, bool ghost = false, string npc = null, bool rival = false)
    {
        // The name is the NPC's name if one is given, else "Ghost" or "Player". Every character
        // except an NPC is tagged Player, ghosts included. Only a ghost goes to Ignore Raycast;
        // players, rivals and NPCs use the player layer.
        var root = new GameObject(npc ?? (ghost ? "Ghost" : "Player")) { tag = npc == null ? "Player" : "Untagged", layer = Layer(ghost ? "Ignore Raycast" : LayerInfo.playerLayerName) };
        root.transform.position = position;
        var t = root.transform;
        var rb = root.AddComponent<Rigidbody>();
        // The high angular drag damps any spin the body picks up from contacts.
        rb.angularDrag = 100;
        var stand = root.AddComponent<CapsuleCollider>();
        // The standing capsule spans local y from -0.3 to 0.9 (center 0.3, height 1.2). For a
        // ghost it is a trigger, so it blocks nothing.
        stand.center = new Vector3(0, 0.3f, 0); stand.height = 1.2f; stand.radius = 0.35f; stand.isTrigger = ghost;

        var cs = root.AddComponent<CharacterSimple>();
        cs.isGhost = ghost;
        cs.isRivalRacer = rival;
        cs.props = Props();
        cs.rb = rb;
        cs.levelEnterRate = 3; cs.levelExitRate = 3; cs.transitionHeight = 3;
        var crouch = Child("CrouchCollider", t, typeof(CapsuleCollider)).GetComponent<CapsuleCollider>();
        // The crouch capsule spans -0.3 to 0.5 (center 0.1, height 0.8). It shares the standing
        // capsule's bottom, so swapping the two keeps the feet in place. It starts disabled.
        crouch.center = new Vector3(0, 0.1f, 0); crouch.height = 0.8f; crouch.radius = 0.35f; crouch.enabled = false; crouch.isTrigger = ghost;
        cs.crouchCol = crouch;
        var dash = Child("DashCollider", t, typeof(SphereCollider));
        dash.tag = LayerInfo.playerDashTag;
        dash.GetComponent<SphereCollider>().radius = 0.8f;
        cs.dashCol = dash.GetComponent<SphereCollider>();
        // The dash trigger stays off until CharacterSimple enables it.
        cs.dashCol.isTrigger = true; cs.dashCol.enabled = false;
        var spin = Child("SpinCollider", t, typeof(SphereCollider));
        spin.tag = LayerInfo.playerSpinTag;
        // Scaled by the props' spin radius (3) once the blade's upgrade is applied.
        spin.GetComponent<SphereCollider>().radius = 0.5f;
        cs.spinCol = spin.GetComponent<SphereCollider>();
        cs.spinCol.isTrigger = true; cs.spinCol.enabled = false;

        // Chooses one input source. rival is checked first, so a rival is driven by RaceRivalAgent
        // even if ghost is also set. Ghosts and NPCs get an InputStreamer, and only the plain
        // player gets CharacterInput.
        if (rival) root.AddComponent<RaceRivalAgent>();
        else if (ghost || npc != null) root.AddComponent<InputStreamer>();
        else root.AddComponent<CharacterInput>();
        root.AddComponent<PowerupUser>().revealGeoMat = new Material("RevealGeometry");
        // The timer connector goes to every character that is neither a ghost nor an NPC, rivals
        // included.
        if (!ghost && npc == null) root.AddComponent<CharacterTimerConnector>();
        var anim = Animation(root);
        var audio = Audio(root);
        var effects = Effects(root);
        // Looks.Dress is handed the animation, audio and effects components, so those three must
        // already exist.
        Looks.Dress(root, cs, anim, audio, effects, ghost);
        // FallReset goes to every character but a ghost, NPCs and rivals included.
        if (!ghost) root.AddComponent<FallReset>();

        // The listeners are bound by method name, as the inspector stores them. Renaming a method
        // in CharacterAnimation, CharacterAudio or CharacterEffects means changing its string here
        // too.
        cs.jumpEvent.AddPersistentListener(anim, "TriggerJump");
        cs.jumpEvent.AddPersistentListener(audio, "PlayOneShotSound", 0);
        cs.LandEvent.AddPersistentListener(anim, "TriggerLand");
        cs.dashEvent.AddPersistentListener(anim, "StartDash");
        cs.spinEvent.AddPersistentListener(anim, "StartSpin");
        cs.grappleLaunchEvent.AddPersistentListener(anim, "StartGrapple");
        cs.grappleHitEvent.AddPersistentListener(effects, "DoGrappleHit");
        cs.grappleHitEvent.AddPersistentListener(audio, "PlayGrappleSound");
        cs.impactEvent.AddPersistentListener(effects, "BladeHitFromImpact");
        cs.damageEvent.AddPersistentListener(anim, "GetHurt");
        cs.damageEvent.AddPersistentListener(audio, "PlayDamageSound", 0);
        cs.dieEvent.AddPersistentListener(anim, "StartDying");
        cs.dieEvent.AddPersistentListener(effects, "ActivateAngel");
        cs.respawnEvent.AddPersistentListener(anim, "Reset");
        cs.respawnEvent.AddPersistentListener(effects, "DeactivateAngel");
        cs.transitionOffsetEvent.AddPersistentListener(anim, "SetOffset");
        cs.activateEvent.AddPersistentListener(anim, "Activate");
        cs.activateEvent.AddPersistentListener(effects, "Activate");
        cs.activateEvent.AddPersistentListener(audio, "Activate");
        cs.deactivateEvent.AddPersistentListener(anim, "Deactivate");
        cs.deactivateEvent.AddPersistentListener(effects, "Deactivate");
        cs.deactivateEvent.AddPersistentListener(audio, "Deactivate");
        anim.SlideEvent.AddPersistentListener(audio, "PlaySkidSound");
        // A ghost stops here with no shadow and no LevelNPC. An NPC stops after getting LevelNPC.
        // Only players and rivals reach the shadow.
        if (ghost) return cs;
        if (npc != null)
        {
            root.AddComponent<LevelNPC>();
            return cs;
        }

        // The shadow is its own root object, not a child of the character; it finds the character
        // through its target.
        var shadow = new GameObject("Shadow", typeof(MeshFilter), typeof(MeshRenderer), typeof(Shadow));
        // A flat 1×1 box, 0.01 thick.
        shadow.GetComponent<MeshFilter>().sharedMesh = Mesh.Box(new Vector3(1, 1, 0.01f));
        var sh = shadow.GetComponent<Shadow>();
        sh.target = t;
        sh.groundMask = LayerMask.GetMask("Default");
        // Placed 0.02 above the ground it finds on the Default layer.
        sh.groundOffset = 0.02f;
        effects.shadow = shadow;
        return cs;
    }

    /// <summary>
    /// The model's hierarchy runs holder, model (with the Animator), then head and thighs, calves
    /// under the thighs, and feet under the calves. The foot and hand anchors hang from the holder,
    /// not the model.
    /// </summary>
    static CharacterAnimation Animation(GameObject root)
    {
        var anim = root.AddComponent<CharacterAnimation>();
        var holder = Child("CharacterHolder", root.transform);
        var model = Child("Model", holder.transform, typeof(Animator));
        anim.characterHolder = holder.transform;
        anim.head = Child("Head", model.transform).transform;
        // Puts the head at the top of the standing capsule, which reaches y 0.9 when its center is
        // 0.3.
        anim.head.localPosition = new Vector3(0, 1.2f, 0);
        anim.thighR = Child("ThighR", model.transform).transform;
        anim.thighL = Child("ThighL", model.transform).transform;
        anim.calfR = Child("CalfR", anim.thighR).transform;
        anim.calfL = Child("CalfL", anim.thighL).transform;
        anim.feet = new[] { Child("FootR", anim.calfR).transform, Child("FootL", anim.calfL).transform };
        anim.footAnchors = new[] { Child("FootAnchorR", holder.transform).transform, Child("FootAnchorL", holder.transform).transform };
        anim.handAnchors = new[] { Child("HandAnchorR", holder.transform).transform, Child("HandAnchorL", holder.transform).transform };
        // The two foot cast starts mirror each other, 0.15 to either side and 0.3 up.
        anim.footCastStartR = new Vector3(0.15f, 0.3f, 0); anim.footCastStartL = new Vector3(-0.15f, 0.3f, 0); anim.footCastDist = 0.6f;
        anim.smoothRotateRate = 10; anim.moveBlendRate = 5; anim.crouchBlendRate = 10; anim.slideBlendRate = 5; anim.slopeBlendRate = 5;
        anim.maxWalkAnimSpeed = 2;
        return anim;
    }

    /// <summary>
    /// Each sound is its own child AudioSource with a silent clip. The spin sound (0.6 s) and dash
    /// sound (0.3 s) match the props' spinDuration and dashDuration.
    /// </summary>
    static CharacterAudio Audio(GameObject root)
    {
        var audio = root.AddComponent<CharacterAudio>();
        var t = root.transform;
        audio.oneShotSource = Sound("OneShots", t, 1);
        audio.oneShotClips = new[] { AudioClip.Silent("Jump", 0.3f), AudioClip.Silent("Land", 0.3f) };
        audio.stepSource = Sound("Steps", t, 0.2f);
        audio.stepClips = new[] { AudioClip.Silent("Step", 0.2f) };
        audio.spinSnd.snd = Sound("SpinSound", t, 0.6f);
        audio.dashSnd.snd = Sound("DashSound", t, 0.3f);
        audio.skidSnd.snd = Sound("SkidSound", t, 1);
        audio.grappleThrowSnd.snd = Sound("GrappleThrowSound", t, 0.5f);
        audio.grappleSnd = Sound("GrappleSound", t, 0.5f);
        audio.damageSnd = Sound("DamageSound", t, 0.5f);
        audio.damageClips = new[] { AudioClip.Silent("Hurt", 0.5f) };
        return audio;
    }

    static CharacterEffects Effects(GameObject root)
    {
        var fx = root.AddComponent<CharacterEffects>();
        var t = root.transform;
        // Only the spin particles get a nested inner system.
        fx.spinParticles.particles = Particles("SpinParticles", t, true);
        fx.bladeParticles.particles = Particles("BladeParticles", t);
        fx.dashParticles.particles = Particles("DashParticles", t);
        fx.headParticles.particles = Particles("HeadParticles", t);
        fx.headParticlesSpin.particles = Particles("HeadParticlesSpin", t);
        fx.bladeHitParticles = Particles("BladeHitParticles", t);
        fx.stepParticles = Particles("StepParticles", t);
        fx.damageParticles = Particles("DamageParticles", t);
        fx.collectParticles = Particles("CollectParticles", t);
        // The damage mesh is an empty child that starts inactive.
        fx.damageMesh = Child("DamageMesh", t);
        fx.damageMesh.SetActive(false);
        fx.damageMat = new Material("Damage");
        // Each blur's cutoff falls from 1 (hidden) to its own value while its move lasts: a 0.6 s spin, a 0.3 s dash, the
        // 1.5 s rise-in.
        fx.spinBlurCutoff = 0.3f; fx.spinBlurRateStart = 8; fx.spinBlurRateEnd = 4;
        fx.dashBlurCutoff = 0.3f; fx.dashBlurRateStart = 10; fx.dashBlurRateEnd = 5;
        fx.spawnBlurCutoff = 0.3f; fx.spawnBlurRateStart = 2; fx.spawnBlurRateEnd = 2;
        fx.dashMat = new Material("DashBlur");
        fx.diveMat = new Material("Dive");
        fx.spawnMat = new Material("Spawn");
        fx.spawnMat2 = new Material("Spawn2");
        fx.bladeGlowMat = new Material("BladeGlow");
        fx.angelMat = new Material("Angel");
        fx.spinHolder = Child("SpinHolder", t).transform;
        // Only the dash blur holder gets a MeshRenderer; the spin and spawn holders are bare
        // transforms.
        fx.dashBlurHolder = Child("DashBlur", t, typeof(MeshRenderer)).transform;
        fx.spawnBlurHolder = Child("SpawnBlur", t).transform;
        return fx;
    }

    /// <summary>The camera rig: a Camera tagged MainCamera with CameraSimple following the target, CameraController and CameraInput.</summary>
    public static CameraSimple Camera(Transform target)
    {
        // Makes the camera, listener, input and controller components with the object.
        // CameraSimple is added after them and handed to the controller as its current mover.
        var go = new GameObject("Main Camera", typeof(UnityEngine.Camera), typeof(AudioListener), typeof(CameraInput), typeof(CameraController)) { tag = "MainCamera" };
        var cam = go.AddComponent<CameraSimple>();
        cam.target = target;
        // The camera's collision checks hit only the Default layer.
        cam.colMask = LayerMask.GetMask("Default");
        // The look distance starts at 6, inside the 1 to 12 range.
        cam.lookDist = 6; cam.minLookDist = 1; cam.minLookDistInput = 2; cam.maxLookDist = 12; cam.distSmoothRate = 5;
        cam.lookSpeed = 1; cam.lookRateIncrease = 4; cam.lookRateDecrease = 8;
        cam.upLookStart = -0.35f; cam.maxUpLook = 1.2f; cam.maxDownLook = 1.2f;
        cam.smoothFollowRate = 10; cam.colRadius = 0.3f; cam.resetRate = 3;
        cam.heightOffset = 1; cam.closeHeightOffset = 1; cam.closeHeightOffsetDist = 1;
        go.GetComponent<CameraController>().curMover = cam;
        return cam;
    }
}
