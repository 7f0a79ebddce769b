// The engine's stand-in (see ../../README.md): post-processing volumes and effects keep their settings; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum KernelSize { Small, Medium, Large, VeryLarge }

    public class ParameterOverride<T>
    {
        public T value;
        public bool overrideState;
        public void Override(T x) { overrideState = true; value = x; }
    }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public ParameterOverride<bool> enabled = new ParameterOverride<bool>();
    }

    public class Bloom : PostProcessEffectSettings
    {
        public ParameterOverride<float> intensity = new ParameterOverride<float>(), threshold = new ParameterOverride<float>();
    }

    public class ColorGrading : PostProcessEffectSettings
    {
        public ParameterOverride<float> contrast = new ParameterOverride<float>(), postExposure = new ParameterOverride<float>(), saturation = new ParameterOverride<float>();
    }

    public class DepthOfField : PostProcessEffectSettings
    {
        public ParameterOverride<float> aperture = new ParameterOverride<float>(), focalLength = new ParameterOverride<float>(), focusDistance = new ParameterOverride<float>();
        public ParameterOverride<KernelSize> kernelSize = new ParameterOverride<KernelSize>();
    }

    public class Vignette : PostProcessEffectSettings
    {
        public ParameterOverride<float> intensity = new ParameterOverride<float>(), smoothness = new ParameterOverride<float>();
    }

    public class PostProcessVolume : MonoBehaviour
    {
        public float weight = 1;
        internal List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
    }

    public sealed class PostProcessManager
    {
        public static PostProcessManager instance { get; } = new PostProcessManager();

        /// <summary>
        /// The priority argument is dropped in this stub; the real QuickVolume sets the volume's
        /// priority and makes it global.
        /// </summary>
        public PostProcessVolume QuickVolume(int layer, float priority, params PostProcessEffectSettings[] settings)
        {
            var go = new GameObject("Quick Volume") { layer = layer };
            var v = go.AddComponent<PostProcessVolume>();
            v.settings.AddRange(settings);
            return v;
        }
    }

    public static class RuntimeUtilities
    {
        /// <summary>
        /// The destroyProfile argument is ignored here, since this stub keeps no profile; the real
        /// RuntimeUtilities.DestroyVolume also destroys the volume's profile when it is true.
        /// </summary>
        public static void DestroyVolume(PostProcessVolume volume, bool destroyProfile, bool destroyGameObject = false)
        {
            if (volume == null) return;
            if (destroyGameObject) Object.Destroy(volume.gameObject);
            else Object.Destroy(volume);
        }
    }
}
