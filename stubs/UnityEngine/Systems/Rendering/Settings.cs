// Stand-in for UnityEngine (Unity engine): QualitySettings, DynamicGI, Gizmos, Terrain and other render-side globals holding values; nothing is drawn. Not the real engine.
using System;

namespace UnityEngine
{
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }
    public enum ShadowResolution { Low = 0, Medium = 1, High = 2, VeryHigh = 3 }

    public static class QualitySettings
    {
        static int level = 2;
        static QualitySettings()
        {
            EngineHost.Resetting += () =>
            {
                level = 2; vSyncCount = 1; shadows = ShadowQuality.All; shadowResolution = ShadowResolution.High;
                shadowDistance = 150f; masterTextureLimit = 0; antiAliasing = 0; lodBias = 1f;
            };
        }
        public static string[] names { get; } = { "Low", "Medium", "High", "Ultra" };
        public static int vSyncCount { get; set; } = 1;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;
        public static float shadowDistance { get; set; } = 150f;
        public static int masterTextureLimit { get; set; }
        public static int globalTextureMipmapLimit { get => masterTextureLimit; set => masterTextureLimit = value; }
        public static int antiAliasing { get; set; }
        public static float lodBias { get; set; } = 1f;
        public static int GetQualityLevel() => level;
        /// <summary>
        /// Only the index is stored in this stub, and out-of-range values are clamped; unlike
        /// Unity, picking a level does not apply that level's values, so vSyncCount, shadows and
        /// the other settings keep what they held.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Math.Clamp(index, 0, names.Length - 1);
    }

    public static class DynamicGI
    {
        public static void UpdateEnvironment() { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    public class TerrainData : Object
    {
        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
    }

    // A flat terrain at the object's height: SampleHeight answers 0 (height relative to the terrain's position).
    public class Terrain : Behaviour
    {
        public static Terrain activeTerrain
        {
            get { var all = Live<Terrain>.Active(); return all.Count > 0 ? all[0] : null; }
        }
        public Terrain() { Live<Terrain>.Add(this); }
        public TerrainData terrainData { get; set; } = new TerrainData();
        public float heightmapPixelError { get; set; } = 5f;
        public float basemapDistance { get; set; } = 1000f;
        public bool drawTreesAndFoliage { get; set; } = true;
        public Vector3 GetPosition() => transform.position;
        public float SampleHeight(Vector3 worldPosition) => 0f;
    }
}
