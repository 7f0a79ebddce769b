/*
 * Exercises Level1's enemy arena. IntoTheArena walks the player east to the lane and then north
 * until the first ball wave rises. IntoTheTrigger continues from there: it spins the balls dead,
 * waits for the gate to open and walks into the trigger that raises the arena's wave. The static
 * player field is set only by IntoTheArena, so every test calls it first and the other helpers
 * depend on it. The tests cover spawning from mesh points, chasing and contact damage, spin
 * knockback and payouts, lava puddles, and wave reset on respawn.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestData;

[Collection("Engine")]
public class EnemyTests
{
    static CharacterSimple player;

    /// <summary>
    /// FindObjectsOfType returns only active objects, so enemies that are switched off drop out of
    /// these counts.
    /// </summary>
    static T[] Active<T>() where T : Object => Object.FindObjectsOfType<T>();

    /// <summary>Level1, the player run east to the arena's lane and north into the ball wave's area.</summary>
    static void IntoTheArena()
    {
        player = Scene("Level1");
        Assert.True(HoldUntil(KeyCode.D, () => player.transform.position.x > 17.5f));
        Game.Frames(20);
        // After 20 frames on the lane there must still be no enemies, so the later north walk is
        // what raises the wave.
        Assert.Empty(Active<Enemy>());
        Assert.True(HoldUntil(KeyCode.W, () => Active<Enemy>().Length > 0));
    }

    /// <summary>The ball wave spun down, then on through the open gate into the trigger, which raises the arena's wave.</summary>
    static SpawnMesh IntoTheTrigger()
    {
        var gate = Game.Find("ArenaGate");
        // Allows up to 60 spins instead of the default 30, because every ball of the wave must be
        // dead.
        Assert.True(SpinUntil(() => Active<BallEnemy>().All(b => b.isDead), 60));
        Assert.True(Until(() => !gate.activeSelf, 400), "the gate opens once the wave is down");
        // A z above 21 puts the player inside the arena's trigger.
        Assert.True(HoldUntil(KeyCode.W, () => player.transform.position.z > 21));
        return Game.Find("LavaSpawn").GetComponent<SpawnMesh>();
    }

    /// <summary>Spins in place until the condition holds.</summary>
    static bool SpinUntil(System.Func<bool> condition, int spins = 30)
    {
        // Each spin holds K for 2 frames and then waits 20, so the default 30 spins cover at most
        // 660 frames. The condition is checked again after the loop so that the last spin counts.
        for (int i = 0; i < spins && !condition(); i++) { Game.Hold(new[] { KeyCode.K }, 2); Game.Frames(20); }
        return condition();
    }

    [Fact]
    public void WalkingIntoTheSpawnAreaRaisesAWaveOutOfTheGroundAtTheMeshPoints()
    {
        IntoTheArena();
        var balls = Active<BallEnemy>();
        Assert.Equal(2, balls.Length);
        var points = Game.Find("BallSpawn").GetComponent<SpawnMesh>().spawnPoints;
        foreach (var b in balls)
        {
            Assert.True(b.isSpawning);
            // Height is ignored because each ball rises out of the ground below its point. Each
            // ball must lie within 0.01 horizontally of one of the mesh points.
            Assert.Contains(points, p => Vector3.ProjectOnPlane(p - b.transform.position, Vector3.up).magnitude < 0.01f);
        }
        var part = balls[0].parts[0].transform;
        // The part's starting local height is kept, so the rise can be measured as at least 0.9
        // above it.
        float depth = part.localPosition.y;
        Assert.True(depth < -0.5f, "the parts start below the ground");
        Assert.True(Until(() => !balls[0].isSpawning));
        Assert.True(part.localPosition.y > depth + 0.9f, "and rise into place");

        var lavaSpawns = new List<float>();
        // Records the time of every LavaSpawn spawn, so the test can show the two lava balls
        // arrive at different times.
        Object.FindObjectOfType<EnemyManager>().SpawnEvent.AddListener(sm => { if (sm.name == "LavaSpawn") lavaSpawns.Add(Time.time); });
        IntoTheTrigger();
        Assert.True(Until(() => Active<BallEnemy>().Length == 2, 60));
        Assert.True(lavaSpawns[1] > lavaSpawns[0], "the trigger's lava balls rise one after another");
        // "(Clone)" is stripped and the names sorted, so the check ignores spawn order but still
        // requires exactly these four enemies.
        Assert.Equal(new[] { "BladeEnemy", "DiveEnemy", "LavaBallEnemy", "LavaBallEnemy" }, Active<Enemy>().Select(e => e.name.Replace("(Clone)", "")).OrderBy(n => n));
    }

    [Fact]
    public void EnemiesGoForThePlayerAndHurtOnContact()
    {
        IntoTheArena();
        var ball = Active<BallEnemy>()[0];
        Assert.True(Until(() => !ball.isSpawning));
        float distance = (ball.transform.position - player.transform.position).magnitude;
        Game.Frames(30);
        // Over 30 frames the ball must close more than one unit of the gap it started with.
        Assert.True((ball.transform.position - player.transform.position).magnitude < distance - 1, "the ball rolls at the player");
        Assert.True(Until(() => player.normalizedHealth < 1), "and hurts on contact");

        IntoTheTrigger();
        Assert.True(Until(() => Active<Enemy>().Length == 4, 60));
        var blade = Active<BladeEnemy>()[0];
        var dive = Active<DiveEnemy>()[0];
        int bounces = 0;
        float diveTop = 0;
        bool dived = false;
        // Counts wall hits; the hit point and normal are ignored.
        blade.wallHitEvent.AddListener((p, n) => bounces++);
        // The result of Until is ignored so that the three asserts below report which behaviour
        // failed. Along the way it tracks the dive enemy's highest y, and whether its dive sound
        // plays while it falls faster than 1.
        Until(() =>
        {
            diveTop = Mathf.Max(diveTop, dive.transform.position.y);
            dived |= dive.diveSnd.snd.isPlaying && dive.GetComponent<Rigidbody>().velocity.y < -1;
            return bounces > 0 && dived;
        }, 600);
        Assert.True(bounces > 0, "the blade bounces off the walls");
        Assert.True(diveTop > 2, "the dive enemy rises");
        Assert.True(dived, "and dives");
    }

    [Fact]
    public void SpinHitsKnockBackAndBreakEnemiesRaiseTheComboAndPayOutTreacle()
    {
        IntoTheArena();
        var ball = Active<BallEnemy>()[0];
        var cm = Object.FindObjectOfType<CollectibleManager>();
        int before = cm.GetCollectCount();
        float combo = 0;
        bool knocked = false;
        Assert.True(SpinUntil(() =>
        {
            combo = Mathf.Max(combo, player.comboValue);
            // The ball counts as knocked once its velocity along the player-to-ball direction
            // exceeds 3.
            knocked |= Vector3.Dot(ball.GetComponent<Rigidbody>().velocity, (ball.transform.position - player.transform.position).normalized) > 3;
            return ball.isDead;
        }));
        Assert.True(combo > 0, "each hit raises the combo");
        Assert.True(knocked, "a hit knocks the enemy away");
        // Debris is any root-level transform whose name ends in " broken"; at least three pieces
        // are required.
        Assert.True(Object.FindObjectsOfType<Transform>().Count(t => t.name.EndsWith(" broken") && t.parent == null) >= 3, "it breaks into debris");
        Game.Frames(60);
        Assert.True(cm.GetCollectCount() > before, "a defeated enemy pays out treacle");
    }

    [Fact]
    public void ALavaBallLeavesPuddlesThatHurtAndAreClearedWithTheEnemies()
    {
        IntoTheArena();
        var exceptions = LoggedExceptions();
        IntoTheTrigger();
        // The result is stored and the exception check runs first, so an error thrown while
        // spawning puddles is reported before the puddle count.
        bool manyPuddles = Until(() => Active<LavaInstance>().Length > 8, 400);
        Assert.Empty(exceptions);
        Assert.True(manyPuddles, "more puddles are alive at once than two pools of four hold");
        // Switching the enemies off leaves the puddles as the only thing that can still hurt the
        // player.
        foreach (var e in Active<Enemy>()) e.gameObject.SetActive(false);
        // Waits out invincibility from earlier hits, or the puddle's damage could not show in
        // health.
        Assert.True(Until(() => !player.invincible));
        // Picks the most grown puddle, the one whose first child has the largest x scale.
        var puddle = Active<LavaInstance>().OrderByDescending(l => l.transform.GetChild(0).localScale.x).First();
        Assert.True(puddle.GetComponent<Collider>().enabled, "a grown puddle is solid");
        Assert.Equal(LayerInfo.damageTag, puddle.tag);
        float health = player.normalizedHealth;
        player.rb.position = puddle.transform.position + Vector3.up * 0.5f;
        Game.Frames(3);
        Assert.True(player.normalizedHealth < health, "a puddle hurts");
        // Clearing the enemies must also remove every active puddle.
        Object.FindObjectOfType<EnemyManager>().DeactivateAllEnemiesNow();
        Assert.Empty(Active<LavaInstance>());
    }

    [Fact]
    public void RespawningResetsTheWavesSoTheyRiseAgain()
    {
        IntoTheArena();
        var arena = IntoTheTrigger();
        Assert.True(Until(() => Active<Enemy>().Length == 4, 60));
        Assert.Equal(1, arena.waveCount);
        Game.Press(KeyCode.R);
        // R resets the wave count of both spawn meshes to zero.
        Assert.Equal(0, arena.waveCount);
        Assert.Equal(0, Game.Find("BallSpawn").GetComponent<SpawnMesh>().waveCount);
        // Removes the enemies still out, so the count below only sees waves raised again.
        Object.FindObjectOfType<EnemyManager>().DeactivateAllEnemiesNowNoTriggerDisable();
        Assert.True(HoldUntil(KeyCode.D, () => player.transform.position.x > 17.5f));
        Game.Frames(20);
        Assert.True(HoldUntil(KeyCode.W, () => player.transform.position.z > 21));
        // Six means the two balls of the first wave plus the four enemies of the arena's wave.
        Assert.True(Until(() => Active<Enemy>().Length == 6, 60), "both waves rise again");
    }
}
