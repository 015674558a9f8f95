// Stand-in for UnityEngine.Time: the player loop advances it each frame, by the real elapsed time or by the
// deltaTime a test gives (so tests never wait).
using System.Diagnostics;

namespace UnityEngine
{
    public partial class Time
    {
        internal static float s_Time, s_UnscaledTime, s_DeltaTime, s_UnscaledDeltaTime, s_FixedTime, s_RealtimeAtFrame;
        internal static int s_FrameCount;
        internal static readonly Stopwatch s_SinceFrame = Stopwatch.StartNew();
        static float s_TimeScale = 1f;

        public static float time { get { return s_Time; } }
        public static float deltaTime { get { return s_DeltaTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = value < 0f ? 0f : value; } }
        public static int frameCount { get { return s_FrameCount; } }
        /// <summary>Unscaled time at the frame's start plus the real time spent in the frame so far.</summary>
        public static float realtimeSinceStartup { get { return s_RealtimeAtFrame + (float)s_SinceFrame.Elapsed.TotalSeconds; } }

        internal static void Advance(float unscaled)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = unscaled;
            s_UnscaledTime += unscaled;
            s_RealtimeAtFrame += unscaled;
            s_DeltaTime = System.Math.Min(unscaled, maximumDeltaTime) * s_TimeScale;
            s_Time += s_DeltaTime;
            s_FixedTime = s_Time;
            s_SinceFrame.Restart();
        }
        internal static void Clear()
        {
            s_Time = s_UnscaledTime = s_DeltaTime = s_UnscaledDeltaTime = s_FixedTime = s_RealtimeAtFrame = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            s_SinceFrame.Restart();
        }
    }
}
