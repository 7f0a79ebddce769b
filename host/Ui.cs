// Builds UI objects as a scene holds them, with their events wired as the inspector wires them.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Ui
{
    public static GameObject Node(string name, Transform parent, params Type[] components)
    {
        // Always puts a RectTransform first and uses layer 5, which Project.Setup names "UI". With
        // a null parent the node stays a root.
        var go = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray()) { layer = 5 };
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static Text Label(Transform parent, string name, string text)
    {
        var t = Node(name, parent, typeof(Text)).GetComponent<Text>();
        t.text = text;
        return t;
    }

    public static T Menu<T>(Transform parent, string name, string title) where T : Menu
    {
        var go = Node(name, parent, typeof(CanvasGroup), typeof(T));
        // A null title leaves the menu without a Title label.
        if (title != null) Label(go.transform, "Title", title);
        return go.GetComponent<T>();
    }

    public static Button Button(Transform parent, string name, string label, UnityEngine.Object target = null, string method = null, params object[] args)
    {
        var b = Node(name, parent, typeof(Button)).GetComponent<Button>();
        Label(b.transform, "Label", label);
        // Wires the listener only when a target is given, and passes the fixed args to the named
        // method on each click.
        if (target != null) b.onClick.AddPersistentListener(target, method, args);
        return b;
    }

    public static Toggle Toggle(Transform parent, string name, string label, UnityEngine.Object target = null, string method = null)
    {
        var t = Node(name, parent, typeof(Toggle)).GetComponent<Toggle>();
        Label(t.transform, "Label", label);
        if (target != null) t.onValueChanged.AddPersistentListener(target, method);
        return t;
    }

    /// <summary>A slider paired with an input field through SliderInputField: the slider's changes show in the field,
    /// and the field's end of edit sets the slider (whole numbers or not).</summary>
    public static Slider Slider(Transform parent, string name, string label, float min, float max, UnityEngine.Object target, string method, bool whole)
    {
        // The pair object holds the label, the slider and the field as its children.
        var pair = Node(name + "Pair", parent, typeof(SliderInputField)).GetComponent<SliderInputField>();
        Label(pair.transform, "Label", label);
        var s = Node(name, pair.transform, typeof(Slider)).GetComponent<Slider>();
        s.minValue = min;
        s.maxValue = max;
        var field = Node(name + "Field", pair.transform, typeof(InputField)).GetComponent<InputField>();
        // The target's listener is added before the pair's SliderEdit, so it is called first on
        // each change.
        if (target != null) s.onValueChanged.AddPersistentListener(target, method);
        s.onValueChanged.AddPersistentListener(pair, "SliderEdit");
        // whole picks which end-of-edit method parses the field: FieldEndEdit, or
        // FieldEndEditFloat when whole is false.
        field.onEndEdit.AddPersistentListener(pair, whole ? "FieldEndEdit" : "FieldEndEditFloat");
        return s;
    }

    public static Dropdown Dropdown(Transform parent, string name, string label, UnityEngine.Object target = null, string method = null)
    {
        var d = Node(name, parent, typeof(Dropdown)).GetComponent<Dropdown>();
        Label(d.transform, "Label", label);
        if (target != null) d.onValueChanged.AddPersistentListener(target, method);
        return d;
    }

    public static Image Image(Transform parent, string name, bool filled = false)
    {
        var i = Node(name, parent, typeof(Image)).GetComponent<Image>();
        // filled is set as given; by default it is false.
        i.filled = filled;
        return i;
    }
}
