// Stand-in for UnityEngine.Time: game and real time kept by the player loop (Engine.Frame); the real time is
// the sum of the frames' unscaled lengths, so a run does not depend on the machine's speed.
namespace UnityEngine
{
    public static class Time
    {
        static double s_Time;
        static double s_FixedTime;
        static double s_UnscaledTime;
        static float s_DeltaTime;
        static bool s_InFixedStep;
        static float s_TimeScale = 1f;

        public static float fixedDeltaTime = 1f / 30f;
        const float maximumDeltaTime = 1f / 3f;

        public static float time { get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); } }
        public static float deltaTime { get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; } }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get { return (float)s_UnscaledTime; } }
        public static float realtimeSinceStartup { get { return (float)s_UnscaledTime; } }
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        internal static void BeginFrame(float unscaled)
        {
            frameCount++;
            unscaledDeltaTime = unscaled;
            s_UnscaledTime += unscaled;
            s_DeltaTime = Mathf.Min(unscaled * s_TimeScale, maximumDeltaTime);
            s_Time += s_DeltaTime;
        }

        // Moves the fixed clock one step if the frame's game time holds another fixed step.
        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0f || s_FixedTime + fixedDeltaTime > s_Time + 1e-6)
                return false;
            s_FixedTime += fixedDeltaTime;
            s_InFixedStep = true;
            return true;
        }

        internal static void EndFixedSteps()
        {
            s_InFixedStep = false;
        }
    }
}
