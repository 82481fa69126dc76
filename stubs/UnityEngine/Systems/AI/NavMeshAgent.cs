// Stand-in for UnityEngine.AI.NavMeshAgent (Unity navigation): walks its transform in a straight line toward the destination at `speed` each frame. Not the real engine.
namespace UnityEngine.AI
{
    /// <summary>
    /// Agents register when constructed; StepAll steps them when the host starts a frame.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        static NavMeshAgent() { EngineHost.FrameStarted += StepAll; }

        static void StepAll()
        {
            var dt = Time.deltaTime;
            foreach (var a in Live<NavMeshAgent>.Active()) a.Step(dt);
        }

        public NavMeshAgent() { Live<NavMeshAgent>.Add(this); }

        Vector3 dest;
        readonly NavMeshPath currentPath = new NavMeshPath();

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        /// <summary>
        /// Stored only; Step moves at full speed at once, unlike Unity's acceleration.
        /// </summary>
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }
        public int areaMask { get; set; } = NavMesh.AllAreas;

        public bool isOnNavMesh => isActiveAndEnabled;
        /// <summary>
        /// Fixed false; Unity reports true while a path is still being computed.
        /// </summary>
        public bool pathPending => false;
        public bool hasPath { get; private set; }
        public Vector3 velocity { get; set; }
        public Vector3 desiredVelocity { get; private set; }
        /// <summary>
        /// With updatePosition off nothing advances here; Unity moves a separate simulated
        /// position, which this property returns.
        /// </summary>
        public Vector3 nextPosition { get => transform.position; set { if (updatePosition) transform.position = value; } }

        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, dest) : 0f;

        public Vector3 destination { get => hasPath ? dest : transform.position; set => SetDestination(value); }

        public NavMeshPath path
        {
            get => currentPath;
            set { if (value != null && value.points.Length > 0) SetDestination(value.points[value.points.Length - 1]); }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            dest = target;
            hasPath = true;
            NavMesh.CalculatePath(transform.position, target, areaMask, currentPath);
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => NavMesh.CalculatePath(transform.position, targetPosition, areaMask, path);

        public void ResetPath()
        {
            hasPath = false;
            currentPath.ClearCorners();
            velocity = desiredVelocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }


        void Step(float dt)
        {
            if (!hasPath) { velocity = desiredVelocity = Vector3.zero; return; }
            var to = dest - transform.position;
            var dist = to.magnitude;
            if (dist <= 0.001f) { ResetPath(); return; }
            var dir = to / dist;
            desiredVelocity = dir * speed;
            if (isStopped || dist <= stoppingDistance || dt <= 0f) { velocity = Vector3.zero; return; }
            var stepLen = Mathf.Min(speed * dt, dist);
            velocity = dir * (stepLen / dt);
            if (updatePosition) transform.position += dir * stepLen;
            var flat = new Vector3(dir.x, 0f, dir.z);
            if (updateRotation && flat.sqrMagnitude > 1e-6f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
            if (stepLen >= dist && updatePosition) { velocity = Vector3.zero; ResetPath(); }
        }
    }
}
