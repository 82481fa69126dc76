// Stand-in for UnityEngine (Unity engine), internal part: the live Cameras, Terrains and NavMeshAgents in creation order (Camera.main, Terrain.activeTerrain, agent stepping). Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Live<T> where T : Behaviour
    {
        static readonly List<T> items = new List<T>();
        static Live() { EngineHost.Resetting += items.Clear; }

        internal static void Add(T item) => items.Add(item);

        // Enabled components on active objects, in creation order; destroyed ones are dropped.
        internal static List<T> Active()
        {
            items.RemoveAll(i => i == null);
            return items.FindAll(i => i.isActiveAndEnabled);
        }
    }
}
