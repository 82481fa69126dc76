/*
 * Hooks into the start of each render-pipeline frame and renders each active nature renderer once
 * per camera.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace VisualDesignCafe.Rendering.Nature
{
    public static class NatureRendererSrp
    {
        [RuntimeInitializeOnLoadMethod]
        static void Initialize()
        {
            // Removing first stops a repeated Initialize call from attaching the handler twice.
            RenderPipelineManager.beginFrameRendering -= OnBeginFrameRendering;
            RenderPipelineManager.beginFrameRendering += OnBeginFrameRendering;
        }

        static void OnBeginFrameRendering(ScriptableRenderContext context, Camera[] cameras)
        {
            // An InvalidOperationException from the loops is swallowed, skipping that frame's
            // remaining renders.
            try
            {
                foreach (var renderer in NatureRenderer.Renderers)
                {
                    foreach (var cam in cameras)
                    {
                        if (renderer.isActiveAndEnabled)
                            renderer.Render(cam);
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
