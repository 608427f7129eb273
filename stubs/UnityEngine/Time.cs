// Stand-in for UnityEngine (Unity 4.6 API): Time, advanced by the frame loop (Host.Run on the real clock,
// Host.Step on a virtual one).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        const float FixedDeltaTime = 0.02f;

        // Real time at the start of the current frame; while Host.Run runs, s_Live adds the time since then.
        internal static double s_Real;
        internal static Stopwatch s_Live;
        static float s_TimeScale = 1f;

        public static float realtimeSinceStartup
        {
            get
            {
                Stopwatch live = s_Live;
                return (float)(s_Real + (live != null ? live.Elapsed.TotalSeconds : 0.0));
            }
        }

        /// <summary>Scaled time at the start of this frame.</summary>
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>Time at the last fixed step (steps of 0.02 s of scaled time).</summary>
        public static float fixedTime { get { return (float)System.Math.Floor(time / FixedDeltaTime) * FixedDeltaTime; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set
            {
                if (value < 0f || value > 100f)
                {
                    Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100.");
                    return;
                }
                s_TimeScale = value;
            }
        }

        // Starts a frame that lasted unscaledDelta real seconds.
        internal static void BeginFrame(float unscaledDelta)
        {
            frameCount++;
            unscaledDeltaTime = unscaledDelta;
            deltaTime = unscaledDelta * s_TimeScale;
            smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
            time += deltaTime;
        }

        internal static void Reset()
        {
            s_Real = 0.0;
            time = 0f;
            deltaTime = 0f;
            smoothDeltaTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            s_TimeScale = 1f;
        }
    }
}
