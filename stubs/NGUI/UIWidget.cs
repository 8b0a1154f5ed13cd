// Stand-in for NGUI's UIWidget and UIWidgetContainer: a rectangle of pixels (size, depth, pivot, alpha)
// placed by its transform, optionally anchored to the edges of another widget or of the screen.
using UnityEngine;

public class UIWidget : MonoBehaviour {
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    /// <summary>One edge's anchor: a fraction of the target's span plus a pixel offset. No target means the screen.</summary>
    public class AnchorPoint {
        public Transform target;
        public float relative;
        public int absolute;
    }

    public int width = 100;
    public int height = 100;
    public int depth;
    public Pivot pivot = Pivot.Center;
    public float alpha = 1f;
    public Material material;
    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint { relative = 1f };
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint { relative = 1f };

    public virtual int minWidth { get { return 2; } }

    /// <summary>Fraction of the size that lies left of / below the pivot.</summary>
    private Vector2 PivotOffset {
        get {
            int p = (int)pivot;
            return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
        }
    }

    /// <summary>The widget's rectangle in world units (the UI is unscaled: one unit is one pixel).</summary>
    public Rect WorldRect {
        get {
            Vector3 pos = transform.position;
            return new Rect(pos.x - PivotOffset.x * width, pos.y - PivotOffset.y * height, width, height);
        }
    }

    /// <summary>Nothing is drawn here, so there is no geometry to rebuild.</summary>
    public void MarkAsChanged() {
    }

    /// <summary>Anchor targets are read afresh on every UpdateAnchors, so there is nothing cached to reset.</summary>
    public void ResetAnchors() {
    }

    public void UpdateAnchors() {
        float left = Edge(leftAnchor, true), right = Edge(rightAnchor, true);
        float bottom = Edge(bottomAnchor, false), top = Edge(topAnchor, false);
        width = Mathf.RoundToInt(right - left);
        height = Mathf.RoundToInt(top - bottom);
        transform.position = new Vector3(left + PivotOffset.x * (right - left), bottom + PivotOffset.y * (top - bottom), transform.position.z);
    }

    private static float Edge(AnchorPoint anchor, bool horizontal) {
        Rect frame;
        UIWidget w = anchor.target != null ? anchor.target.GetComponent<UIWidget>() : null;
        if (w != null) {
            frame = w.WorldRect;
        } else {
            Vector3 c = anchor.target != null ? anchor.target.position : Vector3.zero;
            frame = new Rect(c.x - Screen.width / 2f, c.y - Screen.height / 2f, Screen.width, Screen.height);
        }
        return horizontal ? frame.xMin + anchor.relative * frame.width + anchor.absolute
            : frame.yMin + anchor.relative * frame.height + anchor.absolute;
    }
}

public class UIWidgetContainer : MonoBehaviour {
}
