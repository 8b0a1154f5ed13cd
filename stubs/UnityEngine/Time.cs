// Stand-in for the Unity engine: Time, advanced by EngineLoop.Frame.
namespace UnityEngine {
    public static class Time {
        private static float _timeScale = 1f;

        /// <summary>Game time: the sum of the frames' deltaTime (scaled by timeScale).</summary>
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>Unscaled time since the start, advanced by the frames (not the wall clock).</summary>
        public static float realtimeSinceStartup { get; private set; }

        public static float timeScale {
            get { return _timeScale; }
            set { _timeScale = value; }
        }

        internal static void Advance(float unscaled) {
            unscaledDeltaTime = unscaled;
            deltaTime = unscaled * _timeScale;
            time += deltaTime;
            realtimeSinceStartup += unscaled;
        }

        internal static void Reset() {
            time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            _timeScale = 1f;
        }
    }
}
