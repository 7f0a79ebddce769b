/*
 * Checks Level1's pickups, crate, powerup givers, hidden bridge and spikes by running the player
 * with keys and reading the CollectibleManager, collectible objects, player flags and the screen
 * text. Level returns the freshly loaded player instead of storing it, so each test keeps its own
 * reference and reloads with a second Level call. Spin holds K briefly and waits, and RunEastTo
 * holds D until a given x, asserting that it got there.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static TestData;

[Collection("Engine")]
public class PickupTests
{
    static CharacterSimple Level() => Scene("Level1");

    /// <summary>Runs east (D) until the player passes x.</summary>
    static void RunEastTo(CharacterSimple player, float x) => Assert.True(HoldUntil(KeyCode.D, () => player.transform.position.x >= x));

    /// <summary>
    /// Two frames of K start the spin and five more frames let its hits land before anything is
    /// checked.
    /// </summary>
    static void Spin() { Game.Hold(new[] { KeyCode.K }, 2); Game.Frames(5); }

    static CollectibleManager Collectibles => Object.FindObjectOfType<CollectibleManager>();

    /// <summary>
    /// Lists only the Collectible objects that exist now, so picked-up ones no longer count.
    /// </summary>
    static Collectible[] Active => Object.FindObjectsOfType<Collectible>();

    [Fact]
    public void NearbyTreacleFliesToThePlayerAndTheHudCounts()
    {
        var player = Level();
        int allPartial = 0;
        Collectibles.allPartialCollectedEvent.AddListener(() => allPartial++);
        Assert.Contains("0 / 2", Game.Screen());
        RunEastTo(player, 1.2f);
        // Takes the pickup with the smallest x left in the scene, then checks it rises within
        // three frames.
        var flying = Active.OrderBy(c => c.transform.position.x).First();
        Vector3 start = flying.transform.position;
        Game.Frames(3);
        Assert.True(flying.transform.position.y > start.y, "it flies up in an arc toward the player");
        RunEastTo(player, 10.5f);
        Game.Frames(30);
        string screen = Game.Screen();
        // Carriage returns are removed so the match also works when the screen text uses CRLF line
        // ends.
        Assert.Contains("  3\n", screen.Replace("\r", ""));
        Assert.Contains("2 / 2", screen);
        Assert.Equal(1, allPartial);
    }

    [Fact]
    public void RespawningPutsCountsAndPickupsBackAsAtTheLastCheckpoint()
    {
        var player = Level();
        RunEastTo(player, 6);
        Game.Frames(30);
        Assert.Equal(3, Collectibles.GetCollectCount());
        Assert.Equal(1, Collectibles.GetPartialCollectCount());
        Game.Press(KeyCode.R);
        Assert.Equal(0, Collectibles.GetCollectCount());
        Assert.Equal(0, Collectibles.GetPartialCollectCount());
        var back = Active.Select(c => c.transform.position).ToList();
        Assert.Contains(new Vector3(2.5f, 0.5f, 0), back);
        Assert.Contains(new Vector3(6, 0.5f, 0), back);
        // Five pickups must be back, including the two at x 2.5 and 6 that were taken.
        Assert.Equal(5, back.Count);
    }

    [Fact]
    public void SpinBreaksPropsTheCratePaysOutAndALevelResetRestoresThemUntilACheckpoint()
    {
        var player = Level();
        var crate = Game.Find("Crate").GetComponent<Collider>();
        Game.Hold(new[] { KeyCode.A }, 15);
        Spin();
        Assert.False(crate.enabled, "the spin breaks the crate west of the start");
        Game.Frames(60);
        Assert.True(Collectibles.GetCollectCount() >= 4, "the crate's payout, with the combo");
        Game.Press(KeyCode.R);
        Game.Frames(2);
        Assert.True(crate.enabled, "a level reset restores what broke since the checkpoint");
        Assert.Equal(0, Collectibles.GetCollectCount());
        // The crate's payout must not come back as pickups within one unit of the crate.
        Assert.False(Active.Any(c => (c.transform.position - crate.transform.position).magnitude < 1), "the payout is not put back as pickups");

        player = Level();
        crate = Game.Find("Crate").GetComponent<Collider>();
        Game.Hold(new[] { KeyCode.A }, 15);
        Spin();
        // Walking south past z -7 after breaking the crate must keep it broken through the next R
        // press.
        Assert.True(HoldUntil(KeyCode.S, () => player.transform.position.z < -7));
        Game.Press(KeyCode.R);
        Game.Frames(2);
        Assert.False(crate.enabled, "broken before the checkpoint, it stays broken");
    }

    [Fact]
    public void GiversGiveTheirPowerupsForTheirDurationAndComeBack()
    {
        var player = Level();
        Game.Hold(new[] { KeyCode.Space }, 20);
        float plain = 0;
        // Keeps the highest y reached; the plain > 1 condition stops the wait from ending on the
        // first frame, before the player has left the ground.
        Until(() => { plain = Mathf.Max(plain, player.transform.position.y); return player.grounded && plain > 1; });

        RunEastTo(player, 11);
        Spin();
        Assert.True(player.speedJumpPowerOn);
        var giver = Game.Find("SpeedJumpGiver").GetComponent<Collider>();
        Assert.False(giver.enabled);
        Game.Frames(20);
        Game.Hold(new[] { KeyCode.Space }, 20);
        float powered = 0;
        Until(() => { powered = Mathf.Max(powered, player.transform.position.y); return player.grounded && powered > 1; });
        // With SpeedJump on, the peak must be more than 0.5 units above the plain jump.
        Assert.True(powered > plain + 0.5f, "SpeedJump jumps higher");
        Assert.True(giver.enabled, "the giver comes back after its respawn time");

        RunEastTo(player, 14);
        Spin();
        Assert.True(player.GetDamageIncrease() > 0, "Damage makes hits stronger");
        RunEastTo(player, 17);
        Spin();
        Game.Frames(2);
        Assert.True(player.invincible, "Invincibility blocks damage");
        // 330 frames later, all three powerups must be off.
        Game.Frames(330);
        Assert.False(player.speedJumpPowerOn || player.damagePowerOn || player.invincible, "they end after their duration");
    }

    [Fact]
    public void RevealGeometryMakesTheHiddenBridgeSolidForThePlayer()
    {
        var player = Level();
        Game.Hold(new[] { KeyCode.A }, 25);
        // K is pressed together with A so the spin happens while running west toward the pit.
        Game.Hold(new[] { KeyCode.A, KeyCode.K }, 2);
        Game.Hold(new[] { KeyCode.A }, 100);
        Assert.True(player.transform.position.x < -17, "crossed the pit");
        Assert.True(player.grounded && !player.dead);
    }

    [Fact]
    public void SpikesHurtAndKnockBackUntilThePlayerDiesAndRespawns()
    {
        var player = Level();
        Assert.True(HoldUntil(KeyCode.W, () => player.normalizedHealth < 1));
        Assert.True(player.rb.velocity.y > 3, "knocked back up");
        Game.Frames(30);
        // One spike hit must leave 67 % health on the HUD.
        Assert.Contains("[Health 67 %]", Game.Screen());
        Assert.True(Until(() => player.dead, 600), "at no health the player dies");
        Assert.True(Until(() => !player.dead));
        // Respawning puts the player within 0.1 units of the origin horizontally.
        Assert.True(Vector3.ProjectOnPlane(player.transform.position, Vector3.up).magnitude < 0.1f);
    }
}
