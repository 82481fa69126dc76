// Stand-in for UnityEngine (Unity engine): physics queries. Nothing is simulated; a ray hits only the bounds of active box and sphere colliders, a box overlap meets collider bounds, triggers are entered where bounds meet. Not the real engine.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public struct PhysicsScene
    {
        public bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Physics.Raycast(origin, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        /// <summary>
        /// Empty in this stub, so the scene never advances; in Unity, Simulate steps the physics
        /// scene by the given time.
        /// </summary>
        public void Simulate(float step) { }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        static readonly HashSet<(Collider, Collider)> ignoredPairs = new HashSet<(Collider, Collider)>();
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

        static Physics()
        {
            EngineHost.Resetting += () => { touching.Clear(); ignoredPairs.Clear(); ignoredLayers.Clear(); gravity = new Vector3(0f, -9.81f, 0f); };
        }

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool autoSyncTransforms { get; set; }
        public static bool queriesHitTriggers { get; set; } = true;
        public static PhysicsScene defaultPhysicsScene => default;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            bool triggers = queryTriggerInteraction == QueryTriggerInteraction.Collide ||
                            (queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            float best = maxDistance;
            bool found = false;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (c.isTrigger && !triggers) || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // Only box and sphere colliders can be hit here, and a sphere is hit where the ray
                // enters its axis-aligned world bounds; Unity also hits other collider shapes and
                // tests a sphere against its true surface.
                if (c is not BoxCollider && c is not SphereCollider) continue;
                // As in the engine, a ray that starts inside a shape does not hit it.
                if (c.bounds.Contains(origin) || !EntersBox(c.bounds, origin, dir, out float d, out Vector3 normal) || d > best) continue;
                best = d;
                found = true;
                hitInfo = new RaycastHit { point = origin + dir * d, normal = normal, distance = d, collider = c };
            }
            return found;
        }

        // Box and sphere colliders are hit where the ray enters their world bounds (the slab test).
        static bool EntersBox(Bounds b, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = -dir;
            float near = 0f, far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = dir[axis], lo = b.min[axis], hi = b.max[axis];
                if (Mathf.Abs(d) < 1e-8f) { if (o < lo || o > hi) return false; continue; }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    var n = Vector3.zero;
                    n[axis] = d > 0 ? -1f : 1f;
                    normal = n;
                }
                far = Mathf.Min(far, t2);
                if (near > far) return false;
            }
            distance = near;
            return true;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { hitInfo = default; return false; }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => false;

        /// <summary>
        /// Always misses in this stub; Unity sweeps the sphere along the ray.
        /// </summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { hitInfo = default; return false; }

        /// <summary>
        /// The RaycastAll and SphereCastAll overloads return an empty array here, where Unity
        /// returns every collider the query crosses.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => new RaycastHit[0];
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => new RaycastHit[0];
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => new RaycastHit[0];

        /// <summary>
        /// Sphere queries find nothing in this stub: OverlapSphere gives an empty array,
        /// OverlapSphereNonAlloc gives 0 and CheckSphere gives false, while Unity tests colliders
        /// against the sphere.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => new Collider[0];
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;
        // Active colliders whose world bounds meet the box (the box's rotation is not modelled).
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            bool triggers = queryTriggerInteraction == QueryTriggerInteraction.Collide ||
                            (queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var box = new Bounds(center, halfExtents * 2f);
            var found = new List<Collider>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && (triggers || !c.isTrigger) && (layerMask & (1 << c.gameObject.layer)) != 0 && box.Intersects(c.bounds))
                    found.Add(c);
            return found.ToArray();
        }
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => false;

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            // Pairs are stored in the order given, so un-ignoring with the two colliders swapped
            // leaves the pair ignored here; Unity treats the pair the same in either order.
            if (ignore) ignoredPairs.Add((collider1, collider2)); else ignoredPairs.Remove((collider1, collider2));
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
            => ignoredPairs.Contains((collider1, collider2)) || ignoredPairs.Contains((collider2, collider1));

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            var key = layer1 < layer2 ? (layer1, layer2) : (layer2, layer1);
            if (ignore) ignoredLayers.Add(key); else ignoredLayers.Remove(key);
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
            => ignoredLayers.Contains(layer1 < layer2 ? (layer1, layer2) : (layer2, layer1));

        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // Host API, once a physics step: a collider that has come to meet another (one of the two a trigger, one on a
        // rigidbody, their world bounds meeting) sends OnTriggerEnter(other) to the scripts on its object, as the engine does.
        internal static void Contacts()
        {
            var colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var a in colliders)
            {
                // Only OnTriggerEnter is sent here, to scripts on the collider's own object; Unity
                // also sends OnTriggerStay and OnTriggerExit.
                var receivers = a.GetComponents<MonoBehaviour>().Where(m => Lifecycle.FindMethod(m.GetType(), "OnTriggerEnter", 1) != null).ToArray();
                if (receivers.Length == 0) continue;
                foreach (var b in colliders)
                {
                    if (a == b || !a.isTrigger && !b.isTrigger || !a.attachedRigidbody && !b.attachedRigidbody || a.attachedRigidbody == b.attachedRigidbody
                        || GetIgnoreCollision(a, b) || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || !a.bounds.Intersects(b.bounds)) continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    foreach (var m in receivers)
                        if (!m.m_destroyed) Lifecycle.Call(m, Lifecycle.FindMethod(m.GetType(), "OnTriggerEnter", 1), b);
                }
            }
            touching = now;
        }

        /// <summary>
        /// Both do nothing in this stub, while Unity's SyncTransforms pushes transform changes to
        /// the physics engine and its Simulate steps the simulation.
        /// </summary>
        public static void SyncTransforms() { }
        public static void Simulate(float step) { }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider thisCollider { get; set; }
        public Collider otherCollider { get; set; }
        public float separation { get; set; }
    }

    public class Collision
    {
        public Collider collider { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public Vector3 relativeVelocity { get; set; }
        public Vector3 impulse { get; set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int index) => contacts[index];
    }
}
