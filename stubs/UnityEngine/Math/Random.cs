// Stand-in for UnityEngine.Random: a generator seeded from the clock at start and after every EngineLoop.Reset, as each launch is.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(ClockSeed);

        static Random() { EngineLoop.Resetting += () => InitState(ClockSeed); }

        static int ClockSeed => (int)System.DateTime.UtcNow.Ticks;

        /// <summary>Restarts the sequence from the given seed.</summary>
        public static void InitState(int seed) { rng = new System.Random(seed); }

        /// <summary>A float in [0, 1], both ends included.</summary>
        static float Value() => rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);

        public static float Range(float min, float max) => min + (max - min) * Value();

        public static int Range(int min, int max)
        {
            if (min == max) return min;
            return min < max ? rng.Next(min, max) : rng.Next(max + 1, min + 1);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    var v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}
