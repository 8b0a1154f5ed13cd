// Stand-in for the Unity engine: Input (keys and axes the device reports), Screen (the device's screen, settable
// as a device would report it) and the UI's material and shader handles (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine {
    public enum KeyCode {
        Escape
    }

    public enum ScreenOrientation {
        LandscapeLeft,
        LandscapeRight
    }

    public static class Input {
        private static readonly Dictionary<KeyCode, int> KeyFrames = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<string, KeyValuePair<int, float>> Axes = new Dictionary<string, KeyValuePair<int, float>>();

        /// <summary>True during the frame after the device reported the key going down.</summary>
        public static bool GetKeyDown(KeyCode key) {
            int frame;
            return KeyFrames.TryGetValue(key, out frame) && frame == EngineLoop.FrameCount;
        }

        /// <summary>The axis' value during the frame after the device reported it, 0 otherwise.</summary>
        public static float GetAxis(string axisName) {
            KeyValuePair<int, float> axis;
            return Axes.TryGetValue(axisName, out axis) && axis.Key == EngineLoop.FrameCount ? axis.Value : 0f;
        }

        /// <summary>The device: a key went down (seen by the next frame).</summary>
        public static void ReportKeyDown(KeyCode key) {
            KeyFrames[key] = EngineLoop.FrameCount + 1;
        }

        /// <summary>The device: an axis moved (seen by the next frame).</summary>
        public static void ReportAxis(string axisName, float value) {
            Axes[axisName] = new KeyValuePair<int, float>(EngineLoop.FrameCount + 1, value);
        }
    }

    public static class Screen {
        public static int width = 1280;
        public static int height = 720;
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
        private static Rect? _safeArea;

        /// <summary>The part of the screen clear of notches and rounded corners; the whole screen unless set.</summary>
        public static Rect safeArea {
            get { return _safeArea ?? new Rect(0f, 0f, width, height); }
            set { _safeArea = value; }
        }
    }

    public class Shader : Object {
        public static Shader Find(string name) {
            return new Shader { name = name };
        }
    }

    public class Material : Object {
        public Material(Shader shader) {
        }
    }
}
