// Stand-in for UnityEngine.LayerMask (Unity engine): layer bit masks over a fixed table of the project's layer names. Not the real engine.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // Fixed layer table. Indices 0-5 are the engine's built-in layers; 10 (Terrain) and 14 (Desert)
        // match numbers the game's code uses directly; the rest are the names the code asks for.
        private static readonly string[] s_Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Building Piece", "Item",
            "", "", "Terrain", "", "Weapon", "Claymore", "Desert", "Incubation",
            "S_Vegetation", "S_Vegetation_Big", "Water Build Plane", "ZombieDetectSphere", "", "", "", "",
            "", "", "", "", "", "", "", ""
        };

        private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Names[layer] : "";
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(s_Names, layerName);
        }
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l != -1) mask |= 1 << l;
            }
            return mask;
        }
    }
}
