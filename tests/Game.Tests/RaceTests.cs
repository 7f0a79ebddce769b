/*
 * Checks the Hub race: the start and countdown, the rival's waypoint run, checkpoint visibility,
 * the place text, finishing and restarting. StartRace loads the Hub, walks to the race flag,
 * presses E and waits for the race mode, filling the shared static player and rival fields. Go
 * waits for "GO!" on screen, and RunToTheFinish holds W until the screen shows a place.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestData;

[Collection("Engine")]
public class RaceTests
{
    /// <summary>
    /// Set by StartRace, which every test calls first.
    /// </summary>
    static CharacterSimple player, rival;

    static Animator Anim(CharacterSimple cs) => cs.GetComponent<CharacterAnimation>().characterHolder.GetComponentInChildren<Animator>();

    static RaceManager Race => Object.FindObjectOfType<RaceManager>();

    /// <summary>The Hub, the race flag's prompt reached and E pressed: the race starts behind the fade.</summary>
    static void StartRace()
    {
        player = Scene("Hub");
        rival = Game.Find("Rival").GetComponent<CharacterSimple>();
        Game.Hold(new[] { KeyCode.S }, 20);
        Game.Frames(10);
        Game.Press(KeyCode.E);
        // Waits until the current mode is the RaceManager before any test reads race state.
        Assert.True(Until(() => Object.FindObjectOfType<ModeManager>().currentMode is RaceManager));
    }

    static void Go() => Assert.True(Until(() => Game.Screen().Contains("GO!"), 400));

    static void RunToTheFinish()
    {
        Assert.True(HoldUntil(KeyCode.W, () => Game.Screen().Contains("Place!"), 600));
    }

    [Fact]
    public void StartingPlacesTheRacersAndCountsDownAndNobodyMovesBeforeGo()
    {
        StartRace();
        Assert.Equal(new Vector3(-25, 0.8f, -20), player.transform.position);
        Assert.Equal(new Vector3(-21, 0.8f, -20), rival.transform.position);
        var seen = new List<string>();
        // W is held during the countdown to prove nobody moves before GO!, then cleared at the end
        // so it does not stay held.
        EngineHost.held.Add(KeyCode.W);
        Assert.True(Until(() =>
        {
            var text = Race.countdownText;
            // Adds text only when it differs from the last entry, so each countdown step is
            // recorded once; seen[^1] is the last element.
            if (text.enabled && (seen.Count == 0 || seen[^1] != text.text)) seen.Add(text.text);
            // Until GO!, both racers must stay within 0.1 of z -20.
            if (text.text != "GO!") Assert.True(Mathf.Abs(player.transform.position.z + 20) < 0.1f && Mathf.Abs(rival.transform.position.z + 20) < 0.1f, "nobody moves before GO!");
            return text.text == "GO!";
        }, 400));
        Assert.Equal(new[] { "3", "2", "1", "GO!" }, seen);
        Game.Frames(30);
        EngineHost.held.Clear();
        Assert.True(player.transform.position.z > -19 && rival.transform.position.z > -19);
    }

    [Fact]
    public void TheRivalRunsItsWaypointsJumpingDashingGrapplingAndIsMovedOnWhenStuck()
    {
        StartRace();
        var did = new HashSet<string>();
        rival.jumpEvent.AddListener(() => did.Add("jump"));
        rival.dashEvent.AddListener(() => did.Add("dash"));
        rival.grappleLaunchEvent.AddListener(d => did.Add("grapple"));
        Go();
        // The rival counts as moved on when its Rigidbody turns kinematic, then runs on past z -8
        // once it is not kinematic again.
        Assert.True(Until(() => rival.rb.isKinematic, 400), "stuck at the block, it is moved on");
        Assert.True(Until(() => !rival.rb.isKinematic && rival.transform.position.z > -8));
        Assert.True(Until(() => rival.transform.position.z > 25, 600), "it runs past the finish");
        // did is a set, so it is sorted before being compared with the three actions in
        // alphabetical order.
        Assert.Equal(new[] { "dash", "grapple", "jump" }, did.OrderBy(d => d));
    }

    [Fact]
    public void OnlyTheNextCheckpointShowsAndThePlaceTextFollowsThePlayer()
    {
        StartRace();
        // A Func so the enabled checkpoint renderers are queried again at each call.
        var shown = new System.Func<string[]>(() => Object.FindObjectsOfType<RaceCheckpoint>().Where(c => c.GetComponent<MeshRenderer>().enabled).Select(c => c.name).ToArray());
        Assert.Equal(new[] { "RaceCheckpoint1" }, shown());
        Go();
        Assert.True(Until(() => Game.Screen().Contains("  2nd"), 10), "the rival leads off");
        EngineHost.held.Add(KeyCode.W);
        Assert.True(Until(() => player.transform.position.z > -9.5f));
        Game.Frames(2);
        Assert.Equal(new[] { "RaceCheckpoint2" }, shown());
        Assert.True(Until(() => Game.Screen().Contains("  1st")), "ahead of the stuck rival");
        EngineHost.held.Clear();
    }

    [Fact]
    public void FinishingShowsThePlaceAndEmotesThenReturnsAndRespawnRestarts()
    {
        StartRace();
        Go();
        RunToTheFinish();
        Assert.Contains("1st Place!", Game.Screen());
        Assert.True(Until(() => Anim(player).GetBool("EmoteVictory"), 300), "the winner's emote");
        Assert.True(Until(() => Object.FindObjectOfType<ModeManager>().currentMode is MainGameplay, 400));

        StartRace();
        Go();
        Game.Hold(new[] { KeyCode.W }, 40);
        Game.Press(KeyCode.R);
        // Either line ending after "  3" is accepted, since the countdown restarting is all that
        // matters here.
        Assert.True(Until(() => Game.Screen().Contains("  3\n") || Game.Screen().Contains("  3\r"), 60), "the Respawn key restarts the race");
        Assert.Equal(-20, player.transform.position.z, 1);
        Go();
        // With no input after GO!, the rival wins first, then the player finishes second.
        Assert.True(Until(() => Anim(rival).GetBool("EmoteVictory"), 1500), "the rival wins and shows it");
        RunToTheFinish();
        Assert.Contains("2nd Place!", Game.Screen());
        Assert.True(Until(() => Anim(player).GetBool("EmoteLoss"), 300), "the loser's emote");
    }
}
