/*
 * Loads Level1, drives the player with held keys and direct calls, then checks that its animation,
 * sounds, effects, outfit, hair, face and shadow follow what it does. Each test first calls Level,
 * which fills the static player and anim fields that every helper here reads, so Level must run
 * before Animator is used. Checks read Animator parameters, component flags, material values and
 * transforms after a number of frames has run. Event counts come from listeners added before the
 * actions that should fire them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestData;

/// <summary>
/// Being in the Engine collection keeps xUnit from running these tests in parallel with others in
/// it, which the shared static player and anim fields rely on.
/// </summary>
[Collection("Engine")]
public class LooksTests
{
    static CharacterSimple player;
    static CharacterAnimation anim;
    /// <summary>
    /// Looked up again on every read rather than cached, so it always finds the Animator now under
    /// the holder.
    /// </summary>
    static Animator Animator => anim.characterHolder.GetComponentInChildren<Animator>();

    static void Level()
    {
        player = Scene("Level1");
        anim = player.GetComponent<CharacterAnimation>();
    }

    /// <summary>
    /// Puts the frame count first so the keys can be given as params, then passes them to Game.Hold
    /// in its own order.
    /// </summary>
    static void Hold(int frames, params KeyCode[] keys) => Game.Hold(keys, frames);

    [Fact]
    public void AnimationFollowsTheMovesAndItsEventsReachTheirUnityEvents()
    {
        Level();
        var events = anim.characterHolder.GetComponentInChildren<CharAnimEvents>();
        // All four keys are preset to zero because the increments in the listeners would throw
        // KeyNotFoundException on a missing key.
        var count = new Dictionary<string, int> { ["step"] = 0, ["land"] = 0, ["idle"] = 0, ["emote"] = 0 };
        events.StepEvent.AddListener(() => count["step"]++);
        events.LandEvent.AddListener(() => count["land"]++);
        events.idleAnimEndEvent.AddListener(() => count["idle"]++);
        events.emoteAnimEndEvent.AddListener(() => count["emote"]++);
        // Checked before any key is held, since the idle check needs the player standing still for
        // up to 400 frames.
        Assert.True(Until(() => count["idle"] > 0, 400), "standing still, an idle plays to its end");

        Hold(40, KeyCode.W);
        Assert.True(Animator.GetBool("Grounded") && Animator.GetFloat("MoveBlend") > 0.5f);
        Assert.True(count["step"] >= 1, "running steps");
        Hold(10, KeyCode.W, KeyCode.D);
        // Turning with W and D must tilt the holder's up more than one degree away from world up.
        Assert.True(Vector3.Angle(anim.characterHolder.up, Vector3.up) > 1, "the holder leans into the turn");
        Hold(10, KeyCode.Space);
        Assert.True(Animator.GetBool("Jump"));
        Assert.True(Until(() => player.grounded && count["land"] > 0));
        Hold(2, KeyCode.LeftShift);
        Assert.True(Animator.GetBool("DashStart"));
        Game.Frames(40);
        // The largest angle seen over the next 30 frames is kept, not the last one, because a full
        // spin can end near the starting direction.
        var back = anim.holderChildBack;
        Hold(2, KeyCode.K);
        Assert.True(Animator.GetBool("Spinning"));
        float turned = 0;
        for (int i = 0; i < 30; i++) { Game.Frames(1); turned = Mathf.Max(turned, Vector3.Angle(back, anim.holderChildBack)); }
        Assert.True(turned > 90, "the model spins in its holder");
        Game.Frames(40);
        Hold(2, KeyCode.Q);
        Assert.True(Animator.GetBool("GrappleLaunch"));
        player.Damage(Vector3.up);
        Assert.True(Animator.GetBool("Hurt"));
        anim.PlayEmote("EmoteVictory");
        Assert.True(Until(() => count["emote"] > 0, 120));

        Game.Frames(150);
        float before = anim.characterHolder.position.y;
        player.Die();
        Assert.True(Animator.GetBool("Dead"));
        Game.Frames(60);
        // The holder must be more than 0.3 units above its pre-death height after 60 frames.
        Assert.True(anim.characterHolder.position.y > before + 0.3f, "the death arc lifts the holder");
    }

    [Fact]
    public void SoundsLoopWhileSpinningAndDashingAndEffectsShowDamageAndTheAngelRises()
    {
        Level();
        var audio = player.GetComponent<CharacterAudio>();
        var fx = player.GetComponent<CharacterEffects>();
        Hold(2, KeyCode.K);
        Game.Frames(3);
        Assert.True(audio.spinSnd.snd.isPlaying && fx.spinParticles.particles.isEmitting);
        Assert.True(fx.spinBlurMats[0].GetFloat("_Cutoff") < 1, "the spin blur shows");
        Game.Frames(60);
        Assert.False(audio.spinSnd.snd.isPlaying);
        Assert.Equal(1, fx.spinBlurMats[0].GetFloat("_Cutoff"));
        // Twenty frames of W come before Shift so the dash starts from a run.
        Hold(20, KeyCode.W);
        Hold(2, KeyCode.W, KeyCode.LeftShift);
        Game.Frames(2);
        Assert.True(audio.dashSnd.snd.isPlaying && fx.dashParticles.particles.isEmitting);
        Assert.True(fx.dashMat.GetFloat("_Cutoff") < 1, "the dash blur shows");
        Hold(30, KeyCode.W);
        Assert.False(float.IsNaN(fx.dashBlurHolder.localScale.y), "the dash blur's length");
        // The four rotation components are added, so a NaN in any one of them makes the sum NaN
        // and fails that segment, named in the message.
        Assert.All(player.GetComponent<HairControl>().hairSegments, segment =>
            Assert.False(float.IsNaN(segment.transform.rotation.x + segment.transform.rotation.y + segment.transform.rotation.z + segment.transform.rotation.w), segment.transform.name));
        Hold(10, KeyCode.W, KeyCode.LeftControl);
        Assert.True(audio.skidSnd.snd.isPlaying, "a crouch slide at speed skids");

        Game.Frames(120);
        player.Damage(Vector3.up);
        Game.Frames(2);
        Assert.True(fx.damageMesh.activeSelf, "the damage flash");
        player.Die();
        var angel = Game.Find("Angel(Clone)");
        Assert.NotNull(angel);
        float y = angel.transform.position.y;
        Game.Frames(60);
        Assert.True(angel.transform.position.y > y + 0.2f, "the angel rises");
        Assert.Equal("OutfitSmoothBody", angel.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.name);
    }

    [Fact]
    public void TheOutfitAndBladeArePutOnAndHairAndFaceFollowTheMotion()
    {
        Level();
        var wearer = player.GetComponent<OutfitWearer>();
        Assert.Equal(wearer.startOutfit.body, wearer.bodyMesh.sharedMesh);
        Assert.Equal(wearer.startOutfit.BodyMats, wearer.bodyMesh.sharedMaterials);
        Assert.Equal(wearer.startOutfit.headGear, wearer.headGearMesh.sharedMesh);
        Assert.False(Game.Find("HairBack").GetComponent<LooseSwinger>().enabled, "the outfit hides that hair");
        Assert.True(Game.Find("Ponytail").GetComponent<LooseSwinger>().enabled);
        Assert.Equal("SkinJacket", Game.Find("Skin").GetComponent<SkinnedMeshRenderer>().sharedMesh.name);
        var equipper = player.GetComponent<BladeEquipper>();
        Assert.Equal(equipper.blade.blade, equipper.bladeRend.GetComponent<MeshFilter>().sharedMesh);
        // Dash damage must equal 0.4 plus the blade's own dash damage, to three decimals; for
        // example a blade giving 0.15 means 0.55.
        Assert.Equal(0.4f + equipper.blade.props.dashDamage, player.props.dashDamage, 3);
        Assert.Equal(Game.Find("Cap").transform.parent, anim.head);

        var hair = player.GetComponent<HairControl>().hairSegments[2].transform;
        var swing = Game.Find("Ponytail").transform;
        // Both rotations are taken before running so the swing is measured from rest.
        Quaternion hairRot = hair.rotation, swingRot = swing.rotation;
        Hold(30, KeyCode.W);
        Assert.True(Quaternion.Angle(hairRot, hair.rotation) > 5 && Quaternion.Angle(swingRot, swing.rotation) > 1, "hair and loose parts swing");

        var face = Game.Find("Face").GetComponent<SkinnedMeshRenderer>();
        var control = face.GetComponent<FaceControl>();
        // A blink counts once the eyelid-close blend shape weight passes 50 within 300 frames.
        Assert.True(Until(() => face.GetBlendShapeWeight(control.eyelidClose) > 50, 300), "the face blinks");
        Hold(20, KeyCode.W, KeyCode.A);
        Assert.True(face.GetBlendShapeWeight(control.eyeLeft) > 0 || face.GetBlendShapeWeight(control.eyeRight) > 0, "the eyes look aside on a turn");
    }

    [Fact]
    public void TheShadowLiesUnderThePlayerAndComesBackAfterAGap()
    {
        Level();
        var shadow = Game.Find("Shadow");
        var rend = shadow.GetComponent<MeshRenderer>();
        Assert.Equal(0.02f, shadow.transform.position.y, 2);
        // Only the horizontal offset is measured, since the shadow sits near y 0.02 while the
        // player stands higher.
        Assert.True(Vector3.ProjectOnPlane(shadow.transform.position - player.transform.position, Vector3.up).magnitude < 0.1f);
        Assert.True(HoldUntil(KeyCode.D, () => player.transform.position.x > 3));
        Assert.True(HoldUntil(KeyCode.S, () => player.transform.position.z < -31, 400), "off the south edge");
        Game.Frames(5);
        // After leaving the south edge, with no ground below, the shadow renderer must be off.
        Assert.False(rend.enabled, "no ground below");
        // The player must die from the fall and then respawn before the renderer is checked again.
        Assert.True(Until(() => player.dead, 300));
        Assert.True(Until(() => !player.dead, 400));
        Game.Frames(5);
        Assert.True(rend.enabled, "over the ground again, the shadow shows");
    }
}
