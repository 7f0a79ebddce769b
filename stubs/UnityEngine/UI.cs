// The engine's stand-in (see ../../README.md): the UI parts (ENGINE.md point 8). They keep their
// state and raise their events; the EventSystem turns a "Submit" press into a click.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
        /// <summary>Unity's Image.type: only Filled images show their fill.</summary>
        public bool filled { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        /// <summary>Interactable itself, active, and no CanvasGroup above it blocks interaction.</summary>
        public bool IsInteractable()
        {
            // In this stub an inactive or disabled Selectable is never interactable, while Unity's
            // IsInteractable only checks its own interactable flag and the CanvasGroups above it.
            if (!interactable || !isActiveAndEnabled) return false;
            // Every enabled CanvasGroup up to the root counts in this stub, which has no
            // ignoreParentGroups; Unity stops walking up at a group that sets it.
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }

        internal virtual void Press() { }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent clicked = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => clicked; set => clicked = value; }
        internal override void Press() => clicked.Invoke();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        ToggleEvent changed = new ToggleEvent();
        ToggleGroup toggleGroup;
        bool on;
        public ToggleEvent onValueChanged { get => changed; set => changed = value; }
        public ToggleGroup group
        {
            get => toggleGroup;
            set { toggleGroup?.toggles.Remove(this); toggleGroup = value; value?.toggles.Add(this); }
        }
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                if (!value && toggleGroup != null && !toggleGroup.allowSwitchOff && toggleGroup.ActiveToggles().All(t => t == this)) return;
                on = value;
                if (on && toggleGroup != null) foreach (var t in toggleGroup.toggles.ToArray()) if (t != this) t.isOn = false;
                changed.Invoke(on);
            }
        }
        internal override void Press() => isOn = !isOn;
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }
        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t != null && t.isOn);
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        SliderEvent changed = new SliderEvent();
        float current;
        public SliderEvent onValueChanged { get => changed; set => changed = value; }
        /// <summary>
        /// Setting minValue or maxValue doesn't re-clamp value in this stub, unlike Unity, whose
        /// setters clamp the current value again; wholeNumbers is missing too.
        /// </summary>
        public float minValue { get; set; } = 0;
        public float maxValue { get; set; } = 1;
        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == current) return;
                current = v;
                changed.Invoke(v);
            }
        }
        public void SetValueWithoutNotify(float v) => current = Mathf.Clamp(v, minValue, maxValue);
    }

    public class Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        [Serializable] public class OptionData { public string text; public OptionData(string text) { this.text = text; } }
        DropdownEvent changed = new DropdownEvent();
        List<OptionData> list = new List<OptionData>();
        int current;
        public DropdownEvent onValueChanged { get => changed; set => changed = value; }
        public List<OptionData> options { get => list; set => list = value; }
        public int value
        {
            get => current;
            set
            {
                int v = Mathf.Clamp(value, 0, Math.Max(0, list.Count - 1));
                if (v == current) return;
                current = v;
                changed.Invoke(v);
            }
        }
        public void SetValueWithoutNotify(int v) => current = Mathf.Clamp(v, 0, Math.Max(0, list.Count - 1));
        public void AddOptions(List<string> names) => list.AddRange(names.Select(n => new OptionData(n)));
        public void ClearOptions() { list.Clear(); current = 0; }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        OnChangeEvent changed = new OnChangeEvent();
        SubmitEvent endEdit = new SubmitEvent();
        string current = "";
        public OnChangeEvent onValueChanged { get => changed; set => changed = value; }
        public SubmitEvent onEndEdit { get => endEdit; set => endEdit = value; }
        public string text
        {
            get => current;
            set { string v = value ?? ""; if (v == current) return; current = v; changed.Invoke(v); }
        }
    }

    public class Scrollbar : Selectable { }

    /// <summary>Scrolls its first child (the content) vertically inside its own rect: at 1 the content's top is at
    /// the rect's top, at 0 its bottom at the rect's bottom.</summary>
    public class ScrollRect : MonoBehaviour
    {
        float vertical = 1;
        public float verticalNormalizedPosition
        {
            get => vertical;
            set
            {
                vertical = Mathf.Clamp01(value);
                if (transform.childCount == 0 || !(transform is RectTransform view) || !(transform.GetChild(0) is RectTransform content)) return;
                float top = view.size.y / 2, range = Mathf.Max(0, content.size.y - view.size.y);
                var p = content.localPosition;
                content.localPosition = new Vector3(p.x, top - content.size.y / 2 + (1 - vertical) * range, p.z);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        GameObject selected;
        public GameObject currentSelectedGameObject => selected != null ? selected : null;

        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (current == this) current = null; }

        /// <summary>
        /// This stub only stores the object, unlike Unity, which also sends deselect and select
        /// events to the old and the new selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject go) => selected = go;

        static float lastVertical;

        // The input module's part: a "Vertical" press moves the selection to the nearest interactable control above
        // or below (automatic navigation); a "Submit" press clicks the selected Button or Toggle.
        internal static void ProcessInput()
        {
            float vertical = Input.GetAxisRaw("Vertical"), last = lastVertical;
            lastVertical = vertical;
            if (current == null || !current.isActiveAndEnabled || current.selected == null) return;
            if (vertical != 0 && last == 0) Navigate(Mathf.Sign(vertical));
            if (Input.GetButtonDown("Submit")) Click(current.selected);
        }

        static void Navigate(float up)
        {
            Vector3 from = current.selected.transform.position;
            var next = Object.FindObjectsOfType<UI.Selectable>()
                .Where(s => s.gameObject != current.selected && s.IsInteractable() && (s.transform.position.y - from.y) * up > 0.01f)
                .OrderBy(s => (s.transform.position - from).sqrMagnitude).FirstOrDefault();
            if (next != null) current.selected = next.gameObject;
        }

        /// <summary>Not Unity API: typing text into an InputField and confirming it (what the keyboard does); an
        /// exception in an onEndEdit listener is logged, as the input module does.</summary>
        public static bool EndEdit(GameObject go, string text)
        {
            var field = go.GetComponent<UI.InputField>();
            if (field == null || !field.IsInteractable()) return false;
            field.text = text;
            try { field.onEndEdit.Invoke(field.text); }
            catch (Exception e) { Debug.LogException(e.InnerException ?? e); }
            return true;
        }

        /// <summary>Not Unity API: the pointer's click on a UI object (what a mouse click does). False when it can't be clicked.</summary>
        public static bool Click(GameObject go)
        {
            var s = go.GetComponent<UI.Selectable>();
            if (s == null || !s.IsInteractable()) return false;
            if (current != null && (s is UI.Button || s is UI.Toggle)) current.selected = go;
            s.Press();
            return true;
        }
    }
}
