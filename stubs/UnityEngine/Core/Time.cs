// Stand-in for Unity's Time (UnityEngine): frame time given by the host, scaled by timeScale;
// deltaTime is fixedDeltaTime inside FixedUpdate.
namespace UnityEngine
{
    public static class Time
    {
        static float _frameDelta;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // This stub applies no maximumDeltaTime cap, unlike Unity, which clamps deltaTime
            // after a long frame.
            deltaTime = _frameDelta = dt * timeScale;
            time += deltaTime;
        }
        internal static void BeginFixed() { deltaTime = fixedDeltaTime; fixedTime += fixedDeltaTime; }
        internal static void EndFixed() => deltaTime = _frameDelta;

        internal static void Reset()
        {
            _frameDelta = deltaTime = unscaledDeltaTime = time = unscaledTime = fixedTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
