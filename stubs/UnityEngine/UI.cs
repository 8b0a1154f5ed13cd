// Stand-in for the Unity engine: the UnityEngine.UI components the promotion panel uses (nothing is drawn; they keep
// what they are given), RectTransform and TextAnchor.
namespace UnityEngine {
    public enum TextAnchor {
        UpperLeft,
        MiddleLeft,
        LowerLeft
    }

    public sealed class RectTransform : Transform {
    }
}

namespace UnityEngine.UI {
    public class RawImage : MonoBehaviour {
        public Texture2D texture;
        public Color color = Color.white;
    }

    public class Image : MonoBehaviour {
        public Sprite sprite;
    }

    public class Text : MonoBehaviour {
        public string text = "";
    }

    public class VerticalLayoutGroup : MonoBehaviour {
        public TextAnchor childAlignment = TextAnchor.UpperLeft;
    }
}
