// Stand-in for the Unity engine: immediate-mode GUI; what is drawn is kept for reading, nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine {
    public static class GUI {
        /// <summary>The texts GUI.Label drew in the current frame's OnGUI pass.</summary>
        public static readonly List<string> Labels = new List<string>();

        public static Color backgroundColor { get; set; } = Color.white;

        public static void BeginGroup(Rect position) {
        }

        public static void EndGroup() {
        }

        public static void Box(Rect position, string text) {
        }

        public static void Label(Rect position, string text, GUIStyle style) {
            Labels.Add(text);
        }
    }

    public class GUIStyle {
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() {
        }

        public GUIStyle(GUIStyle other) {
            fontSize = other.fontSize;
            normal.textColor = other.normal.textColor;
        }

        public static GUIStyle none {
            get { return new GUIStyle(); }
        }
    }

    public class GUIStyleState {
        public Color textColor;
    }
}
