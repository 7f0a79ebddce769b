// The engine's stand-in (see ../../README.md): the player loop that Unity runs and the host drives.
// Not Unity API: this is where the host (host/) hands in the project's data, the scenes and the keys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal const int DontDestroyScene = -1;
        public static string[] layerNames = new string[32];
        /// <summary>The physics settings' layer collision matrix: pairs of layers whose colliders don't collide.</summary>
        public static readonly HashSet<(int, int)> ignoredLayerPairs = new HashSet<(int, int)>();
        public static readonly Dictionary<string, InputAxis> axes = new Dictionary<string, InputAxis>();
        public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        public static readonly Dictionary<string, float> mouseAxes = new Dictionary<string, float>();
        public static bool quitRequested;
        public static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();

        internal static bool buildingAsset;
        internal static bool buildingScene;
        internal static int activeScene;
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<Component> behaviours = new List<Component>();
        static bool behavioursDirty;
        static int created;
        static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Action> endOfFrame = new List<Action>();
        static int sceneHandles;

        /// <summary>A UI rect's size, as the scene gives it (its position is the Transform's).</summary>
        public static void SetRectSize(RectTransform rect, Vector2 size) => rect.size = size;

        /// <summary>Makes what the action creates an asset (a prefab): no messages, not found by FindObjectOfType.</summary>
        public static T Asset<T>(Func<T> make)
        {
            bool was = buildingAsset;
            buildingAsset = true;
            try { return make(); } finally { buildingAsset = was; }
        }

        /// <summary>Forgets every object, scene and time value: a fresh player.</summary>
        public static void Reset()
        {
            // As at quitting: every object gets OnDisable and OnDestroy.
            foreach (var go in sceneObjects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            sceneObjects.Clear(); behaviours.Clear(); pendingStart.Clear(); destroyQueue.Clear(); coroutines.Clear(); endOfFrame.Clear();
            held.Clear(); mouseAxes.Clear(); quitRequested = false;
            Time.Reset(); Random.Reset(1); QualitySettings.Reset(); Screen.Reset(); Physics.Reset(); AudioListener.pause = false;
            SceneManager.ResetEvents();
            activeScene = 0;
            Application.Reset();
            UnityEngine.EventSystems.EventSystem.current = null;
        }

        // ---------- lifecycle ----------
        internal static void Register(Component c)
        {
            c.created = ++created;
            var attr = c.GetType().GetCustomAttribute<DefaultExecutionOrder>(true);
            c.order = attr?.order ?? 0;
            if (c is MonoBehaviour) { behaviours.Add(c); behavioursDirty = true; }
        }

        /// <summary>Brings the components of go and its children alive or puts them to sleep, as their state asks.</summary>
        internal static void Refresh(GameObject go)
        {
            if (buildingScene || go.isAsset || go.destroyed) return;
            foreach (var c in go.components.ToArray()) RefreshComponent(c);
            foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        static void RefreshComponent(Component c)
        {
            if (c.destroyed || c.go.isAsset || !(c is MonoBehaviour mb)) return;
            bool alive = c.go.activeInHierarchy;
            if (alive && !c.awoken)
            {
                c.awoken = true;
                SendMessage(c, "Awake");
                if (c.destroyed) return;
                alive = c.go.activeInHierarchy;
            }
            bool want = alive && mb.enabled;
            if (want && !c.enabledState)
            {
                c.enabledState = true;
                if (!c.started) pendingStart.Add(c);
                SendMessage(c, "OnEnable");
            }
            else if (!want && c.enabledState)
            {
                c.enabledState = false;
                SendMessage(c, "OnDisable");
            }
            if (!alive) StopCoroutines(mb, null);
        }

        static readonly Dictionary<(Type, string, string), MethodInfo> methods = new Dictionary<(Type, string, string), MethodInfo>();
        /// <summary>The method of that name taking those arguments (by count, and by type where they are known), private ones included.</summary>
        internal static MethodInfo FindMethod(Type t, string name, object[] args)
        {
            // Messages (no arguments, every frame) skip building a signature.
            var key = (t, name, args.Length == 0 ? "" : string.Join(",", args.Select(a => a?.GetType().FullName ?? "null")));
            if (methods.TryGetValue(key, out var m)) return m;
            for (var ty = t; ty != null && m == null; ty = ty.BaseType)
            {
                var candidates = ty.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length == args.Length).ToList();
                m = candidates.FirstOrDefault(x => x.GetParameters().Select((p, i) => args[i] == null || p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok))
                    ?? candidates.FirstOrDefault();
            }
            methods[key] = m;
            return m;
        }

        internal static object SendMessage(object target, string name, params object[] args)
        {
            var m = FindMethod(target.GetType(), name, args);
            if (m == null) return null;
            try
            {
                var result = m.Invoke(target, args);
                if (result is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
                return result;
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
                return null;
            }
        }

        static Component[] Ordered()
        {
            if (behavioursDirty)
            {
                behaviours.RemoveAll(c => c.destroyed);
                var sorted = behaviours.OrderBy(c => c.order).ThenBy(c => c.created).ToList();
                behaviours.Clear(); behaviours.AddRange(sorted);
                behavioursDirty = false;
            }
            return behaviours.ToArray();
        }

        static void Broadcast(string message)
        {
            foreach (var c in Ordered())
            {
                if (c.destroyed || !c.enabledState) continue;
                StartIfDue(c);
                if (!c.destroyed && c.enabledState) SendMessage(c, message);
            }
        }

        // Start comes in the order the scripts came alive (script order first), as Unity queues it.
        static readonly List<Component> pendingStart = new List<Component>();
        static void RunStarts()
        {
            var due = pendingStart.OrderBy(c => c.order).ToList();
            pendingStart.Clear();
            foreach (var c in due) StartIfDue(c);
        }

        static void StartIfDue(Component c)
        {
            if (c.destroyed || !c.enabledState || c.started) return;
            c.started = true;
            SendMessage(c, "Start");
        }

        // ---------- destruction ----------
        internal static void ScheduleDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyComponent(c);
                go.transform.parentTr?.children.Remove(go.transform);
                go.destroyed = true;
                sceneObjects.Remove(go);
            }
            else if (obj is Transform tr) DestroyNow(tr.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c.enabledState) { c.enabledState = false; SendMessage(c, "OnDisable"); }
            if (c is MonoBehaviour mb) StopCoroutines(mb, null);
            if (c.awoken) SendMessage(c, "OnDestroy");
            if (c is Collider col) Physics.Forget(col);
            c.destroyed = true;
            behavioursDirty = true;
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            if (!owner.gameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!"); co.stopped = true; return co; }
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines)
                if (co.owner == (object)owner && (routine == null || co.stack.Contains(routine))) co.stopped = true;
        }

        // Runs the coroutine until it yields something to wait on, or ends.
        static void Advance(Coroutine co)
        {
            co.wait = null;
            while (!co.stopped && co.stack.Count > 0)
            {
                bool more;
                try { more = co.stack.Peek().MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.stopped = true; break; }
                if (co.owner.destroyed) { co.stopped = true; break; }
                if (!more) { co.stack.Pop(); continue; }
                object y = co.stack.Peek().Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
                co.wait = y ?? Coroutine.NextFrame;
                co.waitStart = Time.time; co.waitStartUnscaled = Time.unscaledTime;
                return;
            }
            co.done = true;
        }

        static bool Ready(Coroutine co, string phase)
        {
            switch (co.wait)
            {
                case WaitForFixedUpdate _: return phase == "fixed";
                case WaitForEndOfFrame _: return phase == "end";
                case WaitForSeconds w: return phase == "update" && Time.time - co.waitStart >= w.seconds;
                case WaitForSecondsRealtime w: return phase == "update" && Time.unscaledTime - co.waitStartUnscaled >= w.seconds;
                case CustomYieldInstruction cy: return phase == "update" && !cy.keepWaiting;
                case Coroutine other: return phase == "update" && (other.done || other.stopped);
                case AsyncOperation op: return phase == "update" && op.isDone;
                default: return phase == "update";
            }
        }

        static void RunCoroutines(string phase)
        {
            foreach (var co in coroutines.ToArray())
                if (!co.stopped && !co.done && co.wait != null && co.waitFrame != Time.frameCount && Ready(co, phase)) { co.waitFrame = Time.frameCount; Advance(co); }
            coroutines.RemoveAll(c => c.stopped || c.done);
        }

        // ---------- frames ----------
        /// <summary>Runs one frame: the keys in held are down during it.</summary>
        public static void Frame()
        {
            Input.BeginFrame();
            Time.BeginFrame();
            RunStarts();
            Time.fixedAccumulator += Time.deltaTime;
            while (Time.fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                Time.fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixed = true;
                Broadcast("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.inFixed = false;
                RunCoroutines("fixed");
            }
            EventSystems.EventSystem.ProcessInput();
            Broadcast("Update");
            RunCoroutines("update");
            Animator.Animate(Time.deltaTime);
            Broadcast("LateUpdate");
            RunCoroutines("end");
            foreach (var item in destroyQueue.ToArray())
                if (item.time <= Time.time) { destroyQueue.Remove(item); if (!item.obj.destroyed) DestroyNow(item.obj); }
            var actions = endOfFrame.ToArray();
            endOfFrame.Clear();
            foreach (var a in actions) a();
            Input.EndFrame();
        }

        internal static void AtEndOfFrame(Action a) => endOfFrame.Add(a);

        // ---------- scenes ----------
        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));

        internal static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);

        /// <summary>Replaces the scene at once: destroys what it doesn't keep, builds the next, wakes it, raises sceneLoaded.</summary>
        public static void LoadScene(int index)
        {
            if (index < 0 || index >= scenes.Count) { Debug.LogError("Scene with build index " + index + " couldn't be loaded"); return; }
            foreach (var go in sceneObjects.ToArray())
                if (!go.destroyed && go.transform.parent == null && go.scene != DontDestroyScene) DestroyNow(go);
            destroyQueue.RemoveAll(d => d.obj.destroyed);
            activeScene = ++sceneHandles;
            SceneManager.activeName = scenes[index].name;
            SceneManager.activeIndex = index;
            Time.timeSinceLevelLoadStart = Time.time;
            buildingScene = true;
            try { scenes[index].build(); }
            finally { buildingScene = false; }
            // Awake and OnEnable once the whole scene exists, in script order.
            var fresh = sceneObjects.Where(g => g.scene == activeScene && g.transform.parent == null).ToList();
            var comps = new List<Component>();
            foreach (var root in fresh) comps.AddRange(root.transform.GetComponentsInChildren<Component>(false));
            foreach (var c in comps.OrderBy(c => c.order).ThenBy(c => c.created)) RefreshComponent(c);
            SceneManager.RaiseLoaded(new Scene { name = scenes[index].name, buildIndex = index });
        }
    }

    public class InputAxis
    {
        public KeyCode[] positive = new KeyCode[0];
        public KeyCode[] negative = new KeyCode[0];
        public string mouse;
    }

    // ---------- coroutines and yield instructions ----------
    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly object NextFrame = new object();
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float waitStart, waitStartUnscaled;
        internal int waitFrame = -1;
        internal bool stopped, done;
        internal Coroutine() { }
    }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        internal float seconds; float until;
        public WaitForSecondsRealtime(float time) { seconds = time; until = Time.unscaledTime + time; }
        public override bool keepWaiting => Time.unscaledTime < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    // ---------- time, application, debug ----------
    public static class Time
    {
        const float frame = 1f / 60f;
        internal static float fixedAccumulator, timeSinceLevelLoadStart;
        internal static bool inFixed;
        static float scaledTime, fixedTime;
        public static float timeScale { get; set; } = 1;
        /// <summary>
        /// In this stub every frame lasts 1/60 s times timeScale, and unscaledDeltaTime is always
        /// 1/60 s. Unity measures each frame's real duration.
        /// </summary>
        public static float deltaTime => inFixed ? fixedDeltaTime : frame * timeScale;
        public static float unscaledDeltaTime => frame;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Stays the frame's time even inside FixedUpdate in this stub, unlike Unity, which returns
        /// Time.fixedTime there.
        /// </summary>
        public static float time => scaledTime;
        public static float unscaledTime { get; private set; }
        public static float timeSinceLevelLoad => scaledTime - timeSinceLevelLoadStart;
        public static int frameCount { get; private set; }
        internal static void BeginFrame() { frameCount++; unscaledTime += frame; scaledTime += frame * timeScale; }
        internal static void Reset() { timeScale = 1; fixedAccumulator = 0; scaledTime = 0; unscaledTime = 0; frameCount = 0; timeSinceLevelLoadStart = 0; inFixed = false; }
    }

    public static class Application
    {
        public static bool isEditor => false;
        public static bool isPlaying => true;
        static string dataPath;
        /// <summary>GAME_DATA_PATH points it elsewhere (the tests use it); otherwise under the user's data folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    if (string.IsNullOrEmpty(dataPath))
                        dataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Platformer");
                    System.IO.Directory.CreateDirectory(dataPath);
                }
                return dataPath;
            }
        }
        internal static void Reset() => dataPath = null;
        /// <summary>
        /// Only raises the flag that the host's command loop checks, where Unity closes the player.
        /// </summary>
        public static void Quit() => EngineHost.quitRequested = true;
    }

    public static class Debug
    {
        public static Action<string> output = Console.WriteLine;
        public static void Log(object message) => output(message?.ToString());
        public static void LogWarning(object message) => output("Warning: " + message);
        public static void LogError(object message) => output("Error: " + message);
        public static void LogException(Exception e) => output("Exception: " + e);
        /// <summary>
        /// These draw calls do nothing in this stub, while Unity draws the lines in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    /// <summary>
    /// Gizmos here only keep the colour and draw nothing, unlike Unity, which draws them in the
    /// Scene view.
    /// </summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        /// <summary>
        /// The lock state and visibility are only stored in this stub, while Unity applies them to
        /// the system cursor.
        /// </summary>
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    // ---------- input ----------
    public static class Input
    {
        static HashSet<KeyCode> now = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();
        internal static void BeginFrame() { last = now; now = new HashSet<KeyCode>(EngineHost.held); }
        internal static void EndFrame() { foreach (var k in EngineHost.mouseAxes.Keys.ToList()) EngineHost.mouseAxes[k] = 0; }

        public static bool GetKey(KeyCode key) => now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => now.Contains(key) && !last.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !now.Contains(key) && last.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        static InputAxis Axis(string name)
        {
            if (!EngineHost.axes.TryGetValue(name, out var a)) throw new ArgumentException("Input Axis " + name + " is not setup.");
            return a;
        }
        public static bool GetButton(string name) => Axis(name).positive.Any(GetKey) || Axis(name).negative.Any(GetKey);
        public static bool GetButtonDown(string name) => Axis(name).positive.Any(GetKeyDown) || Axis(name).negative.Any(GetKeyDown);
        public static float GetAxisRaw(string name)
        {
            var a = Axis(name);
            if (a.mouse != null) return EngineHost.mouseAxes.TryGetValue(a.mouse, out var v) ? v : 0;
            return (a.positive.Any(GetKey) ? 1 : 0) - (a.negative.Any(GetKey) ? 1 : 0);
        }
        /// <summary>
        /// Returns the raw value in this stub, unlike Unity, which smooths key- and joystick-driven
        /// axes by their sensitivity and gravity.
        /// </summary>
        public static float GetAxis(string name) => GetAxisRaw(name);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        internal static string activeName = "";
        internal static int activeIndex = -1;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void ResetEvents() { sceneLoaded = null; activeName = ""; activeIndex = -1; }
        internal static void RaiseLoaded(Scene s) => sceneLoaded?.Invoke(s, LoadSceneMode.Single);

        public static Scene GetActiveScene() => new Scene { name = activeName, buildIndex = activeIndex };

        public static void LoadScene(string name) => LoadScene(EngineHost.SceneIndex(name));
        public static void LoadScene(int index) => EngineHost.AtEndOfFrame(() => EngineHost.LoadScene(index));
        /// <summary>
        /// The mode is ignored here: the scene is always replaced and sceneLoaded reports Single,
        /// whereas Unity with Additive keeps the open scenes.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            int index = EngineHost.SceneIndex(name);
            // Loads at the end of the next frame.
            EngineHost.AtEndOfFrame(() => EngineHost.AtEndOfFrame(() => { EngineHost.LoadScene(index); op.isDone = true; }));
            return op;
        }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// Has only isDone in this stub, while Unity's AsyncOperation also offers progress,
    /// allowSceneActivation and a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
