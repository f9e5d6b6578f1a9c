// Stand-in for UnityEngine.Time: game time that EngineLoop advances by fixed steps, scaled by
// timeScale, so runs are deterministic.
namespace UnityEngine
{
    public static class Time
    {
        static double now, fixedNow, unscaledNow;
        static float frameDelta;
        static bool inFixedStep;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float time { get { return inFixedStep ? (float)fixedNow : (float)now; } }
        public static float fixedTime { get { return (float)fixedNow; } }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        public static float unscaledTime { get { return (float)unscaledNow; } }

        internal static void Restart()
        {
            now = fixedNow = unscaledNow = 0;
            frameDelta = 0f;
            frameCount = 0;
            timeScale = 1f;
            inFixedStep = false;
        }

        internal static void BeginFrame(float step)
        {
            frameCount++;
            frameDelta = step * timeScale;
            now += frameDelta;
            unscaledNow += step;
        }

        internal static bool NextFixedStep()
        {
            if (timeScale <= 0f || fixedNow + fixedDeltaTime > now + 1e-6) return false;
            fixedNow += fixedDeltaTime;
            inFixedStep = true;
            return true;
        }

        internal static void EndFixedStep() { inFixedStep = false; }
    }
}
