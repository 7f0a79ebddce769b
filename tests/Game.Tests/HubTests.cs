/*
 * Plays the Hub scene around the guide. Interacting fades to black and switches ModeManager from
 * MainGameplay to ConversationManager; the player is frozen, enemies are held off, checkpoints are
 * switched off and actors move to conversation layers. The confirmation answer switches everything
 * back. Hub sets the static player field and each test calls it first. ToTheGuide assumes the
 * player stands at the scene start, and Talk assumes the player is beside the guide. The crowd of
 * NPCs is checked separately for walking, sitting, standing, stumbling and drowning.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static TestData;

[Collection("Engine")]
public class HubTests
{
    static CharacterSimple player;

    static void Hub() => player = Scene("Hub");

    /// <summary>Up the north lane beside the guide.</summary>
    static void ToTheGuide()
    {
        // Holds W for 52 frames, then waits 40 frames so the player has stopped beside the guide
        // before interacting.
        Game.Hold(new[] { KeyCode.W }, 52);
        Game.Frames(40);
    }

    /// <summary>
    /// Looked up on every access, so each read sees the ModeManager's current mode.
    /// </summary>
    static ModeManager Modes => Object.FindObjectOfType<ModeManager>();

    /// <summary>Interact, then wait for the first line to type out.</summary>
    static void Talk()
    {
        Game.Press(KeyCode.E);
        // Checked on the same frame as the press, so the fade must start at once.
        Assert.True(Object.FindObjectOfType<BlackFadeTransition>().transitioning, "behind the black fade");
        Assert.True(Until(() => Game.Screen().Contains("Welcome to the hub!")));
    }

    [Fact]
    public void ThePromptShowsNearTheGuideAndHidesAway()
    {
        Hub();
        Assert.DoesNotContain("to talk", Game.Screen());
        ToTheGuide();
        Assert.Contains("Push E or GamepadY to talk", Game.Screen());
        Game.Hold(new[] { KeyCode.S }, 40);
        Game.Frames(10);
        Assert.DoesNotContain("to talk", Game.Screen());
    }

    [Fact]
    public void TalkingFreezesThePlayerTypesEachLineAndEndsWithTheConfirmation()
    {
        Hub();
        ToTheGuide();
        Game.Press(KeyCode.E);
        // The partial text on screen while the full line is still missing shows that the line is
        // typed out gradually.
        Assert.True(Until(() => Game.Screen().Contains("  Welc")));
        Assert.DoesNotContain("Welcome to the hub!", Game.Screen());
        Assert.Contains("  Guide", Game.Screen());
        Assert.False(EnemyManager.triggersEnabled, "enemies are cleared and held off");
        Vector3 at = player.transform.position;
        Game.Hold(new[] { KeyCode.W }, 20);
        // Holding W for 20 frames must leave the position exactly unchanged, so the player is
        // frozen during the conversation.
        Assert.Equal(at, player.transform.position);

        // The first Return finishes the line at once, and the second moves on to the player's
        // line.
        Game.Press(KeyCode.Return);
        Assert.Contains("Welcome to the hub!", Game.Screen());
        Game.Press(KeyCode.Return);
        Assert.True(Until(() => Game.Screen().Contains("  You")));
        int answered = 0;
        Object.FindObjectOfType<ConfirmationItem>().positiveEvent.AddListener(() => answered++);
        // Holding Return for 70 frames runs through the rest of the lines up to the question.
        Game.Hold(new[] { KeyCode.Return }, 70);
        Assert.True(Until(() => Game.Screen().Contains("Are you ready to race?")), "holding Submit skips to the confirmation");
        // Click reports whether the button was found. The Yes answer must fire positiveEvent
        // exactly once.
        Assert.True(Game.Click("Yes"));
        Assert.Equal(1, answered);
        // The test moves again only once gameplay mode is back and the fade has ended; 30 more
        // frames pass before triggers are re-enabled.
        Assert.True(Until(() => Modes.currentMode is MainGameplay && !Object.FindObjectOfType<BlackFadeTransition>().transitioning));
        Game.Frames(30);
        Assert.True(EnemyManager.triggersEnabled);
        Game.Hold(new[] { KeyCode.S }, 20);
        Assert.NotEqual(at, player.transform.position);
    }

    [Fact]
    public void ActorsAndTheItemGoOntoTheConversationLayersAndBack()
    {
        Hub();
        ToTheGuide();
        var guide = Game.Find("Guide");
        // Passing true includes inactive children, so the renderer is found even while it is
        // hidden. Its original layer is kept so the test can check it is restored.
        var renderer = guide.GetComponentInChildren<Renderer>(true).gameObject;
        int layer = renderer.layer;
        Talk();
        Assert.Equal(LayerInfo.conversationParticipantRightLayer, renderer.layer);
        Game.Press(KeyCode.Return);
        Game.Press(KeyCode.Return);
        Assert.True(Until(() => Game.Screen().Contains("Thanks. What is there to do?")));
        Game.Frames(5);
        // The Return after the player's question spawns the gift, which must sit on the
        // conversation item layer.
        Game.Press(KeyCode.Return);
        Assert.True(Until(() => Game.Find("Gift(Clone)") != null));
        Assert.Equal(LayerInfo.conversationItemLayer, Game.Find("Gift(Clone)").layer);
        Game.Hold(new[] { KeyCode.Return }, 70);
        Assert.True(Until(() => Game.Screen().Contains("Are you ready to race?")));
        // Answering No also ends the conversation, putting the guide back on its original layer
        // and removing the gift.
        Assert.True(Game.Click("No"));
        Assert.True(Until(() => Modes.currentMode is MainGameplay));
        Assert.Equal(layer, renderer.layer);
        Assert.Null(Game.Find("Gift(Clone)"));
    }

    [Fact]
    public void TheCrowdWalksSitsAndStandsStumblesWhenSpunAndDrownsInThePond()
    {
        Hub();
        var npcs = Object.FindObjectsOfType<NPC>();
        // Initial crowd: three walking NPCs, two sitting on objects whose names start with
        // "Chair", and two standing.
        Assert.Equal(3, npcs.Count(n => n.state == NPC.npcState.Walking));
        Assert.Equal(2, npcs.Count(n => n.state == NPC.npcState.Sitting && n.transform.parent.name.StartsWith("Chair")));
        Assert.Equal(2, npcs.Count(n => n.state == NPC.npcState.Standing));
        var walker = npcs.First(n => n.state == NPC.npcState.Walking);
        Vector3 from = walker.transform.position;
        Game.Frames(60);
        Assert.True((walker.transform.position - from).magnitude > 0.5f, "walkers walk");

        var sitter = npcs.First(n => n.state == NPC.npcState.Sitting);
        int stumbles = 0;
        sitter.StumbleEvent.AddListener(() => stumbles++);
        // The A, W, A path brings the player next to the sitter, and the 2-frame K spin near it
        // must trigger exactly one stumble.
        Game.Hold(new[] { KeyCode.A }, 30);
        Game.Hold(new[] { KeyCode.W }, 55);
        Game.Hold(new[] { KeyCode.A }, 12);
        Game.Hold(new[] { KeyCode.K }, 2);
        Game.Frames(10);
        Assert.Equal(1, stumbles);

        var splash = Object.FindObjectOfType<LevelManager>().splashParticles;
        // Allows a bound of 4000 for a walker to wander into the pond. A drowned NPC is no longer
        // found, so the count falls below the starting count.
        Assert.True(Until(() => Object.FindObjectsOfType<NPC>().Length < npcs.Length, 4000), "a walker reaches the pond");
        Assert.True(splash.isEmitting);
        Assert.True((splash.transform.position - new Vector3(-5.5f, 0, 20)).magnitude < 3);
    }

    [Fact]
    public void SwitchingModesTeleportsTheImportantObjectsBehindTheFadeAndTurnsCheckpointsOff()
    {
        Hub();
        ToTheGuide();
        var checkpoint = Game.Find("Checkpoint1").GetComponent<Collider>();
        Vector3 before = player.transform.position;
        Game.Press(KeyCode.E);
        Game.Frames(5);
        // Five frames after E the player has moved less than 0.05, so the teleport waits for the
        // black screen.
        Assert.True((before - player.transform.position).magnitude < 0.05f, "not before the screen is black");
        Assert.True(Until(() => Modes.currentMode is ConversationManager));
        // In conversation mode the player stands at this exact spot facing negative x.
        Assert.Equal(new Vector3(-0.8f, 0.8f, 8), player.transform.position);
        Assert.True(Vector3.Dot(player.transform.forward, Vector3.left) > 0.99f);
        Assert.False(checkpoint.enabled, "checkpoints are off outside main gameplay");
        Assert.True(Until(() => Game.Screen().Contains("Welcome to the hub!")));
        Game.Hold(new[] { KeyCode.Return }, 90);
        Assert.True(Until(() => Game.Screen().Contains("Are you ready to race?")));
        Game.Click("No");
        Assert.True(Until(() => Modes.currentMode is MainGameplay));
        Assert.True(checkpoint.enabled);
    }
}
