// Stand-in for UnityEngine.Random (Unity engine): seedable pseudo-random values. Not the real engine.
namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// This generator always starts from seed 0, so every run repeats the same values; Unity
        /// seeds randomly at startup.
        /// </summary>
        static System.Random s_rng = new System.Random(0);

        internal static void Reset() => s_rng = new System.Random(0);

        public static float value => (float)s_rng.NextDouble();
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * (float)(s_rng.Next(0, 16777217) / 16777216.0);
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive == minInclusive) return minInclusive;
            if (maxExclusive < minInclusive) return maxExclusive + 1 + s_rng.Next(minInclusive - maxExclusive);
            return s_rng.Next(minInclusive, maxExclusive);
        }
        static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    float m = v.sqrMagnitude;
                    if (m > 1e-6f && m <= 1f) return v / Mathf.Sqrt(m);
                }
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
    }
}
