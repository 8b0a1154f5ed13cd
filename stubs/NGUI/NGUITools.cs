// Stands in for NGUI's NGUITools (activating objects) and NGUIMath (the bounds of the widgets under a
// transform, relative to it).
using UnityEngine;

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		if (go != null)
			go.SetActive(state);
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}
}

public static class NGUIMath
{
	/// <summary>Bounds, in root's space, of the enabled widgets on active objects at and under root; zero when there are none.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform root)
	{
		bool any = false;
		Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled)
				continue;
			Rect r = w.WorldRect;
			Vector3 origin = root.position;
			Vector3 min = new Vector3(r.xMin - origin.x, r.yMin - origin.y, 0f);
			Vector3 max = new Vector3(r.xMax - origin.x, r.yMax - origin.y, 0f);
			if (!any)
			{
				bounds = new Bounds((min + max) * 0.5f, max - min);
				any = true;
			}
			else
			{
				bounds.Encapsulate(min);
				bounds.Encapsulate(max);
			}
		}
		return bounds;
	}
}
