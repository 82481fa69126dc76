// Stand-in for UnityEngine.Time (Unity engine): clock values advanced by EngineHost.Step. Not the real engine.
namespace UnityEngine
{
    public static class Time
    {
        const float MaximumDeltaTime = 0.3333333f;
        internal static float s_deltaTime, s_smoothDeltaTime, s_unscaledTime;
        internal static int s_frameCount;
        internal static bool s_inFixed;

        public static float time { get; private set; }
        public static float deltaTime => s_inFixed ? fixedDeltaTime : s_deltaTime;
        public static float smoothDeltaTime => s_smoothDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// This is the sum of the steps passed to Advance, not wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => s_unscaledTime;
        internal static int frameCount => s_frameCount;

        internal static void Reset()
        {
            time = s_unscaledTime = s_deltaTime = s_smoothDeltaTime = 0f;
            s_inFixed = false; s_frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f;
        }

        internal static void Advance(float dt)
        {
            s_frameCount++;
            s_deltaTime = System.Math.Min(dt, MaximumDeltaTime) * timeScale;
            s_smoothDeltaTime = s_frameCount == 1 ? s_deltaTime : s_smoothDeltaTime + (s_deltaTime - s_smoothDeltaTime) * 0.2f;
            time += s_deltaTime;
            s_unscaledTime += dt;
        }
    }
}
