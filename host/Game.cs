// The player's loop: boots the project, runs the typed commands and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Game
{
    /// <summary>A fresh player: the project's settings, then the first scene.</summary>
    public static void Boot()
    {
        // The engine host and persistent state are reset before Project.Setup, so each boot starts
        // empty; scene 0 loads last.
        EngineHost.Reset();
        Persistent.Reset();
        Project.Setup();
        EngineHost.LoadScene(0);
    }

    /// <summary>
    /// Stops early once quit is requested; n of zero or less runs no frames.
    /// </summary>
    public static void Frames(int n)
    {
        for (int i = 0; i < n && !EngineHost.quitRequested; i++) EngineHost.Frame();
    }

    /// <summary>
    /// Clear empties the whole held set after the frames, including keys held before this call, so
    /// nothing stays down between commands.
    /// </summary>
    public static void Hold(IEnumerable<KeyCode> keys, int frames)
    {
        EngineHost.held.UnionWith(keys);
        Frames(frames);
        EngineHost.held.Clear();
    }

    /// <summary>
    /// One frame held, then one frame released, so the key goes down and up across two frames.
    /// </summary>
    public static void Press(KeyCode key)
    {
        Hold(new[] { key }, 1);
        Frames(1);
    }

    /// <summary>
    /// The axis values are written before every frame and the loop stops early on quit; this method
    /// does not reset them afterwards.
    /// </summary>
    public static void Mouse(float dx, float dy, int frames)
    {
        for (int i = 0; i < frames && !EngineHost.quitRequested; i++)
        {
            EngineHost.mouseAxes["Mouse X"] = dx;
            EngineHost.mouseAxes["Mouse Y"] = dy;
            EngineHost.Frame();
        }
    }

    /// <summary>The named active object: an interactable UI control first, then any UI control.</summary>
    public static GameObject Find(string name) =>
        UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
            .Where(g => g.name == name).OrderByDescending(g => g.GetComponent<Selectable>()?.IsInteractable() == true)
            .ThenByDescending(g => g.GetComponent<Selectable>() != null).FirstOrDefault();

    /// <summary>The pointer's click: pressed on one frame (which selects), released on the next (which clicks).</summary>
    public static bool Click(string name)
    {
        // Returns false without running any frame if the object is missing, has no Selectable or
        // is not interactable.
        var go = Find(name);
        var s = go?.GetComponent<Selectable>();
        if (s == null || !s.IsInteractable()) return false;
        // Selecting first and waiting a frame lets the selection take effect before the click; the
        // frame after the click lets its result show.
        EventSystem.current?.SetSelectedGameObject(go);
        Frames(1);
        bool clicked = EventSystem.Click(go);
        Frames(1);
        return clicked;
    }

    /// <summary>The pointer sets a Slider, Dropdown (index or option text), Toggle or InputField.</summary>
    public static bool Set(string name, string value)
    {
        var go = Find(name);
        var s = go?.GetComponent<Selectable>();
        if (s == null || !s.IsInteractable()) return false;
        EventSystem.current?.SetSelectedGameObject(go);
        switch (s)
        {
            // Invariant culture makes "0.5" parse the same on any locale; a malformed value throws
            // rather than returning false.
            case Slider slider: slider.value = float.Parse(value, CultureInfo.InvariantCulture); break;
            case Toggle toggle: toggle.isOn = bool.Parse(value); break;
            // An InputField's value arrives through EndEdit with the text.
            case InputField _: EventSystem.EndEdit(go, value); break;
            case Dropdown dropdown:
                // Option text wins over an index: with options "Low" and "High", "High" gives 1,
                // and "0" gives 0 unless an option is literally "0".
                int index = dropdown.options.FindIndex(o => o.text == value);
                dropdown.value = index >= 0 ? index : int.Parse(value);
                break;
            // Other Selectable types, such as a plain Button, return false and run no frame.
            default: return false;
        }
        Frames(1);
        return true;
    }

    /// <summary>Runs one typed command; returns what went wrong, or null.</summary>
    public static string Run(string line)
    {
        // Splitting with RemoveEmptyEntries lets repeated spaces pass; an empty or blank line does
        // nothing.
        var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return null;
        // Reads an optional count at position i, defaulting to 1: "wait 30" runs 30 frames, "wait"
        // runs 1; a non-numeric count throws.
        int Count(int i) => parts.Length > i ? int.Parse(parts[i]) : 1;
        switch (parts[0])
        {
            case "wait": Frames(Count(1)); return null;
            case "mouse":
                // dx and dy are required; a missing one throws rather than returning a message.
                Mouse(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture), Count(3));
                return null;
            // The rest of the line is rejoined with single spaces, so names containing spaces
            // work.
            case "click": return Click(string.Join(" ", parts.Skip(1))) ? null : "can't click " + string.Join(" ", parts.Skip(1));
            case "set":
                // The last word is the value and the words between are the name: "set Music Volume
                // 0.8" sets "Music Volume" to "0.8".
                string setName = string.Join(" ", parts.Skip(1).Take(parts.Length - 2));
                return Set(setName, parts[^1]) ? null : "can't set " + setName;
        }
        var keys = new List<KeyCode>();
        // Keys join with '+': "W+LeftShift 20" holds both keys for 20 frames; Enum.TryParse is
        // case-sensitive here, so "w" is rejected.
        foreach (var k in parts[0].Split('+'))
        {
            // One unknown key aborts the whole command before any key is held.
            if (!Enum.TryParse(k, out KeyCode code)) return "unknown command or key: " + k;
            keys.Add(code);
        }
        Hold(keys, Count(1));
        return null;
    }

    /// <summary>The character's bool states that the screen shows beside its playing clips.</summary>
    static readonly string[] CharacterStates = { "Grounded", "Crouching", "WallGrounded", "Dashing", "Spinning", "Grappled", "Diving", "Talking", "Dead" };

    /// <summary>What the screen shows: scene, frame and time, visible texts and filled images, the selection, the players.</summary>
    public static string Screen()
    {
        var sb = new StringBuilder();
        sb.AppendLine($"[{SceneManager.GetActiveScene().name}] frame {Time.frameCount}, time {Time.time:F2}s");
        // Printing starts at each root Transform and walks down through Print.
        var roots = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToList();
        foreach (var root in roots) Print(root, sb);
        var selected = EventSystem.current?.currentSelectedGameObject;
        sb.AppendLine("selected: " + (selected != null ? selected.name : "none"));
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.CompareTag("Player")))
        {
            sb.AppendLine($"player {t.name} at {t.position}");
            var animator = t.GetComponent<CharacterAnimation>()?.characterHolder?.GetComponentInChildren<Animator>();
            if (animator == null) continue;
            // Only layer 0's current clips are listed.
            var clips = animator.GetCurrentAnimatorClipInfo(0).Select(c => c.clip.name);
            // Each name is read with GetBool, and only the states that are true are listed.
            var states = CharacterStates.Where(animator.GetBool);
            sb.AppendLine("  animation: " + string.Join(" ", clips) + "; " + string.Join(" ", states));
        }
        return sb.ToString();
    }

    /// <summary>Prints what t and its children show; a ScrollRect clips what lies outside its rect (as its mask does).</summary>
    static void Print(Transform t, StringBuilder sb, float clipBottom = float.MinValue, float clipTop = float.MaxValue)
    {
        // An inactive object hides its whole subtree, so no child is visited.
        if (!t.gameObject.activeInHierarchy) return;
        var group = t.GetComponent<CanvasGroup>();
        // A CanvasGroup at alpha 0 or less hides its subtree the same way.
        if (group != null && group.enabled && group.alpha <= 0) return;
        if (t.GetComponent<ScrollRect>() != null)
        {
            var corners = new Vector3[4];
            ((RectTransform)t).GetWorldCorners(corners);
            // World corner 0 is bottom-left and 1 is top-left, so this is the rect's world y
            // range; a nested ScrollRect replaces the outer range rather than narrowing it.
            clipBottom = corners[0].y; clipTop = corners[1].y;
        }
        // Visibility tests only this transform's pivot y, and children are still visited when it
        // is out of range, so an in-range child of a hidden row still prints.
        bool shown = t.position.y >= clipBottom && t.position.y <= clipTop;
        foreach (var g in t.GetComponents<Graphic>())
        {
            if (!g.enabled || !shown) continue;
            // Rich text shows without its tags.
            if (g is Text text && text.text.Length > 0) sb.AppendLine("  " + Regex.Replace(text.text, "</?(b|i|color|size)(=[^>]*)?>", "").Replace("\n", " / "));
            // Only filled images print, with fillAmount as a percentage with no decimals, so 0.75
            // shows as 75 percent.
            if (g is Image image && image.filled) sb.AppendLine($"  [{t.name} {image.fillAmount:P0}]");
        }
        var field = t.GetComponent<InputField>();
        // The field's text prints beside its object name, so an empty field still shows as a
        // bracketed name.
        if (field != null && field.enabled && shown) sb.AppendLine($"  [{t.name}: {field.text}]");
        for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), sb, clipBottom, clipTop);
    }
}
