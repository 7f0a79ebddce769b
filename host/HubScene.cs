// What the Hub holds beyond a level: a guide to talk to (conversation manager, actors, conversation asset and
// menu, confirmation, blur pause, the teleport setup that places the actors), and a crowd of NPCs on
// waypoints, chairs and a stand zone, west of the north lane.
using UnityEngine;

public static class HubScene
{
    /// <summary>
    /// Creates the ScriptableObject and sets only its name.
    /// </summary>
    static T Asset<T>(string name) where T : ScriptableObject
    {
        var a = ScriptableObject.CreateInstance<T>();
        a.name = name;
        return a;
    }

    /// <summary>
    /// actor0 is always the player and actor1 the guide; speaker picks who talks, and only the
    /// guide's emote is set. The asset is named after its line.
    /// </summary>
    static ConversationPiece Piece(ConversationActorProfile you, ConversationActorProfile guide, int speaker, Conversation.EmoteAnim guideEmote, string line, GameObject item = null)
    {
        var p = Asset<ConversationPiece>(line);
        p.actor0 = you; p.actor1 = guide; p.speaker = speaker; p.emote1 = guideEmote; p.dialogue = line; p.item = item;
        return p;
    }

    /// <summary>A character that takes part in conversations: its profile, the spot its camera looks from, the layer changer.</summary>
    static void Actor(CharacterSimple cs, ConversationActorProfile profile)
    {
        var actor = cs.gameObject.AddComponent<ConversationActor>();
        actor.profile = profile;
        // Takes the first Animator found under the character.
        actor.anim = cs.GetComponentInChildren<Animator>();
        actor.camSetup = Player.Child("CamSetup", cs.transform).transform;
        // The camera spot sits 0.6 to the side, 1.4 up and 1.8 in front of the character, and
        // faces local back so it looks at the character.
        actor.camSetup.localPosition = new Vector3(0.6f, 1.4f, 1.8f);
        actor.camSetup.localRotation = Quaternion.LookRotation(Vector3.back, Vector3.up);
        cs.gameObject.AddComponent<RendererLayerChanger>();
        cs.gameObject.AddComponent<ImportantObject>().name = cs.name;
    }

    static Transform ConversationCamera(string name)
    {
        var go = new GameObject(name, typeof(Camera));
        go.GetComponent<Camera>().enabled = false;
        return go.transform;
    }

    public static void Build(GameObject level, CharacterSimple player, CameraSimple camera, MenuManager mm, Transform canvas, PrototypeUI hud)
    {
        // Both components must already be on the level object; these calls return null otherwise.
        var modes = level.GetComponent<ModeManager>();
        var gameplay = level.GetComponent<MainGameplay>();
        var you = Asset<ConversationActorProfile>("You");
        you.actorName = "You";
        var guideProfile = Asset<ConversationActorProfile>("Guide");
        guideProfile.actorName = "Guide";

        // The guide stands at (-2.5, 0.8, 8) facing +x.
        var guide = Player.Build(new Vector3(-2.5f, 0.8f, 8), npc: "Guide");
        guide.transform.rotation = Quaternion.LookRotation(Vector3.right, Vector3.up);
        Actor(player, you);
        Actor(guide, guideProfile);
        camera.gameObject.AddComponent<ImportantObject>().name = "Camera";

        // Where the conversation puts its actors: facing each other beside the guide's spot.
        var setup = new GameObject("ConversationSetup").AddComponent<TeleportSetup>();
        // All three markers sit at z 8: the player at x -0.8 facing -x and the guide at -2.5
        // facing +x, 1.7 apart and facing each other, with the camera at x 0 facing +z.
        foreach (var (name, x, facing) in new[] { ("Player", -0.8f, Vector3.left), ("Guide", -2.5f, Vector3.right), ("Camera", 0f, Vector3.forward) })
        {
            var marker = Player.Child(name, setup.transform, typeof(MeshFilter), typeof(MeshRenderer));
            marker.GetComponent<MeshFilter>().sharedMesh = Mesh.Box(new Vector3(0.5f, 1.6f, 0.5f));
            marker.transform.SetPositionAndRotation(new Vector3(x, 0.8f, 8), Quaternion.LookRotation(facing, Vector3.up));
        }

        // The gift carries a RendererLayerChanger like the two actors.
        var gift = EngineHost.Asset(() =>
        {
            var go = new GameObject("Gift", typeof(MeshFilter), typeof(MeshRenderer), typeof(RendererLayerChanger));
            go.GetComponent<MeshFilter>().sharedMesh = Mesh.Box(Vector3.one * 0.5f);
            return go;
        });
        var talk = Asset<Conversation>("GuideTalk");
        // The key is the same string as the name of the RaceQuestion ConfirmationItem built below.
        talk.confirmationKey = "RaceQuestion";
        // The pieces run guide, player, guide; only the last one carries the gift.
        talk.pieces = new System.Collections.Generic.List<ConversationPiece>
        {
            Piece(you, guideProfile, 1, Conversation.EmoteAnim.Happy, "Welcome to the hub!"),
            Piece(you, guideProfile, 0, Conversation.EmoteAnim.Curious, "Thanks. What is there to do?"),
            Piece(you, guideProfile, 1, Conversation.EmoteAnim.Impressed, "Take this, and try the race.", gift),
        };

        // The prompt hangs 2.2 above the guide and its label starts empty.
        var prompt = Ui.Node("InteractCanvas", guide.transform);
        prompt.transform.localPosition = new Vector3(0, 2.2f, 0);
        Ui.Label(prompt.transform, "Prompt", "");
        var interactable = guide.gameObject.AddComponent<Interactable>();
        interactable.interactCanvas = prompt;
        interactable.radius = 3;
        // These two listeners are added before the ActivateMode listener at the end of Build, so
        // the talk data and teleport setup are stored before the mode switch.
        interactable.interactEvent.AddPersistentListener(modes, "SetActivationData", talk);
        interactable.interactEvent.AddPersistentListener(modes, "SetActiveTeleport", setup);

        var menu = mm.conversationMenu = Ui.Menu<ConversationMenu>(canvas, "ConversationMenu", null);
        menu.actorName0 = Ui.Label(menu.transform, "ActorName0", "");
        menu.actorName1 = Ui.Label(menu.transform, "ActorName1", "");
        menu.dialogue = Ui.Label(menu.transform, "Dialogue", "");
        menu.skipFiller = Ui.Image(menu.transform, "SkipFiller", true);

        var blur = new GameObject("BlurPause").AddComponent<BlurPause>();
        // The pause texture is 320 by 180 with a 24-bit depth buffer.
        blur.pauseTexture = new RenderTexture(320, 180, 24);
        blur.pauseImage = Ui.Node("PauseImage", canvas, typeof(UnityEngine.UI.RawImage)).GetComponent<UnityEngine.UI.RawImage>();
        blur.pauseImage.enabled = false;
        blur.mainCam = camera.GetComponent<Camera>();
        // The fade transition must already exist in the scene when Build runs, or this stays null.
        blur.fadeTransition = Object.FindObjectOfType<BlackFadeTransition>();
        blur.transitionRate = 3;

        var confirmations = new GameObject("Confirmations", typeof(ConfirmationsContainer));
        var question = Player.Child("RaceQuestion", confirmations.transform, typeof(ConfirmationItem)).GetComponent<ConfirmationItem>();
        question.confirmationText = "Are you ready to race?";
        // Yes and no both lead back to gameplay mode.
        question.positiveEvent.AddPersistentListener(modes, "ActivateMode", gameplay);
        question.negativeEvent.AddPersistentListener(modes, "ActivateMode", gameplay);

        var conversation = new GameObject("ConversationManager").AddComponent<ConversationManager>();
        // Each conversation camera starts disabled, so none draws until enabled.
        conversation.actor0Cam = ConversationCamera("Actor0Cam");
        conversation.actor1Cam = ConversationCamera("Actor1Cam");
        conversation.itemCam = ConversationCamera("ItemCam");
        conversation.mainCam = camera;
        conversation.conversationEndEventFallback.AddPersistentListener(modes, "ActivateMode", gameplay);
        // Added last of the three interact listeners.
        interactable.interactEvent.AddPersistentListener(modes, "ActivateMode", conversation);

        Crowd(level, player);
        Race(modes, gameplay, player, camera, hud);
    }

    /// <summary>The race on the west ground beyond the pit (x -30 to -16): start points at z -20, race checkpoints at
    /// z -10, 0, 10 and the finish at 20, the rival's waypoints on past the finish to the north wall; the way in is
    /// the race flag east of the start point.</summary>
    static void Race(ModeManager modes, MainGameplay gameplay, CharacterSimple player, CameraSimple camera, PrototypeUI hud)
    {
        // The player and the rival each get a RaceParticipant.
        player.gameObject.AddComponent<RaceParticipant>();
        var rival = Player.Build(new Vector3(-19, 0.8f, -24), npc: "Rival", rival: true);
        rival.gameObject.AddComponent<RaceParticipant>();

        // Each point is an empty transform facing +z, north along the course.
        Transform Point(string name, Vector3 position)
        {
            var t = new GameObject(name).transform;
            t.position = position;
            t.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
            return t;
        }

        RaceCheckpoint next = null;
        // Checkpoints are built from the finish backwards so each one's nextPoint is the one after
        // it; after the loop, next holds the first checkpoint at z -10.
        foreach (float z in new[] { 20f, 10f, 0f, -10f })
        {
            // Numbering is (z + 20) / 10: z -10 gives 1, 0 gives 2, 10 gives 3. Each gate is 10
            // wide at x -23, spanning x -28 to -18, and 10 high.
            var cp = LevelScene.Box(z == 20 ? "RaceFinish" : "RaceCheckpoint" + (z + 20) / 10, new Vector3(-23, 1, z), new Vector3(10, 10, 1));
            cp.GetComponent<BoxCollider>().isTrigger = true;
            var c = cp.AddComponent<RaceCheckpoint>();
            c.nextPoint = next;
            next = c;
        }

        RaceRivalWaypoint Waypoint(string name, Vector3 position, RaceRivalWaypoint.WaypointType type, RaceRivalWaypoint after, float radius = 1.5f)
        {
            var w = new GameObject(name).AddComponent<RaceRivalWaypoint>();
            w.transform.position = position;
            w.type = type;
            w.radius = radius;
            w.nextPoint = after;
            return w;
        }
        // The waypoints are built last to first for the same chaining; the rival runs z -14, jumps
        // at -4, runs to 6 with a dash after 0.2, grapples at 18 with height 5, and ends at 28.5
        // with no next point.
        var wall = Waypoint("RivalWaypoint5", new Vector3(-21, 1, 28.5f), RaceRivalWaypoint.WaypointType.Run, null);
        var grapple = Waypoint("RivalWaypoint4", new Vector3(-21, 1, 18), RaceRivalWaypoint.WaypointType.Grapple, wall);
        grapple.height = 5;
        var dash = Waypoint("RivalWaypoint3", new Vector3(-21, 1, 6), RaceRivalWaypoint.WaypointType.Run, grapple);
        dash.actions = new[] { new RaceRivalWaypoint.WaypointAction { type = RaceRivalWaypoint.ActionType.Dash, delay = 0.2f } };
        var jump = Waypoint("RivalWaypoint2", new Vector3(-21, 1, -4), RaceRivalWaypoint.WaypointType.Jump, dash);
        var first = Waypoint("RivalWaypoint1", new Vector3(-21, 1, -14), RaceRivalWaypoint.WaypointType.Run, jump);
        // A block in the rival's lane that it runs into and can't pass: after the waypoint's reach time it is moved on.
        LevelScene.Box("RivalBlock", new Vector3(-21, 1.5f, -9), new Vector3(2, 3, 0.5f));

        var racing = new GameObject("RaceManager").AddComponent<RaceManager>();
        racing.player = player.gameObject;
        racing.rivals = new[] { rival.gameObject };
        racing.playerStartPoint = Point("PlayerStart", new Vector3(-25, 0.8f, -20));
        racing.rivalStartPoints = new[] { Point("RivalStart", new Vector3(-21, 0.8f, -20)) };
        // next now holds the first checkpoint, at z -10.
        racing.StartCheckpoint = next;
        racing.StartWaypoints = new[] { first };
        // The end spot is 2 past the finish gate at z 20.
        racing.endCheckpoint = Point("RaceEnd", new Vector3(-23, 0.8f, 22));
        // The end spot's up is where its camera looks (south) and racers face the other way; its local z is sideways.
        racing.endCheckpoint.rotation = Quaternion.LookRotation(Vector3.right, Vector3.back);
        racing.endWalkOffset = new Vector3(0, -2, 0);
        racing.endCamPos = new Vector3(-1.5f, -6, 0);
        // A FunctionMover object at the origin; raceEndEvent moves the camera to it.
        racing.endCam = new GameObject("RaceEndCamera").AddComponent<FunctionMover>();
        racing.mainCam = camera;
        racing.countdownText = hud.countdownText;
        racing.positionText = hud.racePositionText;
        racing.finishText = hud.raceFinishText;
        racing.restartText = hud.raceRestartText;
        racing.raceEndEvent.AddPersistentListener(camera.GetComponent<CameraController>(), "TransitionTo", racing.endCam);
        // Winning and losing both return to gameplay mode.
        racing.resultsEndEvent.AddPersistentListener(modes, "ActivateMode", gameplay);
        racing.resultsEndEventLoss.AddPersistentListener(modes, "ActivateMode", gameplay);

        // The flag is a 0.2 by 2 pole at (2, 1, -3), reached within the 2.5 radius below.
        var flag = LevelScene.Box("RaceFlag", new Vector3(2, 1, -3), new Vector3(0.2f, 2, 0.2f));
        var prompt = Ui.Node("InteractCanvas", flag.transform);
        Ui.Label(prompt.transform, "Prompt", "");
        var way = flag.AddComponent<Interactable>();
        way.interactCanvas = prompt;
        way.radius = 2.5f;
        way.interactEvent.AddPersistentListener(modes, "ActivateMode", racing);
    }

    /// <summary>The crowd: walkers on a loop of waypoints (one branch leads into a pond), sitters on two chairs, standers in a zone.</summary>
    static void Crowd(GameObject level, CharacterSimple player)
    {
        NPCWaypoint Waypoint(string name, Vector3 position)
        {
            var w = new GameObject(name, typeof(NPCWaypoint)).GetComponent<NPCWaypoint>();
            w.transform.position = position;
            w.radius = 1;
            return w;
        }
        // The loop is a rectangle with corners at x -5 and -1.5, z 3 and 15, walked 0, 1, 2, 3.
        var loop = new[] { Waypoint("Waypoint0", new Vector3(-5, 0, 3)), Waypoint("Waypoint1", new Vector3(-5, 0, 15)), Waypoint("Waypoint2", new Vector3(-1.5f, 0, 15)), Waypoint("Waypoint3", new Vector3(-1.5f, 0, 3)) };
        // The modulo wraps the last waypoint to the first: 3 leads to 0.
        for (int i = 0; i < loop.Length; i++) loop[i].nextPoint = loop[(i + 1) % loop.Length];
        // Waypoint1 also branches to a pond waypoint at (-5.5, 0, 20), which rejoins the loop at
        // waypoint0.
        loop[1].alternatePoint = Waypoint("PondWaypoint", new Vector3(-5.5f, 0, 20));
        loop[1].alternatePoint.nextPoint = loop[0];
        // The pond trigger sits exactly on the branch waypoint and carries the water tag and
        // layer.
        var pond = LevelScene.Box("Pond", new Vector3(-5.5f, 0.5f, 20), new Vector3(3, 1, 3));
        pond.GetComponent<BoxCollider>().isTrigger = true;
        pond.tag = LayerInfo.waterTag;
        pond.layer = LayerInfo.waterLayer;

        var chairs = new Transform[2];
        for (int i = 0; i < chairs.Length; i++)
        {
            // Two chairs at x -7, z 10 and 11.2, both facing +x.
            chairs[i] = LevelScene.Box("Chair" + i, new Vector3(-7, 0.25f, 10 + 1.2f * i), new Vector3(0.8f, 0.5f, 0.8f)).transform;
            chairs[i].rotation = Quaternion.LookRotation(Vector3.right, Vector3.up);
        }
        var zone = LevelScene.Box("StandZone", new Vector3(-4.5f, 0.5f, 26), new Vector3(3, 1, 3));
        zone.GetComponent<BoxCollider>().isTrigger = true;
        // The stand zone is centred at (-4.5, 0.5, 26) and faces south.
        zone.AddComponent<StandZone>().standDir = Vector3.back;

        var npcs = level.AddComponent<NPCManager>();
        npcs.prefabs = new[] { NpcPrefab("Walker"), NpcPrefab("Stroller") };
        // Three walkers, two sitters matching the two chairs, and two standers.
        npcs.npcCount = 3; npcs.npcSitCount = 2; npcs.npcStandCount = 2;
        npcs.chairs = chairs;
        // A ChairGroup has only its copying constructor; the scene's data makes it as the serializer does.
        var group = (ChairGroup)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ChairGroup));
        // The List constructor copies the array, so the group's list is separate from npcs.chairs;
        // its prefab list starts empty.
        group.chairs = new System.Collections.Generic.List<Transform>(chairs);
        group.prefabs = new System.Collections.Generic.List<GameObject>();
        npcs.chairGroups = new[] { group };
        npcs.standZones = new[] { zone.GetComponent<BoxCollider>() };
        npcs.player = player.transform;
    }

    static GameObject NpcPrefab(string name) => EngineHost.Asset(() =>
    {
        // Rigidbody, capsule and Animator come with the constructor; the Ignore Raycast layer is
        // set in the initializer.
        var go = new GameObject(name, typeof(Rigidbody), typeof(CapsuleCollider), typeof(Animator)) { layer = LayerMask.NameToLayer("Ignore Raycast") };
        // The capsule is 1.6 high with radius 0.3, matching the 1.6 high body box.
        go.GetComponent<CapsuleCollider>().height = 1.6f;
        go.GetComponent<CapsuleCollider>().radius = 0.3f;
        var body = Player.Child("Body", go.transform, typeof(MeshFilter), typeof(MeshRenderer));
        body.GetComponent<MeshFilter>().sharedMesh = Mesh.Box(new Vector3(0.5f, 1.6f, 0.3f));
        var npc = go.AddComponent<NPC>();
        npc.body = body.transform;
        npc.hitSound = Player.Sound("HitSound", go.transform, 0.3f);
        npc.yellSound = Player.Sound("YellSound", go.transform, 0.5f);
        npc.hitClips = new[] { AudioClip.Silent("Hit", 0.3f) };
        npc.targetSpeed = 1.5f; npc.accel = 0.2f; npc.sideVelDecel = 0.5f; npc.turnRate = 4;
        npc.stumbleDuration = 1; npc.stumbleForce = 0.3f; npc.animWalkSpeed = 1;
        // A sitting NPC is raised 0.55 above its seat.
        npc.sitOffset = new Vector3(0, 0.55f, 0);
        npc.groundCastDistance = 1.2f; npc.groundMask = LayerMask.GetMask("Default"); npc.groundedDrag = 7;
        // A stumble plays the NPC's own hit sound.
        npc.StumbleEvent.AddPersistentListener(npc, "PlayHitSound");
        return go;
    });
}
