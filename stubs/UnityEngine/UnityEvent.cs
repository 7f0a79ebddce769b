// The engine's stand-in (see ../../README.md): UnityEvent with runtime listeners and the persistent
// (inspector-wired) calls that the host sets up and Instantiate copies.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<(Object target, string method, object[] args)> persistent = new List<(Object, string, object[])>();
        protected readonly List<Delegate> listeners = new List<Delegate>();

        /// <summary>Not Unity API: a call wired as the inspector would wire it (target, method name, fixed arguments).</summary>
        public void AddPersistentListener(Object target, string method, params object[] args) => persistent.Add((target, method, args));

        public void RemoveAllListeners() => listeners.Clear();

        internal void CopyPersistentTo(UnityEventBase dst, Dictionary<Object, Object> map)
        {
            dst.persistent = persistent.Select(p => (p.target != null && map.TryGetValue(p.target, out var m) ? m : p.target, p.method, p.args)).ToList();
        }

        /// <summary>
        /// An exception from any call reaches the caller wrapped in TargetInvocationException in
        /// this stub, unlike Unity, where it comes out unwrapped.
        /// </summary>
        protected void InvokeAll(object[] dynamicArgs)
        {
            foreach (var (target, method, args) in persistent.ToArray())
            {
                if (target == null) continue;
                object[] use = args.Length > 0 ? args : dynamicArgs;
                var m = EngineHost.FindMethod(target.GetType(), method, use)
                    ?? (target.GetType().GetProperty(method)?.SetMethod);
                // A call wired with no argument (a void method) on an event that has one.
                if (m == null && args.Length == 0 && (m = EngineHost.FindMethod(target.GetType(), method, args)) != null) use = args;
                if (m == null) { Debug.LogError("Missing method " + method + " on " + target); continue; }
                m.Invoke(target, use);
            }
            foreach (var l in listeners.ToArray()) l.DynamicInvoke(dynamicArgs);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() => InvokeAll(new object[0]);
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => listeners.Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(new object[] { arg0, arg1 });
    }
}
