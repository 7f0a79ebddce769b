/*
 * Checks Level1's moving parts, movers, rolling block, titan legs, music, ambience and trigger by
 * sampling transforms, audio and materials while frames run. Track records a transform's position
 * at fixed frame steps, and Near compares points within 0.01 units. Each test loads the level
 * through Level, which sets the shared static player; the first test reloads it halfway to start
 * the conveyor check from the beginning.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestData;

/// <summary>
/// In the Engine collection, so xUnit runs these tests one at a time with the others in that
/// collection, as the static player requires.
/// </summary>
[Collection("Engine")]
public class PartsTests
{
    static CharacterSimple player;

    static void Level() => player = Scene("Level1");

    static bool Near(Vector3 a, Vector3 b) => (a - b).magnitude < 0.01f;

    static Transform Part(string name) => Game.Find(name).transform;

    /// <summary>
    /// Advances `every` frames, then records, until at least `frames` have run; with 300 and 5 that
    /// gives 60 samples, while 170 gives 34 samples, and a count that isn't a multiple, such as 7,
    /// runs 10 frames for 2 samples.
    /// </summary>
    static List<Vector3> Track(Transform t, int frames, int every = 5)
    {
        var list = new List<Vector3>();
        for (int i = 0; i < frames; i += every) { Game.Frames(every); list.Add(t.position); }
        return list;
    }

    [Fact]
    public void PlatformsMoveOnTheirCyclesAndCarryThePlayerAndFakeSurfacesPushIt()
    {
        Level();
        var linear = Part("LinearPlatform");
        int ends = 0;
        linear.GetComponent<LinearPlatformCycle>().cycleEnd.AddListener(() => ends++);
        var path = Track(linear, 300);
        // More than 10 samples at the end point, five frames apart, means the platform stays there
        // for many frames rather than passing through.
        Assert.True(path.Count(p => Near(p, new Vector3(8, 0.1f, -16))) > 10, "it reaches the end of its path and pauses there");
        Assert.Equal(1, ends);
        Assert.True(Track(linear, 170).Any(p => p.z > -8.01f), "then comes back (ping-pong)");
        var piecewise = Track(Part("PiecewisePlatform"), 240);
        Assert.Contains(piecewise, p => Near(p, new Vector3(14, 0.1f, -12)));
        Assert.Contains(piecewise, p => Near(p, new Vector3(18, 0.1f, -12)));

        Game.Hold(new[] { KeyCode.D }, 50);
        Game.Frames(20);
        Game.Hold(new[] { KeyCode.S }, 50);
        Assert.True(Mathf.Abs(player.transform.position.x - 8) < 1.2f);
        Vector3 riding = Vector3.zero, carried = Vector3.zero;
        // Runs up to 400 frames and stops once 2 units of carry along z are reached; a frame
        // counts only if the player has ground velocity and the platform moved, so standing still
        // is not taken for riding.
        for (int i = 0; i < 400 && Mathf.Abs(carried.z) < 2; i++)
        {
            Vector3 before = player.transform.position, platform = linear.position;
            Game.Frames(1);
            if (player.groundVel.sqrMagnitude > 0 && linear.position != platform) { riding += linear.position - platform; carried += player.transform.position - before; }
        }
        Assert.True(Mathf.Abs(carried.z) >= 2, "a player standing on the platform is carried with it");
        // The player's movement must be 80% to 120% of the platform's; for example 2.2 carried
        // over 2.5 ridden gives 0.88.
        Assert.InRange(carried.z / riding.z, 0.8f, 1.2f);

        // The level is reloaded so the conveyor check starts from the spawn point, not from the
        // platform.
        Level();
        var conveyor = Part("Conveyor");
        Assert.True(HoldUntil(KeyCode.D, () => player.transform.position.x > 19.5f));
        Game.Frames(20);
        Assert.True(HoldUntil(KeyCode.S, () => player.transform.position.z < -7.5f));
        Game.Frames(10);
        float z = player.transform.position.z;
        Game.Frames(30);
        Assert.True(player.transform.position.z < z - 1, "the conveyor pushes the player along its velocity");
        // The conveyor pushes the player but must itself stay at its placed position.
        Assert.Equal(new Vector3(20, 0.1f, -10), conveyor.position);
    }

    [Fact]
    public void MoversMoveAndTurnTheirObjectsAndTheRollingBlockTipsEdgeByEdge()
    {
        Level();
        var heights = Track(Part("SimpleMover"), 120).Select(p => p.y).ToList();
        Assert.True(heights.Max() > 3.8f && heights.Min() < 2.2f, "SimpleMove oscillates along its path");
        var spinner = Part("Spinner");
        Vector3 forward = spinner.forward;
        Game.Frames(30);
        // In 30 frames the spinner's forward must turn between 40 and 50 degrees.
        Assert.InRange(Vector3.Angle(forward, spinner.forward), 40, 50);
        var tumbler = Part("Tumbler");
        Vector3 up = tumbler.up;
        Game.Frames(30);
        Assert.True(Vector3.Angle(up, tumbler.up) > 5);
        // Sampled every frame, not every fifth, so the exact point (20, 3, -24) is not stepped
        // over.
        Assert.Contains(Track(Part("Lerper"), 180, 1), p => Near(p, new Vector3(20, 3, -24)));

        var block = Part("RollingBlock");
        var sound = block.GetComponent<AudioSource>();
        var positions = new List<Vector3>();
        var volumes = new List<float>();
        for (int i = 0; i < 300; i++) { Game.Frames(1); positions.Add(block.position); volumes.Add(sound.volume); }
        // The block must rest on three points one unit apart along z, one per roll over an edge.
        foreach (float z in new[] { -20f, -19f, -18f }) Assert.Contains(positions, p => Near(p, new Vector3(24, 0.5f, z)));
        Assert.True(positions.Max(p => p.y) > 0.6f, "it tips over an edge");
        // Volume must reach above 0.9 while rolling and fall below 0.05 at rest.
        Assert.True(volumes.Max() > 0.9f && volumes.Min() < 0.05f, "its sound follows its roll");
    }

    [Fact]
    public void TheTitansLegsFindTheGroundAndStepHoldingItsBodyUp()
    {
        Level();
        var titan = Object.FindObjectOfType<Titan>();
        var leg = Part("Leg0");
        var steps = Track(leg, 180);
        // After 180 frames every leg must be grounded while the body stays between 2 and 3 units
        // high.
        Assert.All(titan.legs, l => Assert.True(l.grounded));
        Assert.InRange(titan.transform.position.y, 2, 3);
        Assert.True(steps.Max(p => p.y) - steps.Min(p => p.y) > 0.3f, "the legs step");
    }

    [Fact]
    public void MusicPlaysTheIntroThenLoopsTheMainPartOnTheTwoSources()
    {
        Level();
        var music = Object.FindObjectOfType<MusicPlayer>();
        var song = music.songs[0];
        Game.Frames(60);
        Assert.Equal(song.intro, music.sources[0].clip);
        Assert.True(music.sources[0].isPlaying);
        // The intro length in seconds times 60 gives the frames to run, plus 10 more; for example
        // a 4-second intro runs 250 frames.
        Game.Frames((int)(song.GetIntroTime() * 60) + 10);
        Assert.Equal(song.main, music.sources[1].clip);
        Assert.True(music.sources[1].isPlaying && !music.sources[0].isPlaying);
        Game.Frames((int)(song.GetMainTime() * 60));
        // After one more main-part length, source 0 holds the main clip again, so the two sources
        // take turns.
        Assert.Equal(song.main, music.sources[0].clip);
        Assert.True(music.sources[0].isPlaying, "the main part goes on on the other source");
    }

    [Fact]
    public void AmbiencePartsFollowTheCameraAnimateAndTheTriggerFiresForThePlayerOnly()
    {
        Level();
        var mixer = Persistent.Prefab.GetComponent<AudioManager>().masterMixer;
        // The waterfall volume is read at the start so it can be compared once the player has
        // moved.
        Assert.True(mixer.GetFloat("WaterfallVolume", out float far));
        var river = Part("River").GetComponent<MeshRenderer>().sharedMaterial;
        var offset = river.GetTextureOffset("_MainTex");
        var flag = Part("Flag").GetComponent<SpriteRenderer>();
        var icon = Part("CollectibleIcon").GetComponent<UnityEngine.UI.Image>();
        var dust = Part("CameraParticles").position;
        Game.Frames(7);
        Assert.NotEqual(offset, river.GetTextureOffset("_MainTex"));
        Assert.NotNull(flag.sprite);
        Assert.NotNull(icon.sprite);
        Assert.Null(Game.Find("EditorOnlyMarker"));
        Assert.True(Part("Wind").GetComponent<AudioSource>().isPlaying);
        // The wind and waterfall sources must be at different playback times.
        Assert.NotEqual(Part("Wind").GetComponent<AudioSource>().time, Part("Waterfall").GetComponent<AudioSource>().time);

        int fired = 0;
        Part("TriggerVolume").GetComponent<TriggerEvent>().trigger.AddListener(() => fired++);
        // A body on the enemy layer is placed at (0, 1, -10), and fired must stay 0, since the
        // trigger answers the player only.
        var probe = new GameObject("Probe", typeof(Rigidbody), typeof(SphereCollider)) { layer = LayerInfo.enemyLayer };
        probe.transform.position = new Vector3(0, 1, -10);
        Game.Frames(2);
        Assert.Equal(0, fired);
        Game.Hold(new[] { KeyCode.S }, 80);
        // Walking south for 80 frames must fire the trigger exactly once.
        Assert.Equal(1, fired);
        Assert.NotEqual(dust, Part("CameraParticles").position);
        mixer.GetFloat("WaterfallVolume", out float near);
        Assert.NotEqual(far, near);
    }
}
