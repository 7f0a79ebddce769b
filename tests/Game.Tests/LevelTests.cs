/*
 * Tests Level1's movement, camera and pause menu by holding keys for set frame counts through
 * Game. They read CharacterSimple's state flags, position and rigidbody velocity, so the distance
 * and speed thresholds are tied to those frame counts. Level starts each test from a loaded scene
 * with the player free to move. The first test instead loads the scene directly so it can watch
 * the opening transition.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TestData;

[Collection("Engine")]
public class LevelTests
{
    /// <summary>
    /// Found again on each access, so after a restart it returns the new scene's player and not the
    /// old one.
    /// </summary>
    static CharacterSimple Player => Object.FindObjectOfType<CharacterSimple>();

    /// <summary>Level1 loaded, the player risen in and free to move.</summary>
    static CharacterSimple Level() => Scene("Level1");

    /// <summary>
    /// Puts the frame count first so the keys can follow as params.
    /// </summary>
    static void Hold(int frames, params KeyCode[] keys) => Game.Hold(keys, frames);

    [Fact]
    public void LevelOpensBehindTheTransitionAndThePlayerRisesInAtTheStart()
    {
        TestData.FreshPlayer();
        Game.Boot();
        // Loads the scene directly instead of through Scene, so the checks below run while the
        // load transition is still going.
        SceneManager.LoadScene("Level1");
        Game.Frames(10);
        var player = Player;
        var holder = Object.FindObjectOfType<CharacterAnimation>().characterHolder;
        Assert.True(LoadTransition.transitioning);
        Assert.True(player.inTransition);
        // The visual holder starts more than one unit above the body. By 90 frames later it must
        // be within 0.2 of it, and the body starts horizontally at the origin.
        Assert.True(holder.position.y > player.transform.position.y + 1);
        Assert.Equal(Vector3.zero, Vector3.ProjectOnPlane(player.transform.position, Vector3.up));

        Game.Frames(90);
        Assert.False(player.inTransition);
        Assert.True(Mathf.Abs(holder.position.y - player.transform.position.y) < 0.2f);
        string screen = Game.Screen();
        Assert.Contains("[Health 100 %]", screen);
        float before = LevelTimer.LevelTime;
        Game.Frames(60);
        // Across 60 frames the level timer must advance by more than 0.9, and the on-screen text
        // must show the formatted time.
        Assert.True(LevelTimer.LevelTime > before + 0.9f);
        Assert.Contains(F.TimeFormat(LevelTimer.LevelTime), Game.Screen());
    }

    [Fact]
    public void HeldKeysRunTurnAndStopThePlayerOnTheGround()
    {
        var player = Level();
        Hold(40, KeyCode.W);
        Assert.True(player.transform.position.z > 3);
        Assert.True(player.grounded);
        // xUnit rounds both values to one decimal place, so 0.73 becomes 0.7 and any height from
        // 0.65 to 0.75 passes.
        Assert.Equal(0.73f, player.transform.position.y, 1);

        Hold(20, KeyCode.D);
        // Holding D for 20 frames turns the player to face +x. After 60 frames with no input, the
        // player must have nearly stopped.
        Assert.True(Vector3.Dot(player.transform.forward, Vector3.right) > 0.99f);
        Game.Frames(60);
        Assert.True(player.rb.velocity.magnitude < 0.1f);
    }

    [Fact]
    public void JumpRisesAndLandsBackOnTheGround()
    {
        var player = Level();
        Hold(20, KeyCode.Space);
        Game.Frames(15);
        Assert.False(player.grounded);
        // Fifteen frames after releasing Space the player is airborne above y 3, and within 90
        // more frames it has landed back at standing height.
        Assert.True(player.transform.position.y > 3);
        Game.Frames(90);
        Assert.True(player.grounded);
        Assert.Equal(0.73f, player.transform.position.y, 1);
    }

    [Fact]
    public void CrouchWhileRunningSlidesOnWithItsSpeed()
    {
        var player = Level();
        Hold(40, KeyCode.W);
        Hold(10, KeyCode.W, KeyCode.LeftControl);
        Assert.True(player.crouching);
        Assert.True(player.crouchCol.enabled);
        // The player is still running north when crouch is added, so the z speed must stay above 8
        // while crouched.
        Assert.True(player.rb.velocity.z > 8, "a slide keeps the run's speed above crouch speed");
    }

    [Fact]
    public void DashBurstsForwardOnceInTheAir()
    {
        var player = Level();
        Hold(10, KeyCode.Space);
        // The dash is pressed while airborne from the jump. A second press once the first has worn
        // off must not raise the z speed again while the player is still in the air.
        Hold(2, KeyCode.LeftShift);
        Game.Frames(10);
        Assert.True(player.rb.velocity.z > 15);
        Game.Frames(40);
        float before = player.rb.velocity.z;
        Hold(2, KeyCode.LeftShift);
        Game.Frames(5);
        Assert.False(player.grounded);
        Assert.True(player.rb.velocity.z <= before, "a second air dash does nothing");
    }

    [Fact]
    public void CrouchInTheAirDivesDownAndLandsIntoADash()
    {
        var player = Level();
        Hold(10, KeyCode.Space);
        // Crouch pressed in the air starts a dive. Once the player lands, the dash state must be
        // set.
        Hold(2, KeyCode.LeftControl);
        Assert.True(player.diving);
        Game.Frames(30);
        Assert.True(player.rb.velocity.y < -10, "diving falls fast");
        Game.Frames(10);
        Assert.True(player.grounded);
        Assert.True(player.GetDashState());
    }

    [Fact]
    public void SpinSpinsForItsDuration()
    {
        var player = Level();
        // The spin must be on right after K and over within the next 40 frames.
        Hold(2, KeyCode.K);
        Assert.True(player.spinning);
        Game.Frames(40);
        Assert.False(player.spinning);
    }

    [Fact]
    public void RunningAlongAWallWallRunsAndJumpThereJumpsAway()
    {
        var player = Level();
        Hold(30, KeyCode.W);
        // The player angles into the wall on the +x side, jumps onto it, and must then be
        // wall-grounded but not grounded.
        Hold(30, KeyCode.W, KeyCode.D);
        Hold(20, KeyCode.W, KeyCode.D, KeyCode.Space);
        Hold(10, KeyCode.W, KeyCode.D);
        Assert.True(player.wallGrounded && !player.grounded);
        float zBefore = player.transform.position.z;
        Hold(10, KeyCode.W, KeyCode.D);
        Assert.True(player.transform.position.z > zBefore + 1, "runs along the wall");
        Assert.True(player.transform.position.y > 2);

        Hold(4, KeyCode.W, KeyCode.D, KeyCode.Space);
        // Jumping off the wall sends the player toward negative x, away from it.
        Assert.True(player.rb.velocity.x < -3, "jumps away from the wall");
    }

    [Fact]
    public void GrappleAtAWallInRangePullsThePlayerToIt()
    {
        var player = Level();
        Hold(40, KeyCode.W);
        // Turns east and waits to stop short of x 3. A 2-frame Q then has to carry the player past
        // x 5 to the wall.
        Hold(10, KeyCode.D);
        Game.Frames(60);
        float x = player.transform.position.x;
        Assert.True(x < 3);
        Hold(2, KeyCode.Q);
        Game.Frames(60);
        Assert.True(player.transform.position.x > 5);
    }

    static CameraSimple Camera => Object.FindObjectOfType<CameraSimple>();

    /// <summary>
    /// The cosine between the camera's horizontal offset from the player and the player's back
    /// direction. It is 1 directly behind, 0 off to the side and -1 in front.
    /// </summary>
    static float Behind(CharacterSimple player)
    {
        var fromPlayer = Vector3.ProjectOnPlane(Camera.transform.position - player.transform.position, Vector3.up).normalized;
        return Vector3.Dot(fromPlayer, -player.transform.forward);
    }

    [Fact]
    public void CameraFollowsBehindOrbitsWithTheMouseZoomsAndResets()
    {
        var player = Level();
        Hold(60, KeyCode.W);
        Assert.True(Behind(player) > 0.99f);
        Assert.InRange((Camera.transform.position - player.transform.position).magnitude, 5, 8);

        Game.Mouse(10, 0, 20);
        Assert.True(Behind(player) < 0.5f, "the mouse orbits the camera");

        // Equals zooms in to a distance of 2 to 4, and Minus zooms out past 9. Each hold is
        // followed by frames for the camera to settle.
        Game.Hold(new[] { KeyCode.Equals }, 30);
        Game.Frames(30);
        Assert.InRange((Camera.transform.position - player.transform.position).magnitude, 2, 4);
        Game.Hold(new[] { KeyCode.Minus }, 60);
        Game.Frames(60);
        Assert.True((Camera.transform.position - player.transform.position).magnitude > 9);

        // Tab must return the camera to directly behind the player.
        Game.Press(KeyCode.Tab);
        Game.Frames(40);
        Assert.True(Behind(player) > 0.99f);
    }

    [Fact]
    public void PauseStopsTimeUntilResumedAndOffersRestartAndQuit()
    {
        var player = Level();
        Game.Press(KeyCode.Escape);
        Game.Frames(30);
        Assert.IsType<PauseMenu>(Object.FindObjectOfType<MenuManager>().GetActiveMenu());
        float timer = LevelTimer.LevelTime;
        Vector3 position = player.transform.position;
        // While paused, holding W for 30 frames must change neither the timer nor the position.
        Hold(30, KeyCode.W);
        Assert.Equal(timer, LevelTimer.LevelTime);
        Assert.Equal(position, player.transform.position);

        // A second Escape unpauses, and the same hold then moves the player and the timer again.
        Game.Press(KeyCode.Escape);
        Game.Frames(30);
        Hold(30, KeyCode.W);
        Assert.True(LevelTimer.LevelTime > timer);
        Assert.True(player.transform.position.z > position.z + 1);

        Game.Press(KeyCode.Escape);
        Game.Frames(30);
        Assert.True(Game.Click("Resume"));
        Game.Frames(30);
        // Resuming from the menu must restore normal time scale.
        Assert.Equal(1f, Time.timeScale);

        Game.Press(KeyCode.Escape);
        Game.Frames(30);
        Open("Restart");
        Assert.Contains("Are you sure you want to restart the level?", Game.Screen());
        // Restart asks first, so no load starts before the answer. No goes back to the pause menu.
        Assert.False(LoadTransition.transitioning, "restart waits for the answer");
        Open("No");
        Assert.IsType<PauseMenu>(Object.FindObjectOfType<MenuManager>().GetActiveMenu());
        Open("Restart");
        Open("Yes", 300);
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
        // Player is looked up again here because the restart replaced the scene's player.
        Assert.True(Player.transform.position.z < 0.5f, "restarted at the start point");

        Game.Press(KeyCode.Escape);
        Game.Frames(30);
        Open("QuitLevel");
        Assert.Contains("Are you sure you want to quit the level?", Game.Screen());
        Open("Yes", 300);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }
}
