// Stand-in for the Unity engine: Time, advanced by Engine.Step (plain C#, no engine).
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeNow, fixedNow, unscaledNow;
        internal static float frameDelta, unscaledFrameDelta;
        internal static bool inFixedStep;

        public static float time => (float)(inFixedStep ? fixedNow : timeNow);
        public static float fixedTime => (float)fixedNow;
        public static float unscaledTime => (float)unscaledNow;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float unscaledDeltaTime => unscaledFrameDelta;
        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        /// <summary>
        /// Any value is stored as given, while Unity rejects a timeScale outside 0 to 100 with an
        /// error.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }
}
