// Stand-in for UnityEngine.Time: frame clocks advanced by EngineLoop.Frame (scaled, unscaled and fixed).
namespace UnityEngine
{
    public static class Time
    {
        // Tolerance for "has this much time passed", so that e.g. 60 frames of 1/60 s make one second.
        internal const double Epsilon = 1e-6;

        internal static double TimeD, UnscaledTimeD, FixedAccumulator;
        internal static bool InFixedStep;
        static float s_DeltaTime, s_UnscaledDeltaTime, s_TimeScale = 1f;

        public static float deltaTime => InFixedStep ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        /// <summary>
        /// Inside a fixed step this stub still returns the frame's scaled time, whereas Unity
        /// returns Time.fixedTime when read from FixedUpdate.
        /// </summary>
        public static float time => (float)TimeD;
        public static float unscaledTime => (float)UnscaledTimeD;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        internal static void BeginFrame(float unscaledDelta)
        {
            frameCount++;
            s_UnscaledDeltaTime = unscaledDelta;
            s_DeltaTime = unscaledDelta * s_TimeScale;
            UnscaledTimeD += unscaledDelta;
            TimeD += s_DeltaTime;
            FixedAccumulator += s_DeltaTime;
        }

        internal static void ResetState()
        {
            TimeD = UnscaledTimeD = FixedAccumulator = 0;
            InFixedStep = false;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
