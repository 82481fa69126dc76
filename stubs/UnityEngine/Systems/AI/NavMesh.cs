// Stand-in for UnityEngine.AI (Unity navigation, incl. the NavMeshComponents package): an open, flat world where every point is on the mesh and paths are straight lines. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    /// <summary>
    /// Static NavMesh answers every query at once from its arguments alone, and tracks added
    /// NavMeshData in a set that the host's reset clears.
    /// </summary>
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public enum NavMeshCollectGeometry { RenderMeshes, PhysicsColliders }
    public enum CollectObjects { All, Volume, Children }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public class NavMeshPath
    {
        internal Vector3[] points = new Vector3[0];
        public Vector3[] corners => (Vector3[])points.Clone();
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public void ClearCorners() { points = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
    }

    public class NavMeshData : Object { }

    public struct NavMeshDataInstance
    {
        internal NavMeshData data;
        public bool valid => data != null && NavMesh.loaded.Contains(data);
        public void Remove() { if (data != null) NavMesh.loaded.Remove(data); }
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
        public float agentRadius { get; set; }
        public float agentHeight { get; set; }
        public float agentSlope { get; set; }
        public float agentClimb { get; set; }
    }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform { get; set; }
        public Vector3 size { get; set; }
        public Object sourceObject { get; set; }
        public Component component { get; set; }
        public int area { get; set; }
    }

    public struct NavMeshBuildMarkup
    {
        public bool overrideArea { get; set; }
        public int area { get; set; }
        public bool ignoreFromBuild { get; set; }
        public Transform root { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        internal static readonly HashSet<NavMeshData> loaded = new HashSet<NavMeshData>();
        static NavMesh() { EngineHost.Resetting += loaded.Clear; }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // maxDistance and areaMask are ignored and mask is always reported as 1.
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = 1, hit = true };
            return true;
        }

        // Nothing blocks a straight line: the ray reaches its target without hitting an edge.
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = targetPosition, normal = Vector3.zero, distance = Vector3.Distance(sourcePosition, targetPosition), mask = 1, hit = false };
            return false;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.points = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
        {
            // Adding the same NavMeshData twice keeps one set entry, so removing either instance
            // invalidates both; Unity gives each call its own instance.
            loaded.Add(navMeshData);
            return new NavMeshDataInstance { data = navMeshData };
        }
        public static void RemoveNavMeshData(NavMeshDataInstance handle) => handle.Remove();
        public static void RemoveAllNavMeshData() => loaded.Clear();
    }

    public static class NavMeshBuilder
    {
        // No scene geometry is modelled, so no sources are gathered.
        public static void CollectSources(Transform root, int includedLayerMask, NavMeshCollectGeometry geometry, int defaultArea,
            List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results) => results.Clear();
        public static void CollectSources(Bounds includedWorldBounds, int includedLayerMask, NavMeshCollectGeometry geometry, int defaultArea,
            List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results) => results.Clear();
        /// <summary>
        /// Builds nothing and reports success for any non-null data; Unity bakes the sources into
        /// it.
        /// </summary>
        public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds) => data != null;
    }

    public class NavMeshSurface : MonoBehaviour
    {
        public int agentTypeID;
        public CollectObjects collectObjects;
        public Vector3 size = new Vector3(10f, 10f, 10f);
        public Vector3 center = new Vector3(0f, 2f, 0f);
        public LayerMask layerMask = ~0;
        public NavMeshCollectGeometry useGeometry;
        public int defaultArea;
        public NavMeshData navMeshData;
        /// <summary>
        /// Fixed values whatever agentTypeID holds; Unity looks the settings up by that ID.
        /// </summary>
        public NavMeshBuildSettings GetBuildSettings() => new NavMeshBuildSettings { agentTypeID = agentTypeID, agentRadius = 0.5f, agentHeight = 2f, agentSlope = 45f, agentClimb = 0.75f };
    }

    public class NavMeshModifier : MonoBehaviour
    {
        static readonly List<NavMeshModifier> s_active = new List<NavMeshModifier>();
        public bool overrideArea;
        public int area;
        public bool ignoreFromBuild;
        static NavMeshModifier() { EngineHost.Resetting += s_active.Clear; }
        public static List<NavMeshModifier> activeModifiers => s_active;
        void OnEnable() { if (!s_active.Contains(this)) s_active.Add(this); }
        void OnDisable() => s_active.Remove(this);
    }

    public class NavMeshObstacle : Behaviour
    {
        public bool carving { get; set; }
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 1f;
    }

    public class OffMeshLink : Behaviour
    {
        public bool activated { get; set; } = true;
    }
}
