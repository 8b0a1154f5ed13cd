// Stand-in for NGUI's NGUITools (activating objects) and NGUIMath (the bounds of the widgets under a
// transform, relative to it).
using UnityEngine;

public static class NGUITools {
    public static void SetActive(GameObject go, bool state) {
        if (go != null) go.SetActive(state);
    }

    public static bool GetActive(GameObject go) {
        return go != null && go.activeInHierarchy;
    }
}

public static class NGUIMath {
    /// <summary>Bounds, in root's space, of the enabled widgets on active objects at and under root; zero when there are none.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform root) {
        float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
        foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>()) {
            if (!w.enabled) continue;
            Rect r = w.WorldRect;
            xMin = System.Math.Min(xMin, r.xMin);
            yMin = System.Math.Min(yMin, r.yMin);
            xMax = Mathf.Max(xMax, r.xMax);
            yMax = Mathf.Max(yMax, r.yMax);
        }
        if (xMin > xMax) return new Bounds(Vector3.zero, Vector3.zero);
        Vector3 origin = root.position;
        return new Bounds(new Vector3((xMin + xMax) / 2f - origin.x, (yMin + yMax) / 2f - origin.y, 0f), new Vector3(xMax - xMin, yMax - yMin, 0f));
    }
}
