// Level1's moving parts and ambience south-east of the start (x 6 to 28, z -6 to -28), as the level scene holds
// them: platforms on their cycles, fake moving surfaces, movers, a rolling block, a walking titan, a waterfall's
// sound, a scrolling texture, flip-books, looping sounds, a hidden object and a trigger volume.
using UnityEngine;
using UnityEngine.UI;

public static class LevelParts
{
    /// <summary>
    /// Builds a box through LevelScene.Box, so the collider and mesh both take the given size, then
    /// adds each listed component type in order. With no types it returns the bare box. The caller
    /// gets the GameObject back and can still add or fetch components on it.
    /// </summary>
    static GameObject Platform(string name, Vector3 position, Vector3 size, params System.Type[] components)
    {
        var go = LevelScene.Box(name, position, size);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }

    /// <summary>A looping sound that plays from the scene's start (the source's "play on awake").</summary>
    static void Loop(AudioSource source)
    {
        // Loop is set before Play, so the clip repeats from its first playback. Playback starts
        // while the scene is being built, not when some later event fires.
        source.loop = true;
        source.Play();
    }

    public static void Build(Transform camera, Transform hud)
    {
        // Platforms the player can stand on, each carrying its MovingPlatform on the collider.
        var linear = Platform("LinearPlatform", new Vector3(8, 0.1f, -8), new Vector3(3, 0.2f, 3), typeof(MovingPlatform)).AddComponent<LinearPlatformCycle>();
        // Every timing and offset is assigned after AddComponent. LinearPlatformCycle therefore
        // reads these values, not its defaults, once it starts running.
        linear.duration = 4; linear.motion = new Vector3(0, 0, -8); linear.startPause = 0.25f; linear.endPause = 0.25f; linear.smooth = true;
        // This platform sits 6 units east of the linear one, at the same height and size.
        var piecewise = Platform("PiecewisePlatform", new Vector3(14, 0.1f, -8), new Vector3(3, 0.2f, 3), typeof(MovingPlatform)).AddComponent<PiecewiseLinearPlatformCycle>();
        piecewise.duration = 4;
        // There are two legs: 4 units toward -z with a 0.2 pause before it, then 4 units toward +x
        // with a 0.2 pause after it. Each leg takes 0.5.
        piecewise.motions = new[]
        {
            new PiecewiseLinearPlatformCycle.PiecewiseMotion { motion = new Vector3(0, 0, -4), duration = 0.5f, startPause = 0.2f },
            new PiecewiseLinearPlatformCycle.PiecewiseMotion { motion = new Vector3(4, 0, 0), duration = 0.5f, endPause = 0.2f },
        };
        // FakeMovingPlatformSimple comes in through Platform's params, so it has to be fetched
        // with GetComponent before its movement, 3 toward -z, can be set.
        Platform("Conveyor", new Vector3(20, 0.1f, -10), new Vector3(3, 0.2f, 8), typeof(FakeMovingPlatformSimple)).GetComponent<FakeMovingPlatformSimple>().movement = new Vector3(0, 0, -3);
        var varied = Platform("VariedConveyor", new Vector3(25, 0.1f, -10), new Vector3(3, 0.2f, 8));
        // Each tuple is a local z and a speed. That puts two points 3 units either side of the
        // centre of the 8-long conveyor, with speed 1 at the +z end and 4 at the -z end.
        foreach (var (z, speed) in new[] { (3f, 1f), (-3f, 4f) })
        {
            var point = Player.Child("VelocityPoint", varied.transform);
            // Each child is tagged as a velocity point while it is created, before
            // FakeMovingPlatformVaried is added below.
            point.tag = LayerInfo.velPointTag;
            point.transform.localPosition = new Vector3(0, 0, z);
            // LookRotation(back, up) sets each point's rotation to face world -z, the same
            // direction the plain conveyor's movement points.
            point.transform.rotation = Quaternion.LookRotation(Vector3.back, Vector3.up);
            // The speed travels in the z scale, so the point at z 3 has scale z 1 and the point at
            // z -3 has scale z 4.
            point.transform.localScale = new Vector3(1, 1, speed);
        }
        // The component is added only after both points exist as children of the conveyor.
        varied.AddComponent<FakeMovingPlatformVaried>();

        // Movers.
        var mover = Platform("SimpleMover", new Vector3(8, 2, -20), Vector3.one, typeof(MovingPlatform)).AddComponent<SimpleMove>();
        // The box starts at y 2, and its path is 2 straight up at speed 2.
        mover.movePath = new Vector3(0, 2, 0); mover.speed = 2;
        // The spinner is a 4-long bar given speed 90. It has no MovingPlatform.
        var spinner = Platform("Spinner", new Vector3(12, 1, -20), new Vector3(4, 0.5f, 0.5f)).AddComponent<SimpleRotate>();
        spinner.speed = 90;
        Platform("Tumbler", new Vector3(16, 2, -20), Vector3.one).AddComponent<RandomRotate>().rotSpeed = 60;
        var lerper = Platform("Lerper", new Vector3(20, 1, -20), Vector3.one).AddComponent<LinearLerper>();
        // The first position is the box's own spawn point. The second is 2 higher and 4 further
        // toward -z, turned 90 degrees about up.
        lerper.positions.Add(new LinearLerper.Position(new Vector3(20, 1, -20), Quaternion.identity));
        lerper.positions.Add(new LinearLerper.Position(new Vector3(20, 3, -24), Quaternion.AngleAxis(90, Vector3.up)));
        lerper.moveDuration = 1; lerper.pauseDuration = 0.5f;
        var block = Platform("RollingBlock", new Vector3(24, 0.5f, -20), Vector3.one, typeof(AudioSource));
        // Before RollingBlockAudio is added, the block's AudioSource is given a clip from
        // AudioClip.Silent named Roll.
        block.GetComponent<AudioSource>().clip = AudioClip.Silent("Roll", 1);
        var rolling = block.AddComponent<RollingBlock>();
        // The two rolls are identical (right, up). addReverse is set true.
        rolling.rolls = new[] { new RollingBlock.Roll(Vector3.right, Vector3.up), new RollingBlock.Roll(Vector3.right, Vector3.up) };
        rolling.rollDuration = 1; rolling.pauseDuration = 0.5f; rolling.addReverse = true;
        // RollingBlockAudio is added last, after RollingBlock and the clip are in place.
        block.AddComponent<RollingBlockAudio>();

        // A titan walking on four legs.
        var titan = new GameObject("Titan", typeof(Rigidbody), typeof(BoxCollider));
        titan.transform.position = new Vector3(10, 2.5f, -26);
        titan.GetComponent<BoxCollider>().size = new Vector3(2, 1, 2);
        titan.GetComponent<Rigidbody>().angularDrag = 20;
        titan.GetComponent<Rigidbody>().drag = 1;
        var legs = new TitanLeg[4];
        for (int i = 0; i < 4; i++)
        {
            // Each index picks a corner: i=0 gives (1,0,1), 1 gives (-1,0,1), 2 gives (1,0,-1) and
            // 3 gives (-1,0,-1).
            var origin = new Vector3(i % 2 == 0 ? 1 : -1, 0, i < 2 ? 1 : -1);
            // Legs are separate boxes, not children of the titan. Leg 0 starts one unit below its
            // corner, at (11, 1.5, -25).
            var leg = Platform("Leg" + i, titan.transform.position + origin + Vector3.down, new Vector3(0.3f, 2, 0.3f));
            legs[i] = new TitanLeg
            {
                tr = leg.transform, origin = origin, castDir = new Vector3(0, -4, 0), localOrigin = new Vector3(0, -1, 0),
                rootPoint = Vector3.up, stepForwardDir = new Vector3(0, 0, 0.5f), stepUpDir = new Vector3(0, 0.25f, 0), stepOffset = i * Mathf.PI / 2,
            };
        }
        var t = titan.AddComponent<Titan>();
        // groundMask takes only the Default layer, so only surfaces on that layer are in it.
        t.legs = legs; t.groundMask = LayerMask.GetMask("Default"); t.stepSpeed = 3; t.legForce = 6; t.legForceDampening = 1;

        // Ambience.
        var waterfall = new GameObject("Waterfall", typeof(AudioSource), typeof(WaterfallAudioControl));
        waterfall.transform.position = new Vector3(28, 4, -28);
        waterfall.GetComponent<AudioSource>().clip = AudioClip.Silent("Waterfall", 6);
        waterfall.AddComponent<AudioThing>();
        Loop(waterfall.GetComponent<AudioSource>());
        var control = waterfall.GetComponent<WaterfallAudioControl>();
        // The mixer comes from the same Persistent prefab that LevelScene's PersistentSpawner is
        // given.
        control.masterMixer = Persistent.Prefab.GetComponent<AudioManager>().masterMixer;
        // The camera passed in is MainGameplay's mainCam, which LevelScene sets before it calls
        // Build.
        control.mainCam = camera;
        control.minCutoff = 800; control.minVolume = -20; control.cutoffDist = 30; control.muffleCenter = 0; control.cutoffBuffer = 2;
        var wind = new GameObject("Wind", typeof(AudioSource));
        wind.GetComponent<AudioSource>().clip = AudioClip.Silent("Wind", 10);
        wind.AddComponent<AudioRandomTime>();
        Loop(wind.GetComponent<AudioSource>());
        // A 22-long box centred at z -17 spans z -6 to -28 along the east edge. It is a trigger,
        // so it has no solid collision.
        var river = Platform("River", new Vector3(28, 0.01f, -17), new Vector3(3, 0.02f, 22));
        river.GetComponent<BoxCollider>().isTrigger = true;
        river.GetComponent<MeshRenderer>().sharedMaterial = new Material("River");
        // The two AutoScrollTexture fields each need a GetComponent call, because only the first
        // assignment holds the added component.
        river.AddComponent<AutoScrollTexture>().textures = new[] { new ScrollingTexture { name = "_MainTex", rate = new Vector2(0, -0.5f) } };
        river.GetComponent<AutoScrollTexture>().vectors = new[] { new ScrollingVector { name = "_FoamOffset", rate = new Vector4(0.1f, 0, 0, 0) } };
        // The HUD icon and the world flag share these three frames. Only the icon sets a frame
        // duration, 0.2.
        var frames = new[] { new Sprite { name = "Frame0" }, new Sprite { name = "Frame1" }, new Sprite { name = "Frame2" } };
        var flag = new GameObject("Flag", typeof(SpriteRenderer)).AddComponent<SpriteAnimator>();
        flag.transform.position = new Vector3(6, 3, -6);
        flag.sprites = frames;
        var icon = Ui.Image(hud, "CollectibleIcon").gameObject.AddComponent<ImageAnimator>();
        icon.sprites = frames; icon.frameDuration = 0.2f;
        // The dust particles are parented to the camera, so the emitter moves with it.
        var dust = Player.Particles("CameraParticles", camera);
        dust.gameObject.AddComponent<CameraParticles>().smoothRate = 5;
        // The marker's only part is DeactivateOnAwake.
        new GameObject("EditorOnlyMarker", typeof(DeactivateOnAwake));

        var volume = new GameObject("TriggerVolume", typeof(BoxCollider), typeof(TriggerEvent));
        // The volume is centred at z -10, between Checkpoint1 (z -6) and Checkpoint2 (z -14), and
        // its 2-deep box covers z -11 to -9.
        volume.transform.position = new Vector3(0, 1, -10);
        volume.GetComponent<BoxCollider>().size = new Vector3(4, 2, 2);
        volume.GetComponent<BoxCollider>().isTrigger = true;
        var trigger = volume.GetComponent<TriggerEvent>();
        // The mask holds only the player layer, so other layers are left out of it.
        trigger.mask = LayerMask.GetMask(LayerInfo.playerLayerName);
        // The particles are a child of the volume. Their Play is registered as a persistent
        // listener on the trigger event.
        trigger.trigger.AddPersistentListener(Player.Particles("TriggerParticles", volume.transform), "Play");
    }
}
