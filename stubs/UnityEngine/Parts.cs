// The engine's stand-in (see ../../README.md): the state-only parts (ENGINE.md point 10). They keep
// what the game sets so that it can read it back; nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        readonly List<(RuntimeAnimatorController.State state, float time)> playing = new List<(RuntimeAnimatorController.State, float)>();
        static readonly List<Animator> animating = new List<Animator>();
        RuntimeAnimatorController controller;
        public float speed { get; set; } = 1;
        public RuntimeAnimatorController runtimeAnimatorController { get => controller; set { controller = value; if (!animating.Contains(this)) animating.Add(this); } }
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetBool(string name, bool value)
        {
            bool was = GetBool(name);
            parameters[name] = value;
            if (value && !was) Play(name);
            if (!value) playing.RemoveAll(p => p.state.parameter == name && p.state.loop);
        }
        public void SetInteger(string name, int value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        /// <summary>A trigger stays set (GetBool reads it) until reset: there is no state machine to consume it.</summary>
        public void SetTrigger(string name) { parameters[name] = true; Play(name); }
        public void ResetTrigger(string name) => parameters[name] = false;
        public void SetLayerWeight(int layer, float weight) => layerWeights[layer] = weight;
        /// <summary>The clips that play (the stand-in has one layer).</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => playing.Select(p => new AnimatorClipInfo { clip = p.state.clip, weight = 1 }).ToArray();

        void Play(string parameter)
        {
            if (controller == null) return;
            foreach (var state in controller.states.Where(st => st.parameter == parameter))
            {
                playing.RemoveAll(p => p.state == state);
                playing.Add((state, 0));
            }
        }

        /// <summary>Advances the clips that play, sending their animation events to the Animator's object.</summary>
        internal static void Animate(float deltaTime)
        {
            animating.RemoveAll(a => a.destroyed);
            foreach (var a in animating.ToArray())
                if (a.enabled && a.gameObject.activeInHierarchy) a.Advance(deltaTime);
        }

        void Advance(float deltaTime)
        {
            for (int i = 0; i < playing.Count; i++)
            {
                var (state, time) = playing[i];
                float length = Math.Max(1e-3f, state.clip.length);
                float next = time + deltaTime * speed * (state.speedParameter != null ? GetFloat(state.speedParameter) : 1);
                foreach (var e in state.clip.events)
                    for (float t = e.time; t <= next; t += length)
                    {
                        if (t > time) foreach (var c in GetComponents<MonoBehaviour>()) if (c.enabledState) EngineHost.SendMessage(c, e.functionName);
                        if (!state.loop) break;
                    }
                playing[i] = (state, state.loop ? next % length : next);
            }
            playing.RemoveAll(p => !p.state.loop && p.time >= p.state.clip.length);
        }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; set; }
        public float weight { get; set; }
    }

    public class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; } = "";
    }

    public class AnimationClip : Object
    {
        /// <summary>Unity reads it from the clip's curves; the host gives it.</summary>
        public float length { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    /// <summary>The controller's states as the stand-in plays them (not Unity's state machine): a state plays its
    /// clip when its parameter's trigger is set or its bool turns true; a looping one plays while the bool stays true,
    /// at the rate of its speed parameter if it has one.</summary>
    public class RuntimeAnimatorController : Object
    {
        public class State { public string parameter; public AnimationClip clip; public bool loop; public string speedParameter; }
        internal readonly List<State> states = new List<State>();
        /// <summary>Not Unity API: the host's controller asset.</summary>
        public void AddState(string parameter, AnimationClip clip, bool loop = false, string speedParameter = null) =>
            states.Add(new State { parameter = parameter, clip = clip, loop = loop, speedParameter = speedParameter });
    }

    /// <summary>A silent clip with a length.</summary>
    public class AudioClip : Object
    {
        public float length { get; internal set; }
        /// <summary>Not Unity API: the host's blank placeholder for a clip.</summary>
        public static AudioClip Silent(string name, float length) => new AudioClip { name = name, length = length };
    }

    public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
    }

    public static class AudioSettings
    {
        /// <summary>
        /// This stub's audio clock is simply unscaled game time, so it advances with the game's
        /// frames; Unity's dspTime counts the samples the audio system has processed.
        /// </summary>
        public static double dspTime => Time.unscaledTime;
    }

    public class AudioSource : Behaviour
    {
        AudioClip clipValue;
        double startDsp = double.NaN;
        public AudioClip clip { get => clipValue; set { clipValue = value; startDsp = double.NaN; } }
        float volumeValue = 1, pendingTime;
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool isPlaying
        {
            get
            {
                if (double.IsNaN(startDsp) || clipValue == null || AudioSettings.dspTime < startDsp) return false;
                return loop || (AudioSettings.dspTime - startDsp) * Math.Abs(pitch) < clipValue.length;
            }
        }
        public float time
        {
            get
            {
                if (double.IsNaN(startDsp) || clipValue == null) return 0;
                double t = Math.Max(0, (AudioSettings.dspTime - startDsp) * Math.Abs(pitch));
                return (float)(loop && clipValue.length > 0 ? t % clipValue.length : Math.Min(t, clipValue.length));
            }
            set
            {
                // Set while stopped, it is where the next Play starts.
                if (double.IsNaN(startDsp)) pendingTime = value;
                else startDsp = AudioSettings.dspTime - value / Math.Max(1e-3f, Math.Abs(pitch));
            }
        }
        public void Play() { startDsp = AudioSettings.dspTime - pendingTime / Math.Max(1e-3f, Math.Abs(pitch)); pendingTime = 0; }
        public void PlayScheduled(double time) => startDsp = time;
        /// <summary>
        /// No sound plays and nothing is stored here, so isPlaying and time stay as they were;
        /// Unity plays the clip once through this source without replacing its clip.
        /// </summary>
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
        public void Stop() => startDsp = double.NaN;
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public float fieldOfView { get; set; } = 60;
        public RenderTexture targetTexture { get; set; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 256;
        public virtual int height { get; set; } = 256;
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(RenderTexture other) { if (other != null) { width = other.width; height = other.height; } }
        /// <summary>
        /// Does nothing here; Unity frees the memory the render texture holds.
        /// </summary>
        public void Release() { }
    }

    public class Sprite : Object { }

    public class Material : Object
    {
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
        }
        /// <summary>Not Unity API (Unity makes one from a shader): the host's blank placeholder.</summary>
        public Material(string name) { this.name = name; }
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetVector(string name, Vector4 value) => properties[name] = value;
        public void SetTextureOffset(string name, Vector2 value) => properties[name + "_ST"] = value;
        public float GetFloat(string name) => properties.TryGetValue(name, out var v) && v is float f ? f : 0;
        public Vector4 GetVector(string name) => properties.TryGetValue(name, out var v) && v is Vector4 f ? f : default;
        public Vector2 GetTextureOffset(string name) => properties.TryGetValue(name + "_ST", out var v) && v is Vector2 f ? f : Vector2.zero;
    }

    public class Renderer : Component
    {
        Material[] materials = new Material[0];
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => materials.FirstOrDefault(); set => materials = new[] { value }; }
        public Material[] sharedMaterials { get => materials.ToArray(); set => materials = value?.ToArray() ?? new Material[0]; }
    }

    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite { get; set; } }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public Mesh sharedMesh { get; set; }
        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out var w) ? w : 0;
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        internal int[] triangles = new int[0];
        public Vector3[] vertices { get => verts.ToArray(); set => verts = value?.ToArray() ?? new Vector3[0]; }

        /// <summary>Not Unity API (Unity imports meshes): the host's placeholder box mesh.</summary>
        public static Mesh Box(Vector3 size)
        {
            var m = new Mesh { name = "Box" };
            var h = size / 2;
            var v = new List<Vector3>();
            for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
            m.verts = v.ToArray();
            m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            return m;
        }

        internal Bounds bounds
        {
            get
            {
                if (verts.Length == 0) return new Bounds();
                Vector3 min = verts[0], max = verts[0];
                foreach (var p in verts)
                {
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
                return new Bounds { center = (min + max) / 2, size = max - min };
            }
        }

        /// <summary>
        /// mergeSubMeshes and useMatrices are ignored here, so all triangles go into one list and
        /// the transforms are used whatever useMatrices says, while Unity leaves the matrices
        /// unused when useMatrices is false.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var v = new List<Vector3>();
            var t = new List<int>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                int offset = v.Count;
                v.AddRange(ci.mesh.verts.Select(p => ci.transform.m == null ? p : ci.transform.MultiplyPoint(p)));
                t.AddRange(ci.mesh.triangles.Select(i => i + offset));
            }
            verts = v.ToArray();
            triangles = t.ToArray();
        }
    }

    internal struct Bounds
    {
        public Vector3 center, size;
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class MeshFilter : Component { public Mesh sharedMesh { get; set; } }

    public class LightProbeGroup : Behaviour { }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];
        public bool enabled { get; set; } = true;
        public LOD[] GetLODs() => lods.ToArray();
        public void SetLODs(LOD[] value) => lods = value.ToArray();
        public void RecalculateBounds() { }
    }

    public class ParticleSystem : Component
    {
        bool emitting;
        MainModule mainModule;
        public ParticleSystem() { mainModule = new MainModule { startSize = new MinMaxCurve(1) }; }
        public bool isEmitting => emitting;
        public MainModule main => new MainModule { owner = this, size = mainModule.size };
        public void Play() => Play(true);
        public void Play(bool withChildren) { emitting = true; if (withChildren) foreach (var c in GetComponentsInChildren<ParticleSystem>()) if (c != this) c.Play(false); }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { emitting = false; if (withChildren) foreach (var c in GetComponentsInChildren<ParticleSystem>()) if (c != this) c.Stop(false); }
        public void Clear() => Clear(true);
        /// <summary>
        /// Empty here, as this stub keeps no particles; Unity removes the particles that are alive.
        /// </summary>
        public void Clear(bool withChildren) { }

        public struct MainModule
        {
            internal ParticleSystem owner;
            internal MinMaxCurve size;
            public MinMaxCurve startSize
            {
                get => size;
                set { size = value; if (owner != null) owner.mainModule.size = value; }
            }
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; constantMin = constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) { constant = max; constantMin = min; constantMax = max; }
        }
    }

    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class QualitySettings
    {
        static int level;
        internal static void Reset()
        {
            level = 0; vSyncCount = 1; masterTextureLimit = 0; anisotropicFiltering = AnisotropicFiltering.Enable; antiAliasing = 0;
            shadows = ShadowQuality.All; shadowResolution = ShadowResolution.Medium; shadowDistance = 40; lodBias = 1;
        }
        public static string[] names { get; set; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int GetQualityLevel() => level;
        /// <summary>
        /// Only the index changes here: applyExpensiveChanges is ignored and vSyncCount, shadows
        /// and the other settings keep their values, unlike Unity, which applies the chosen level's
        /// settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, names.Length - 1);
        public static int vSyncCount { get; set; } = 1;
        public static int masterTextureLimit { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static float shadowDistance { get; set; } = 40;
        public static float lodBias { get; set; } = 1;
    }

    public static class Screen
    {
        public static Resolution[] resolutions { get; set; } = {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        internal static void Reset() => SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
        /// <summary>
        /// width and height change at once here; Unity applies a new resolution at the end of the
        /// frame, so its Screen.width still reads the old value until then.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
        public static void SetResolution(int w, int h, bool fullscreen) => SetResolution(w, h, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    public static class ScreenCapture
    {
        static readonly byte[] blankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
        // Either separator names a folder, as on the platform the editor runs on.
        public static void CaptureScreenshot(string filename) => System.IO.File.WriteAllBytes(filename.Replace('\\', System.IO.Path.DirectorySeparatorChar), blankPng);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        internal readonly Dictionary<string, float> exposed = new Dictionary<string, float>();
        /// <summary>
        /// Any name is accepted and gives true here; Unity returns false for a name that is not an
        /// exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value) { exposed[name] = value; return true; }
        /// <summary>Unity's GetFloat: reads an exposed parameter back.</summary>
        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
    }
}
