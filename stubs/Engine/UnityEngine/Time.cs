// Stand-in for UnityEngine.Time (the engine is not available here): frame time advanced by the Host.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeAsDouble;
        internal static double realtimeSinceStartupAsDouble;

        public static float time => (float)timeAsDouble;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup => (float)realtimeSinceStartupAsDouble;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            timeAsDouble += deltaTime;
            // This advances only by the host's dt, while Unity reads the real clock.
            realtimeSinceStartupAsDouble += dt;
            frameCount++;
        }

        internal static void ResetClock()
        {
            timeAsDouble = 0;
            realtimeSinceStartupAsDouble = 0;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
