// Stand-in for NGUI's UIPanel (draw order), UIScrollView, UIDragScrollView and UIAnchor (keeps an object at a
// side of a container widget or of the screen).
using UnityEngine;

public class UIPanel : MonoBehaviour {
    public int depth;
}

public class UIScrollView : MonoBehaviour {
    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    /// <summary>No drag input reaches the stand-in, so the content never leaves its start position.</summary>
    public void ResetPosition() {
    }
}

public class UIDragScrollView : MonoBehaviour {
    public UIScrollView scrollView;
}

public class UIAnchor : MonoBehaviour {
    public enum Side { Center, TopRight }

    public GameObject container;
    public Side side = Side.Center;
    public Vector2 pixelOffset;

    void Update() {
        UIWidget w = container != null ? container.GetComponent<UIWidget>() : null;
        Rect frame = w != null ? w.WorldRect : new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
        Vector2 point = side == Side.TopRight ? new Vector2(frame.xMax, frame.yMax) : new Vector2(frame.x + frame.width / 2f, frame.y + frame.height / 2f);
        transform.position = new Vector3(point.x + pixelOffset.x, point.y + pixelOffset.y, transform.position.z);
    }
}
