// Stand-in for VisualDesignCafe Nature Renderer (vegetation drawing asset): keeps the list of active renderers; draws nothing. Not the real asset.
using System.Collections.Generic;
using UnityEngine;

namespace VisualDesignCafe.Rendering.Nature
{
    public class NatureRenderer : MonoBehaviour
    {
        static readonly List<NatureRenderer> renderers = new();
        public static IReadOnlyList<NatureRenderer> Renderers => renderers;
        static NatureRenderer() { EngineHost.Resetting += () => renderers.Clear(); }

        void OnEnable() => renderers.Add(this);
        void OnDisable() => renderers.Remove(this);

        public void Render(Camera camera) { }
    }
}
