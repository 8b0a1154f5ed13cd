// Stand-in for the Unity engine: Debug (to standard output) and StackTraceUtility.
using System;

namespace UnityEngine {
    public static class Debug {
        /// <summary>True in a development (here: Debug configuration) build.</summary>
        public static bool isDebugBuild {
#if DEBUG
            get { return true; }
#else
            get { return false; }
#endif
        }

        public static void Log(object message) {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message) {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogWarningFormat(string format, params object[] args) {
            LogWarning(string.Format(format, args));
        }

        public static void LogError(object message) {
            Console.WriteLine("Error: " + message);
        }

        public static void LogError(object message, Object context) {
            LogError(message);
        }

        public static void LogErrorFormat(string format, params object[] args) {
            LogError(string.Format(format, args));
        }

        public static void LogException(Exception exception) {
            Console.WriteLine("Exception: " + exception);
        }
    }

    public static class StackTraceUtility {
        public static string ExtractStackTrace() {
            return new System.Diagnostics.StackTrace(1, true).ToString();
        }
    }
}
