// Stand-in for UnityEngine.Rendering, UnityEngine.Rendering.PostProcessing and UnityEngine.VFX (Unity render pipeline, post-processing and VFX Graph): hooks and volumes that hold values; nothing is rendered. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera[]> beginFrameRendering;
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;

        // Host hook: raise the begin-frame and begin-camera events for the active cameras.
        public static void HostBeginFrame()
        {
            var cams = Camera.allCameras;
            beginFrameRendering?.Invoke(default, cams);
            foreach (var c in cams) beginCameraRendering?.Invoke(default, c);
        }
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool enabled = true;
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            foreach (var s in settings) if (s is T t) { outSetting = t; return true; }
            outSetting = null;
            return false;
        }
    }

    public class PostProcessVolume : MonoBehaviour
    {
        public bool isGlobal;
        public float weight = 1f;
        public float priority;
        public PostProcessProfile sharedProfile;
        /// <summary>
        /// profile returns the sharedProfile object itself in this stub, unlike post-processing,
        /// where reading profile makes a copy of the shared profile for this volume alone, so edits
        /// made here reach every volume that shares the asset.
        /// </summary>
        public PostProcessProfile profile { get => sharedProfile; set => sharedProfile = value; }
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void SetFloat(string name, float f) => values[name] = f;
        public void SetVector3(string name, Vector3 v) => values[name] = v;
        public void SetBool(string name, bool b) => values[name] = b;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0f;
    }
}
