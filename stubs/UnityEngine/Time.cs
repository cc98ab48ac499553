// Stands in for the Unity engine (UnityEngine.Time, virtual: each EngineHost.Frame is 1/30 s).
namespace UnityEngine
{
    public static class Time
    {
        static double s_Time, s_Unscaled;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime => EngineHost.FrameTime * timeScale;
        public static float unscaledDeltaTime => EngineHost.FrameTime;
        public static float time => (float)s_Time;
        public static float realtimeSinceStartup => (float)s_Unscaled;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Ignored here: deltaTime stays the host frame time, where Unity fixes it at
        /// 1/captureFramerate.
        /// </summary>
        public static int captureFramerate { get; set; }

        internal static void Advance()
        {
            frameCount++;
            s_Time += deltaTime;
            s_Unscaled += EngineHost.FrameTime;
        }

        internal static void Reset()
        {
            s_Time = s_Unscaled = 0;
            frameCount = 0;
            timeScale = 1f;
            captureFramerate = 0;
        }
    }
}
