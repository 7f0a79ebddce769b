// The engine's stand-in (see ../../README.md): objects, components and the transform hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        internal static int nextId;
        internal int id = ++nextId;
        string objName = "";

        public virtual string name { get => objName; set => objName = value ?? ""; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => o is Object ob ? this == ob : (o == null && destroyed);
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0);
        public static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            EngineHost.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            EngineHost.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Here the root of a child object is moved to the persistent scene, while Unity only
            // warns for a non-root object and leaves it in place.
            if (go != null) go.transform.root.gameObject.SetSceneRecursive(EngineHost.DontDestroyScene);
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in EngineHost.sceneObjects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
                foreach (var c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Serializer.Instantiate(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Serializer.Instantiate(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Serializer.Instantiate(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Serializer.Instantiate(original, parent, position, rotation);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isAsset;
        internal int scene;
        Transform tr;
        /// <summary>
        /// Any int is accepted here, while Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string can be set as the tag in this stub, unlike Unity, which throws when the tag
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("GameObject") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = EngineHost.buildingAsset;
            scene = EngineHost.activeScene;
            if (!isAsset) EngineHost.sceneObjects.Add(this);
            bool rect = components.Contains(typeof(RectTransform));
            tr = rect ? new RectTransform() : new Transform();
            tr.gameObject = this;
            this.components.Add(tr);
            foreach (var t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (tr.parent is null || tr.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            activeSelfValue = value;
            EngineHost.Refresh(this);
        }

        internal void SetSceneRecursive(int s)
        {
            scene = s;
            foreach (var c in tr.children) c.gameObject.SetSceneRecursive(s);
        }

        /// <summary>
        /// Plain string comparison: an undefined tag just gives false here, while Unity reports an
        /// error for it.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(c);
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            EngineHost.Refresh(this);
            return c;
        }

        internal void AttachComponent(Component c)
        {
            c.gameObject = this;
            Serializer.ApplyDefaults(c);
            components.Add(c);
            EngineHost.Register(c);
        }

        public T GetComponent<T>() => Component.Find<T>(components);
        public Component GetComponent(Type t) => components.FirstOrDefault(c => !c.destroyed && t.IsInstanceOfType(c));
        public T GetComponentInChildren<T>() => tr.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => tr.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => tr.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => tr.GetComponentsInChildren<T>(includeInactive);
        public T[] GetComponents<T>() => tr.GetComponents<T>();
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, enabledState, started;
        internal int order, created;

        public GameObject gameObject { get => go; internal set => go = value; }
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public override string name { get => go.name; set => go.name = value; }
        public bool CompareTag(string t) => go.tag == t;

        internal static T Find<T>(List<Component> list)
        {
            foreach (var c in list) if (!c.destroyed && c is T t) return t;
            return default;
        }

        public T GetComponent<T>() => Find<T>(go.components);
        public Component GetComponent(Type t) => go.GetComponent(t);
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && o == null);
        }
        public T[] GetComponents<T>() => go.components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            Collect(transform, includeInactive, result);
            return result.ToArray();
        }
        static void Collect<T>(Transform t, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.components) if (!c.destroyed && c is T x) result.Add(x);
            foreach (var ch in t.children) Collect(ch, includeInactive, result);
        }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set { if (enabledValue == value) return; enabledValue = value; if (go != null) EngineHost.Refresh(go); }
        }
        public bool isActiveAndEnabled => enabledState;
        internal bool EnabledQuiet { set => enabledValue = value; }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
        public void StopCoroutine(System.Collections.IEnumerator routine) => EngineHost.StopCoroutines(this, routine);
        public void StopAllCoroutines() => EngineHost.StopCoroutines(this, null);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t)
        {
            var so = (ScriptableObject)Activator.CreateInstance(t, true);
            Serializer.ApplyDefaults(so);
            EngineHost.SendMessage(so, "Awake");
            EngineHost.SendMessage(so, "OnEnable");
            return so;
        }
    }

    public enum Space { World, Self }

    public class Transform : Component, System.Collections.IEnumerable
    {
        internal Transform parentTr;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value.Normalized(); }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }
        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException for a child out of bounds.
        /// </summary>
        public Transform GetChild(int i) => children[i];
        public Transform root { get { var t = this; while (t.parentTr != null) t = t.parentTr; return t; } }
        public System.Collections.IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Transform parent { get => parentTr; set => SetParent(value, true); }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is null || p.destroyed) p = null;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ls = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            parentTr?.children.Remove(this);
            parentTr = p;
            if (p != null)
            {
                p.children.Add(this);
                if (!gameObject.isAsset) gameObject.SetSceneRecursive(p.gameObject.scene);
            }
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(Div(ls.x, ps.x), Div(ls.y, ps.y), Div(ls.z, ps.z));
            }
            if (wasActive != gameObject.activeInHierarchy) EngineHost.Refresh(gameObject);
        }
        static float Div(float a, float b) => Math.Abs(b) < 1e-8f ? a : a / b;

        public void SetAsFirstSibling()
        {
            // A root transform is left unchanged here, while Unity moves a root object to the top
            // of its scene's root order.
            if (parentTr == null) return;
            parentTr.children.Remove(this);
            parentTr.children.Insert(0, this);
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentTr) if (t == p) return true;
            return false;
        }

        /// <summary>
        /// Internal here, while Unity exposes lossyScale as a public read-only property.
        /// </summary>
        internal Vector3 lossyScale => parentTr == null ? localScl : Vector3.Scale(parentTr.lossyScale, localScl);

        public Vector3 position
        {
            get => parentTr == null ? localPos : parentTr.TransformPoint(localPos);
            set => localPos = parentTr == null ? value : parentTr.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTr == null ? localRot : parentTr.rotation * localRot;
            set => localRotation = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value;
        }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = FromToRotation(Vector3.up, value); }

        static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            Vector3 axis = Vector3.Cross(from, to);
            float angle = Vector3.Angle(from, to);
            if (axis.sqrMagnitude < 1e-10f) axis = Math.Abs(from.x) < 0.9f ? Vector3.Cross(from, Vector3.right) : Vector3.Cross(from, Vector3.up);
            return Quaternion.AngleAxis(angle, axis);
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPos + localRot * Vector3.Scale(localScl, p);
            return parentTr == null ? local : parentTr.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentTr != null) p = parentTr.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRot) * (p - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformDirection(float x, float y, float z) => rotation * new Vector3(x, y, z);
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public Matrix4x4 localToWorldMatrix => parentTr == null
            ? Matrix4x4.TRS(localPos, localRot, localScl)
            : parentTr.localToWorldMatrix * Matrix4x4.TRS(localPos, localRot, localScl);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.Inverse();

        public void Translate(Vector3 t) => Translate(t, Space.Self);
        public void Translate(Vector3 t, Space relativeTo) => position += relativeTo == Space.World ? t : TransformDirection(t);

        public void Rotate(Vector3 euler) => Rotate(euler, Space.Self);
        public void Rotate(Vector3 euler, Space relativeTo) => ApplyRotation(Quaternion.Euler(euler), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo) => ApplyRotation(Quaternion.AngleAxis(angle, axis), relativeTo);
        void ApplyRotation(Quaternion q, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// The rect size is fixed, and the corners are taken around the transform's origin as if
        /// the pivot were centred. Unity computes them from the rect's own size, pivot and anchors.
        /// </summary>
        internal Vector2 size = new Vector2(100, 30);
        public void GetWorldCorners(Vector3[] corners)
        {
            Vector3 h = new Vector3(size.x / 2, size.y / 2, 0);
            corners[0] = TransformPoint(new Vector3(-h.x, -h.y, 0));
            corners[1] = TransformPoint(new Vector3(-h.x, h.y, 0));
            corners[2] = TransformPoint(new Vector3(h.x, h.y, 0));
            corners[3] = TransformPoint(new Vector3(h.x, -h.y, 0));
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    /// <summary>
    /// The header text is thrown away here, while Unity keeps it in a public field, as it does for
    /// the tooltip and range limits below.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public int order;
        public DefaultExecutionOrder(int order) { this.order = order; }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
        public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
