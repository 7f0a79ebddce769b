/*
 * Drives Level1 with timed key holds and frame steps to check checkpoint lights and respawn
 * points, and deaths by pit, death zone and water. It also checks the hundredths-flooring time
 * format and the level-end flow: the timer stops, the record is saved, and a personal ghost is
 * recorded and replayed. Each test starts its scene through the TestData helpers, moves the game
 * on with Game, and reads positions, flags and screen text. The shared "Engine" collection keeps
 * these tests from running in parallel, since they share static state such as LevelTimer and
 * GlobalSettings.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TestData;

[Collection("Engine")]
public class CheckpointTests
{
    static CharacterSimple Level() => Scene("Level1");

    /// <summary>
    /// Swaps Game.Hold's argument order so the frame count comes first and the keys can be listed
    /// as params.
    /// </summary>
    static void Hold(int frames, params KeyCode[] keys) => Game.Hold(keys, frames);

    /// <summary>
    /// A checkpoint counts as lit when the light cone under its CheckpointEffects is active.
    /// </summary>
    static GameObject Light(string checkpoint) => Game.Find(checkpoint).GetComponentInChildren<CheckpointEffects>().lightCone;

    /// <summary>
    /// Horizontal distance only, with height projected away. For example, a = (1, 5, 0) and b = (0,
    /// 0, 0) give 1, so a player standing on a raised checkpoint still matches.
    /// </summary>
    static float Flat(Vector3 a, Vector3 b) => Vector3.ProjectOnPlane(a - b, Vector3.up).magnitude;

    [Fact]
    public void RunningThroughCheckpointsLightsTheLatestAndRespawnReturnsToIt()
    {
        var player = Level();
        // Holding S lowers z, and 50 frames carry the player past Checkpoint1. The 60 frames after
        // that let the light come on and reach a z scale of 1.
        Hold(50, KeyCode.S);
        Assert.True(player.transform.position.z < -7);
        Game.Frames(60);
        Assert.True(Light("Checkpoint1").activeSelf);
        Assert.Equal(1f, Light("Checkpoint1").transform.localScale.z);

        Hold(60, KeyCode.S);
        Game.Frames(70);
        Assert.False(Light("Checkpoint1").activeSelf, "the previous checkpoint's light goes off");
        Assert.True(Light("Checkpoint2").activeSelf);

        // The player steps off the checkpoint with D before R, so the respawn check proves an
        // actual move back to Checkpoint2.
        Hold(30, KeyCode.D);
        Game.Press(KeyCode.R);
        Assert.True(Flat(player.transform.position, Game.Find("Checkpoint2").transform.position) < 0.1f);
    }

    [Fact]
    public void FallingIntoThePitOrTheDeathZoneRespawnsAtTheLastCheckpointBehindTheFade()
    {
        var player = Level();
        // No checkpoint has been touched yet, so this fall must respawn the player at the level
        // start (the origin).
        Hold(60, KeyCode.A);
        Assert.True(Until(() => player.dead, 100), "fell below the fall limit");
        // The fade is already running while the player is still dead, so the respawn happens
        // behind it.
        Assert.True(Until(() => Object.FindObjectOfType<BlackFadeTransition>().transitioning));
        Assert.True(player.dead, "respawns behind the fade");
        Assert.True(Until(() => !player.dead));
        Assert.True(Flat(player.transform.position, Vector3.zero) < 0.1f);
        Game.Frames(150);

        // Reaching Checkpoint1 first means the death-zone respawn below must come back there and
        // not to the start.
        Hold(50, KeyCode.S);
        Game.Frames(30);
        Hold(40, KeyCode.A);
        Assert.True(player.dead, "the death zone kills");
        Assert.True(Until(() => !player.dead));
        Assert.True(Flat(player.transform.position, Game.Find("Checkpoint1").transform.position) < 0.1f);
    }

    [Fact]
    public void WaterSplashesAndThePlayerRespawnsAfterTheDrownDelay()
    {
        var player = Level();
        var splash = Object.FindObjectOfType<LevelManager>().splashParticles;
        // HoldUntil keeps D held until drowning turns true. The splash must sit within 2 units
        // horizontally of x = 27.5.
        Assert.True(HoldUntil(KeyCode.D, () => player.drowning));
        Assert.True(splash.isEmitting);
        Assert.True(Flat(splash.transform.position, new Vector3(27.5f, 0, 0)) < 2f);
        Assert.True(Until(() => !player.dead));
        Assert.True(Flat(player.transform.position, Vector3.zero) < 0.1f);
    }

    [Fact]
    public void TimeFormatFloorsTheHundredths()
    {
        // Hundredths are floored, not rounded: 12.996 gives 12.99 and not 13.00. 125.5 s splits
        // into 2 minutes and 5.50 s.
        Assert.Equal("00:12.99", F.TimeFormat(12.996f));
        Assert.Equal("02:05.50", F.TimeFormat(125.5f));
    }
}

[Collection("Engine")]
public class LevelEndTests
{
    /// <summary>Level1 played from level select, the player risen in.</summary>
    static void Play(bool ghost)
    {
        // Opens Play only when level select isn't already active. This lets a second run start
        // straight from the level select that Continue returns to.
        if (!(Object.FindObjectOfType<MenuManager>().GetActiveMenu() is LevelSelectMenu)) Open("Play");
        Open("Level1", 1);
        if (ghost)
        {
            // Game.Set reports whether the toggle was found and set. Both toggles are turned on
            // only for a run that should load the saved personal ghost.
            Assert.True(Game.Set("GhostsToggle", "true"));
            Assert.True(Game.Set("PersonalToggle", "true"));
        }
        Open("PlayLevel", 200);
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ReachingTheGoalStopsTheTimerShowsTheTimeAndSavesTheRecord()
    {
        string dir = TestData.Start();
        Play(false);
        Game.Hold(new[] { KeyCode.S }, 150);
        // Captured right after the goal run. If the value is unchanged 60 frames later, the timer
        // stopped at the goal.
        float time = LevelTimer.LevelTime;
        Game.Frames(60);
        Assert.Equal(time, LevelTimer.LevelTime);
        Game.Frames(150);
        string screen = Game.Screen();
        Assert.Contains("Level complete", screen);
        Assert.Contains(F.TimeFormat(time), screen);
        Assert.Contains("New record!", screen);
        // Only the first three characters of the invariant-culture time are compared, so the saved
        // JSON may carry different float digits. For example, 12.3456 only requires the saved
        // value to start with "12.".
        Assert.Contains("\"personalTimeRecord\":" + time.ToString(System.Globalization.CultureInfo.InvariantCulture).Substring(0, 3), TestData.Read(dir, "Global"));

        // Continue must land on MainMenu with level select open and the new time listed there.
        Open("Continue", 200);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.IsType<LevelSelectMenu>(Object.FindObjectOfType<MenuManager>().GetActiveMenu());
        Assert.Contains(F.TimeFormat(time), Game.Screen());
    }

    [Fact]
    public void ARecordRunSavesItsGhostWhichTheNextRunReplaysGrapplesIncluded()
    {
        string dir = TestData.Start();
        // Exceptions logged during both runs are gathered so the test can require none at the end.
        var exceptions = LoggedExceptions();
        Play(false);
        Game.Hold(new[] { KeyCode.S }, 40);
        // Q is pressed for 2 frames while still holding S, so the grapple is aimed along the run
        // (toward negative z).
        Game.Hold(new[] { KeyCode.S, KeyCode.Q }, 2);
        Game.Hold(new[] { KeyCode.S }, 120);
        Game.Frames(150);
        Assert.True(File.Exists(Path.Combine(dir, "Ghosts", "Level1", "PersonalGhost.razorlocks")));
        // The player's input stream holds the recorded press events with their aim direction and
        // the recorded positions. The next run's ghost is compared against these.
        var recorded = Object.FindObjectOfType<CharacterInput>().stream;
        var grapple = recorded.pressEvents.Find(e => e.type == InputStream.PressedInput.Grapple);
        Assert.True(grapple.dir.z < -0.9f, "the player records its grapple aim");
        var path = recorded.positions;

        Open("Continue", 200);
        Play(true);
        var ghost = System.Array.Find(Object.FindObjectsOfType<CharacterSimple>(), c => c.isGhost);
        Assert.NotNull(ghost);
        int grapples = 0;
        Vector3 aim = Vector3.zero;
        // Counts each grapple the ghost replays and keeps the last aim direction.
        ghost.grappleLaunchEvent.AddListener(d => { grapples++; aim = d; });
        Game.Frames(60);
        Assert.True(ghost.transform.position.z < -3, "the ghost runs");
        // Takes the nearest recorded point at all, so only the path is compared, not the timing.
        Assert.True(path.Min(p => (p - ghost.transform.position).magnitude) < 0.2f, "the ghost follows the recorded path");
        Game.Frames(120);
        Assert.Equal(1, grapples);
        Assert.True(aim.z < -0.9f, "the ghost grapples where the player aimed");
        Assert.Empty(exceptions);
    }
}
