// The character's looks as its prefab holds them: the animator's controller with its clips and their events,
// the outfit and blade assets (placeholder meshes and materials) and the parts that put them on, skin, hair,
// loose parts, face, and the angel shown on death.
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds the character's looks in code: an animator controller with its clips, a starting outfit
/// and blade, and the components that wear them. These are wired onto the parts that Player.Build
/// made. Dress is the entry point, and each helper makes new objects every time it is called.
/// </summary>
public static class Looks
{
    /// <summary>
    /// Forwards to Player.Child, so children made here are created the same way as those made by
    /// the player builder.
    /// </summary>
    static GameObject Child(string name, Transform parent, params System.Type[] components) => Player.Child(name, parent, components);

    /// <summary>
    /// Sets the clip's length directly and makes one AnimationEvent per (time, function) pair, in
    /// the order given; with no pairs the event array is empty. For example, Clip("Land", 0.3f,
    /// (0.05f, "Land")) gives a 0.3 s clip that calls Land at 0.05 s.
    /// </summary>
    static AnimationClip Clip(string name, float length, params (float time, string function)[] events) => new AnimationClip
    {
        name = name, length = length,
        events = events.Select(e => new AnimationEvent { time = e.time, functionName = e.function }).ToArray(),
    };

    /// <summary>The character's controller: running steps at its move blend, a landing, idles and emotes, each with the
    /// animation events that CharAnimEvents receives.</summary>
    static RuntimeAnimatorController Controller()
    {
        var c = new RuntimeAnimatorController { name = "Character" };
        // Step fires at 0.15 s and 0.45 s of the 0.6 s cycle, so once every 0.3 s. Dress routes
        // Step to both the step sound and the step effect.
        c.AddState("Grounded", Clip("Run", 0.6f, (0.15f, "Step"), (0.45f, "Step")), true, "MoveBlend");
        c.AddState("Grounded", Clip("Land", 0.3f, (0.05f, "Land")));
        // IdleEnd fires 0.1 s before the 3 s clip ends, and Dress routes it to
        // anim.IdleAnimationEnd.
        c.AddState("StartIdle", Clip("Idle", 3, (2.9f, "IdleEnd")));
        // Each EmoteAnim value is mapped to its animation name, and the three race emotes are
        // appended. Distinct removes a name that appears twice, so each emote state is added once.
        var emotes = System.Enum.GetValues(typeof(Conversation.EmoteAnim)).Cast<Conversation.EmoteAnim>().Select(Conversation.EmoteToAnimation)
            .Concat(new[] { "EmoteStartRace", "EmoteVictory", "EmoteLoss" }).Distinct();
        // Every emote clip lasts 1.5 s and fires EmoteEnd at 1.4 s; Dress routes it to
        // anim.EmoteAnimationEnd.
        foreach (var emote in emotes) c.AddState(emote, Clip(emote, 1.5f, (1.4f, "EmoteEnd")));
        return c;
    }

    /// <summary>
    /// Mats("OutfitBody", 2) gives materials named OutfitBody0 and OutfitBody1. A count of 0 gives
    /// an empty array.
    /// </summary>
    static Material[] Mats(string name, int count) => Enumerable.Range(0, count).Select(i => new Material(name + i)).ToArray();

    /// <summary>
    /// The meshes are placeholder boxes, and each smooth mesh is 0.05 larger per axis than its
    /// plain one. disabledHair names "HairBack", the same name as one of the loose locks that Dress
    /// creates.
    /// </summary>
    static CharacterOutfit Outfit()
    {
        var o = ScriptableObject.CreateInstance<CharacterOutfit>();
        o.name = "StartOutfit";
        o.body = Mesh.Box(new Vector3(0.5f, 0.8f, 0.3f)); o.body.name = "OutfitBody";
        o.headGear = Mesh.Box(new Vector3(0.4f, 0.2f, 0.4f)); o.headGear.name = "OutfitCap";
        o.face = Mesh.Box(new Vector3(0.3f, 0.3f, 0.05f)); o.face.name = "OutfitFace";
        o.smoothBody = Mesh.Box(new Vector3(0.55f, 0.85f, 0.35f)); o.smoothBody.name = "OutfitSmoothBody";
        o.smoothHeadGear = Mesh.Box(new Vector3(0.45f, 0.25f, 0.45f)); o.smoothHeadGear.name = "OutfitSmoothCap";
        o.BodyMats = Mats("OutfitBody", 2); o.HeadGearMats = Mats("OutfitCap", 1); o.FaceMats = Mats("OutfitFace", 1);
        o.spinHeadAlbedo = Color.yellow; o.spinTorsoAlbedo = Color.red; o.spinLegsAlbedo = Color.blue;
        o.shoeHeight = 0.05f;
        o.disabledHair = new[] { "HairBack" };
        return o;
    }

    /// <summary>
    /// The blade comes with a CharacterUpgrade asset of its own, whose dashDamage is 0.1.
    /// </summary>
    static Blade StartBlade()
    {
        var b = ScriptableObject.CreateInstance<Blade>();
        b.name = "StartBlade";
        b.blade = Mesh.Box(new Vector3(0.1f, 0.6f, 0.02f)); b.blade.name = "BladeMesh";
        b.bladeSoft = Mesh.Box(new Vector3(0.12f, 0.62f, 0.03f)); b.bladeSoft.name = "BladeSoftMesh";
        b.mats = Mats("Blade", 1);
        b.spinBladeAlbedo = Color.cyan; b.spinHairAlbedo = Color.magenta;
        b.props = ScriptableObject.CreateInstance<CharacterUpgrade>();
        b.props.name = "BladeUpgrade";
        b.props.dashDamage = 0.1f;
        return b;
    }

    /// <summary>
    /// Same as Mesh.Box, but it also names the mesh.
    /// </summary>
    static Mesh Box(string name, Vector3 size) { var m = Mesh.Box(size); m.name = name; return m; }

    /// <summary>Puts the looks on a character built by Player.Build (its model under the visual holder).</summary>
    public static void Dress(GameObject root, CharacterSimple cs, CharacterAnimation anim, CharacterAudio audio, CharacterEffects fx, bool ghost)
    {
        var t = root.transform;
        // Precondition: the character holder's first child must be the model and must carry an
        // Animator, or the next line has nothing to set.
        var model = anim.characterHolder.GetChild(0);
        model.GetComponent<Animator>().runtimeAnimatorController = Controller();

        var body = Child("Body", model, typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>();
        // The jacket skin covers Torso and UpperArms, and the skin starts with those same zones
        // covered, so it starts in line with the jacket.
        var skin = Child("Skin", model, typeof(SkinnedMeshRenderer)).AddComponent<CharacterSkin>();
        skin.skins = new[]
        {
            new CharacterSkin.SkinMesh { mesh = Box("SkinBare", Vector3.one * 0.5f), coveredSkins = new CharacterSkin.SkinZones[0] },
            new CharacterSkin.SkinMesh { mesh = Box("SkinJacket", Vector3.one * 0.5f), coveredSkins = new[] { CharacterSkin.SkinZones.Torso, CharacterSkin.SkinZones.UpperArms } },
        };
        skin.coveredSkins.AddRange(new[] { CharacterSkin.SkinZones.Torso, CharacterSkin.SkinZones.UpperArms });
        var faceObject = Child("Face", anim.head, typeof(SkinnedMeshRenderer));
        var face = faceObject.GetComponent<SkinnedMeshRenderer>();
        var faceControl = faceObject.AddComponent<FaceControl>();
        faceControl.eyeControl = Child("EyeControl", faceObject.transform).transform;
        faceControl.mouthControl = Child("MouthControl", faceObject.transform).transform;
        faceControl.browControl = Child("BrowControl", faceObject.transform).transform;
        // The five controls get the distinct indices 0 to 4.
        faceControl.eyeUp = 0; faceControl.eyeDown = 1; faceControl.eyeRight = 2; faceControl.eyeLeft = 3; faceControl.eyelidClose = 4;
        faceControl.blinkSpeed = 12; faceControl.blinkIntervalMax = 3;
        // Run turns drive FaceControl.SideLook through this listener.
        anim.RunTurn.AddPersistentListener(faceControl, "SideLook");
        var headGear = Child("HeadGear", anim.head, typeof(MeshFilter), typeof(MeshRenderer));
        // The damage renderer goes on the effects' damage mesh object and is handed to the outfit
        // wearer below.
        var damage = fx.damageMesh.AddComponent<SkinnedMeshRenderer>();

        // Hair: three segments on the head that swing, with the blade at the hand; two loose locks, one of them
        // hidden by the outfit.
        var hair = Child("Hair", anim.head);
        var hairControl = root.AddComponent<HairControl>();
        hairControl.characterHolder = anim.characterHolder;
        hairControl.hand = anim.handAnchors[0];
        hairControl.blade = Child("BladeHolder", hairControl.hand).transform;
        // Segment i sits 0.1·i lower and 0.15 behind its parent, so the three segments sit at y 0,
        // -0.1 and -0.2.
        hairControl.hairSegments = Enumerable.Range(0, 3).Select(i =>
        {
            var segment = Child("Hair" + i, hair.transform).transform;
            segment.localPosition = new Vector3(0, -0.1f * i, -0.15f);
            return new HairSegment { transform = segment, rotationDirRate = 10, rotationRate = 1, angularVelSmoothing = 10, velocityFactor = 0.1f, downLookAmount = 0.5f, backLookAmount = 1 };
        }).ToArray();
        hairControl.hairSegmentsAlt = new HairSegment[0];
        // In a spin the segments curve along it; the twist factor keeps i * factor below 1 for the three segments.
        hairControl.spinCurveMax = 0.5f; hairControl.spinCurveTwistDistFactor = 0.3f;
        // Each lock gets a LooseSwinger rooted at the character's root and anchored at Vector3.up.
        foreach (var name in new[] { "HairBack", "Ponytail" })
        {
            var lockObject = Child(name, anim.head);
            var swinger = lockObject.AddComponent<LooseSwinger>();
            swinger.root = t;
            swinger.anchorPoint = Vector3.up;
        }
        // The scarf has two segments; they carry no velocity or look amounts, unlike the hair
        // segments.
        var scarf = Child("Scarf", model, typeof(LoostSegmentControl));
        scarf.GetComponent<LoostSegmentControl>().segments = Enumerable.Range(0, 2).Select(i =>
            new LooseSegment { transform = Child("ScarfEnd" + i, scarf.transform).transform, rotationDirRate = 10, rotationRate = 1, angularVelSmoothing = 10 }).ToArray();

        // Clothes made on their own skeleton: the parenter moves their bones onto the character's bones by name.
        var jacket = Child("Jacket", model);
        Child("Head", jacket.transform);
        Child("ThighR", jacket.transform);
        var cap = Child("Cap", model);
        // The parenter sits on the model, with the jacket as its clothes and the cap as its
        // headgear. The jacket's Head and ThighR children are the bones it matches by name.
        var parenter = model.gameObject.AddComponent<ClothingParenter>();
        parenter.head = anim.head;
        parenter.clothes = new[] { jacket.transform };
        parenter.headGear = new[] { cap.transform };

        var bladeObject = Child("Blade", hairControl.blade, typeof(MeshFilter), typeof(MeshRenderer));
        var bladeSoft = Child("BladeSoft", hairControl.blade, typeof(MeshFilter), typeof(MeshRenderer));
        // The wearer gets the mesh renderers it dresses; isGhost passes the ghost flag through.
        var wearer = root.AddComponent<OutfitWearer>();
        wearer.startOutfit = Outfit();
        wearer.isGhost = ghost;
        wearer.head = anim.head;
        wearer.bodyMesh = body; wearer.faceMesh = face; wearer.damageMesh = damage;
        wearer.headGearMesh = headGear.GetComponent<MeshFilter>(); wearer.headGearRend = headGear.GetComponent<MeshRenderer>();
        // One Material instance is shared: the equipper takes this same ghostMat at the end of
        // this block.
        wearer.ghostMat = new Material("Ghost");
        var equipper = root.AddComponent<BladeEquipper>();
        equipper.blade = StartBlade();
        equipper.isGhost = ghost;
        equipper.bladeRend = bladeObject.GetComponent<MeshRenderer>();
        equipper.bladeSoftRend = bladeSoft.GetComponent<MeshRenderer>();
        equipper.ghostMat = wearer.ghostMat;

        // The spin blur: a renderer and material a slot, in CharacterEffects' order (head, torso, legs, blade, hair); it
        // hands its copies of the materials to the wearer and the equipper. The character scales each by its spin radius.
        var slots = new[] { "Head", "Torso", "Legs", "Blade", "Hair" };
        // The three arrays are built in slot order, so index i in spinBlurRenderers, spinBlurMats
        // and cs.spinBlurs all refer to the same slot. Reordering the slot names moves all three
        // together. The five renderers share one mesh.
        var blurs = slots.Select(slot => Child("SpinBlur" + slot, fx.spinHolder, typeof(MeshFilter), typeof(MeshRenderer))).ToArray();
        var blurMesh = Box("SpinBlur", Vector3.one);
        foreach (var blur in blurs) blur.GetComponent<MeshFilter>().sharedMesh = blurMesh;
        fx.spinBlurRenderers = blurs.Select(blur => (Renderer)blur.GetComponent<MeshRenderer>()).ToArray();
        fx.spinBlurMats = slots.Select(slot => new Material("Spin" + slot)).ToArray();
        cs.spinBlurs = blurs.Select(blur => blur.transform).ToArray();
        // Skinned renderers (body, face) and plain mesh renderers (headgear, blade) are handed to
        // the effects in separate lists.
        fx.skinRends = new[] { body, face };
        fx.meshRends = new[] { headGear.GetComponent<MeshRenderer>(), equipper.bladeRend };

        var events = model.gameObject.AddComponent<CharAnimEvents>();
        // The controller's Run clip fires Step every 0.3 s, which is above this 0.1 s minimum.
        events.minStepInterval = 0.1f;
        events.StepEvent.AddPersistentListener(audio, "PlayStepSound");
        events.StepEvent.AddPersistentListener(fx, "Step");
        // LandEvent calls PlayOneShotSound with the argument 1.
        events.LandEvent.AddPersistentListener(audio, "PlayOneShotSound", 1);
        events.idleAnimEndEvent.AddPersistentListener(anim, "IdleAnimationEnd");
        events.emoteAnimEndEvent.AddPersistentListener(anim, "EmoteAnimationEnd");

        // Only non-ghost characters get an angel; Angel itself is passed to EngineHost.Asset, not
        // its result.
        if (!ghost) fx.angel = EngineHost.Asset(Angel);
    }

    /// <summary>The angel the character leaves on death: its model with an animator, wearing the outfit and blade as an angel.</summary>
    static GameObject Angel()
    {
        // The angel's wearer and equipper are flagged isAngel. No outfit, blade, face or head is
        // assigned here, only the body, headgear and blade renderers.
        var angel = new GameObject("Angel");
        Child("Model", angel.transform, typeof(Animator));
        var body = Child("Body", angel.transform, typeof(SkinnedMeshRenderer));
        var cap = Child("HeadGear", angel.transform, typeof(MeshFilter), typeof(MeshRenderer));
        var wearer = angel.AddComponent<OutfitWearer>();
        wearer.isAngel = true;
        wearer.bodyMesh = body.GetComponent<SkinnedMeshRenderer>();
        wearer.headGearMesh = cap.GetComponent<MeshFilter>();
        var blade = Child("Blade", angel.transform, typeof(MeshFilter), typeof(MeshRenderer));
        var equipper = angel.AddComponent<BladeEquipper>();
        equipper.isAngel = true;
        equipper.bladeRend = blade.GetComponent<MeshRenderer>();
        return angel;
    }
}
