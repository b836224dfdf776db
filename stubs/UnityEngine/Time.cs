// Stand-in for Unity's engine (UnityEngine): Time, the frame clock; the frame loop advances it by a fixed step each frame.
namespace UnityEngine
{
    public static class Time
    {
        internal static double _time;
        internal static double _unscaledTime;
        internal static double _realtime;
        internal static double _fixedTime;
        internal static int _frameCount;
        internal static float _timeScale = 1f;
        internal static float _fixedDeltaTime = 0.02f;

        public static float time { get { return (float)_time; } }
        public static float unscaledTime { get { return (float)_unscaledTime; } }
        public static float realtimeSinceStartup { get { return (float)_realtime; } }
        public static float fixedTime { get { return (float)_fixedTime; } }
        public static int frameCount { get { return _frameCount; } }
        /// <summary>
        /// Each frame counts as exactly one fixed step scaled by timeScale, whatever time really
        /// passed, and maximumDeltaTime is never applied; in Unity, deltaTime is the measured frame
        /// time, capped by maximumDeltaTime.
        /// </summary>
        public static float deltaTime { get { return EngineLoop.FixedStep * _timeScale; } }
        public static float unscaledDeltaTime { get { return EngineLoop.FixedStep; } }

        public static float timeScale
        {
            get { return _timeScale; }
            set { _timeScale = value < 0f ? 0f : value; }
        }

        public static float fixedDeltaTime
        {
            get { return _fixedDeltaTime; }
            set { _fixedDeltaTime = value <= 0f ? 0.0001f : value; }
        }

        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        internal static void Reset()
        {
            _time = _unscaledTime = _realtime = _fixedTime = 0;
            _frameCount = 0;
            _timeScale = 1f;
            _fixedDeltaTime = 0.02f;
            maximumDeltaTime = 0.3333333f;
        }
    }
}
