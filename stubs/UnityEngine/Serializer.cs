// The engine's stand-in (see ../../README.md): Unity's serializer rules, for new components
// (serialized defaults), Instantiate (copies) and JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var ty = t; ty != null && ty != typeof(Object) && ty != typeof(object); ty = ty.BaseType)
                foreach (var fi in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (fi.IsInitOnly || fi.IsLiteral || fi.IsNotSerialized) continue;
                    if (!fi.IsPublic && fi.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!Serializable(fi.FieldType)) continue;
                    list.Add(fi);
                }
            return fieldCache[t] = list.ToArray();
        }

        internal static bool IsSerializableClass(Type t) =>
            !typeof(Object).IsAssignableFrom(t) && t.GetCustomAttribute<SerializableAttribute>() != null && !t.IsAbstract
            && !t.IsGenericTypeDefinition && !(t.IsGenericType && !typeof(Events.UnityEventBase).IsAssignableFrom(t) && t.GetGenericTypeDefinition() != typeof(List<>));

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsValueType) return t.Namespace != null && t.Namespace.StartsWith("UnityEngine") || t.GetCustomAttribute<SerializableAttribute>() != null;
            return IsSerializableClass(t);
        }

        // ---------- defaults (ENGINE.md point 2) ----------
        internal static void ApplyDefaults(object o) => ApplyDefaults(o, 0);
        static void ApplyDefaults(object o, int depth)
        {
            if (depth > 7) return;
            foreach (var f in Fields(o.GetType()))
            {
                object v = f.GetValue(o);
                if (v == null)
                {
                    v = DefaultFor(f.FieldType, depth);
                    if (v != null) f.SetValue(o, v);
                }
                else if (!f.FieldType.IsValueType && IsSerializableClass(f.FieldType)) ApplyDefaults(v, depth + 1);
            }
        }

        static object DefaultFor(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (!t.IsValueType && IsSerializableClass(t))
            {
                var inst = Activator.CreateInstance(t, true);
                ApplyDefaults(inst, depth + 1);
                return inst;
            }
            return null;
        }

        // ---------- Instantiate (ENGINE.md point 1) ----------
        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            bool wasAsset = EngineHost.buildingAsset;
            EngineHost.buildingAsset = true; // built quiet, woken below
            GameObject clone;
            try { clone = CloneTree(srcGo, map); }
            finally { EngineHost.buildingAsset = wasAsset; }
            foreach (var pair in map) if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            clone.name = srcGo.name + "(Clone)";
            if (parent != null) clone.transform.SetParent(parent, false);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            if (!wasAsset)
            {
                Wake(clone);
                EngineHost.Refresh(clone);
            }
            return original is GameObject ? clone : map[original];
        }

        // The copy joins the scene (its parent's, or the active one).
        static void Wake(GameObject go)
        {
            go.isAsset = false;
            go.scene = go.transform.parent != null ? go.transform.parent.gameObject.scene : EngineHost.activeScene;
            EngineHost.sceneObjects.Add(go);
            foreach (var ch in go.transform.children) Wake(ch.gameObject);
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.layer = src.layer; dst.tag = src.tag; dst.activeSelfValue = src.activeSelfValue;
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            if (src.transform is RectTransform rs) ((RectTransform)dst.transform).size = rs.size;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.AttachComponent(nc);
                if (c is Behaviour b) ((Behaviour)nc).EnabledQuiet = b.enabled;
                map[c] = nc;
            }
            foreach (var ch in src.transform.children)
            {
                var cc = CloneTree(ch.gameObject, map);
                cc.transform.parentTr = dst.transform;
                dst.transform.children.Add(cc.transform);
            }
            return dst;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, 0));
            if (src is Component) CopyEngineState(src, dst, map);
        }

        // The engine's own components keep their state in private fields: copied whole, but for the
        // object's bookkeeping.
        static readonly string[] bookkeeping = { "go", "awoken", "enabledState", "started", "order", "created", "id", "destroyed", "parentTr", "children" };
        static void CopyEngineState(object src, object dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                if (t.Assembly != typeof(Object).Assembly) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !bookkeeping.Contains(f.Name) && !f.IsPublic) f.SetValue(dst, CopyEngineValue(f.GetValue(src), map));
            }
        }

        static object CopyEngineValue(object v, Dictionary<Object, Object> map)
        {
            if (v is Events.UnityEventBase || v is IList) return CopyValue(v, v.GetType(), map, 0);
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            return v;
        }

        static object CopyValue(object v, Type t, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return DefaultFor(t, depth); // the serializer keeps no null but for object references
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type vt = v.GetType();
            if (vt.IsPrimitive || vt.IsEnum || v is string) return v;
            if (v is Array arr)
            {
                var na = Array.CreateInstance(vt.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), vt.GetElementType(), map, depth), i);
                return na;
            }
            if (v is IList list && vt.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(vt);
                foreach (var item in list) nl.Add(CopyValue(item, vt.GetGenericArguments()[0], map, depth));
                return nl;
            }
            if (depth > 7) return v;
            if (vt.IsValueType && vt.Namespace != null && vt.Namespace.StartsWith("UnityEngine")) return v;
            object copy = vt.IsValueType ? v : Activator.CreateInstance(vt, true);
            foreach (var f in Fields(vt)) f.SetValue(copy, CopyValue(f.GetValue(v), f.FieldType, map, depth + 1));
            if (v is Events.UnityEventBase e) e.CopyPersistentTo((Events.UnityEventBase)copy, map);
            return copy;
        }

        // ---------- JsonUtility (ENGINE.md point 11) ----------
        internal static JsonNode ToNode(object v, Type t)
        {
            if (v == null)
            {
                if (t == typeof(string)) return JsonValue.Create("");
                if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) return new JsonArray();
                if (typeof(Object).IsAssignableFrom(t)) return new JsonObject { ["instanceID"] = 0 };
                if (IsSerializableClass(t)) v = Activator.CreateInstance(t, true);
                else return null;
            }
            switch (v)
            {
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case Enum e: return JsonValue.Create(Convert.ToInt64(e));
                case float f: return JsonValue.Create(f);
                case double d: return JsonValue.Create(d);
                case Object o: return new JsonObject { ["instanceID"] = o.id };
            }
            Type vt = v.GetType();
            if (vt.IsPrimitive) return JsonValue.Create(Convert.ToInt64(v));
            if (v is IList list)
            {
                var ja = new JsonArray();
                Type et = vt.IsArray ? vt.GetElementType() : vt.GetGenericArguments()[0];
                foreach (var item in list) ja.Add(ToNode(item, et));
                return ja;
            }
            (v as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var jo = new JsonObject();
            foreach (var f in Fields(vt)) jo[f.Name] = ToNode(f.GetValue(v), f.FieldType);
            return jo;
        }

        internal static object FromNode(JsonNode n, Type t, object existing)
        {
            if (n == null) return existing;
            if (t == typeof(string)) return n.GetValue<string>();
            if (t == typeof(bool)) return n.GetValue<bool>();
            if (t.IsEnum) return Enum.ToObject(t, n.GetValue<long>());
            if (t.IsPrimitive) return Convert.ChangeType(n.GetValue<double>(), t);
            if (typeof(Object).IsAssignableFrom(t)) return existing;
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = n.AsArray().Select(x => FromNode(x, et, et.IsValueType ? Activator.CreateInstance(et) : null)).ToList();
                if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                var l = (IList)Activator.CreateInstance(t);
                foreach (var i in items) l.Add(i);
                return l;
            }
            object target = existing ?? Activator.CreateInstance(t, true);
            var jo = n.AsObject();
            foreach (var f in Fields(t))
                if (jo.TryGetPropertyValue(f.Name, out var fn)) f.SetValue(target, FromNode(fn, f.FieldType, f.GetValue(target)));
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return target;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // A MonoBehaviour or ScriptableObject passed in gives only {"instanceID": id} in this
            // stub, unlike Unity, whose ToJson writes out that object's serialized fields.
            return Serializer.ToNode(obj, obj.GetType()).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            var node = JsonNode.Parse(json);
            if (!(node is JsonObject)) throw new ArgumentException("JSON must represent an object type.");
            // For a type derived from UnityEngine.Object, this gives null in this stub, unlike
            // Unity, whose FromJson throws an ArgumentException and leaves such types to
            // FromJsonOverwrite.
            return Serializer.FromNode(node, type, null);
        }
    }
}
