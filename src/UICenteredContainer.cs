/*
 * Lays its child widgets out in one horizontal row centred on its own origin, with padding.x
 * between neighbours. Reposition hands the work to ActionInvoker.InvokeNextFrame, which rebuilds
 * the cached children list and places each child. Setting repositionNow re-enables the component,
 * so LateUpdate calls Reposition once and then disables it again. TotalBounds gives the row's
 * width and tallest height, which other components use to size around it.
 */
using System.Collections.Generic;
using UnityEngine;
using CIG.Extensions;
 
public class UICenteredContainer : UIWidgetContainer
{
	#region Member-Datatypes
 
	/// <summary>
	/// Delegate to call when the repositioning operation is completed.
	/// </summary>
 
	public delegate void OnReposition ();
 
	#endregion
 
	#region Member-Variables
 
	/// <summary>
	/// Whether the container will be hiding inactive children from calculations.
	/// </summary>
 
	public bool hideInactive = true;
 
	/// <summary>
	/// Whether sorting will be performed.
	/// </summary>
 
	public bool sorted = false;
 
	/// <summary>
	/// Padding that line the children with each other.
	/// </summary>
 
	public Vector2 padding = Vector2.zero;
 
	/// <summary>
	/// Callback triggered when the reposition operation completes.
	/// </summary>
 
	public OnReposition onReposition;
 
	List<Transform> mChildren = new List<Transform>();
	bool mInitDone = false;
	bool mReposition = false;
 
	#endregion
 
	#region Member-Functions
 
	/// <summary>
	/// Used for repositioning the children
	/// </summary>
 
	public bool repositionNow { set { if (value) { mReposition = true; enabled = true; } } }
 
	/// <summary>
	/// Default sort function. Sorts by name.
	/// </summary>
 
	static public int SortByName (Transform a, Transform b) { return string.Compare(a.name, b.name); }
 
	/// <summary>
	/// Get the list of children.
	/// </summary>
 
	public List<Transform> children
	{
		get
		{
			// The list is rebuilt only when it is empty, so callers must clear mChildren to see
			// added or removed children; if no child qualifies, it is rescanned on every read.
			if (mChildren.Count == 0)
			{
				Transform myTrans = transform;
				mChildren.Clear();
				for (int i = 0; i < myTrans.childCount; ++i)
				{
					Transform child = myTrans.GetChild(i);
					if (child && child.gameObject)
					{
						if (!hideInactive || NGUITools.GetActive(child.gameObject))
						mChildren.Add(child);
					}
				}
				if (sorted) mChildren.Sort(SortByName);
			}			
			return mChildren;
		}
	}
 
	/// <summary>
	/// Sorts stretched elements.
	/// </summary>
 
	void RepositionVariableSize(List<Transform> children)
	{
		float totalWidth = 0f;
		int childCount = children.Count;
		Bounds[] bounds = new Bounds[childCount];
 
		int x = 0;
		float extents = 0f;
		
		for (int i = 0, imax = children.Count; i < imax; ++i)
		{
			Transform child = children[i];
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(child);
			Vector3 scale = child.localScale;
			b.min = Vector3.Scale(b.min, scale);
			b.max = Vector3.Scale(b.max, scale);
			bounds[x] = b;
			totalWidth += b.size.x + padding.x;
			extents = Mathf.Max(extents, b.size.y);
			x++;
		}
 
		totalWidth -= padding.x;
		
		// Example: widths 100 and 50 with padding.x 10 give totalWidth 160, so the row runs from
		// -80 to 80 and the two centres land at -30 and 55.
		Vector3 pos = new Vector3(-totalWidth * 0.5f, 0f);
		
		x = 0;
		float currentWidth = 0f;
 
		for (int i = 0; i < children.Count; i++)
		{
			Transform child = children[i];
			
			Bounds b = bounds[i];
			Vector3 childPos = pos + new Vector3(b.size.x * 0.5f, 0f, 0f);
			
			pos.x += (b.size.x + padding.x);
			currentWidth = currentWidth + (b.size.x + padding.x);
 
			UIWidget widget = child.GetComponent<UIWidget>();
			// Only children with a UIWidget are moved; any other child keeps its position but
			// still takes up its width in the row.
			if(widget != null) {
				child.localPosition = childPos;
				Vector3 newPosition = childPos;
				UIWidget.Pivot pivot = widget.pivot;
				// A widget's position is its pivot, so the centre is shifted to the matching edge:
				// a Left pivot moves the first child in the example from -30 to -80, and a Top or
				// Bottom pivot moves it half its own height up or down from y 0.
				if (pivot == UIWidget.Pivot.Left || pivot == UIWidget.Pivot.TopLeft || pivot == UIWidget.Pivot.BottomLeft) {
					newPosition.x -= b.size.x / 2;
				}
				if (pivot == UIWidget.Pivot.Right || pivot == UIWidget.Pivot.TopRight || pivot == UIWidget.Pivot.BottomRight) {
					newPosition.x += b.size.x / 2;
				}
				if (pivot == UIWidget.Pivot.Top || pivot == UIWidget.Pivot.TopLeft || pivot == UIWidget.Pivot.TopRight) {
					newPosition.y += b.size.y /2;
				}
				if (pivot == UIWidget.Pivot.Bottom || pivot == UIWidget.Pivot.BottomLeft || pivot == UIWidget.Pivot.BottomRight) {
					newPosition.y -= b.size.y /2;
				}
				child.localPosition = newPosition;
			}
		}
	}
 
	public Bounds TotalBounds {
		get {
			// Clearing first makes the children read below rebuild from the current hierarchy.
			mChildren.Clear();
			//Collect all children
			float totalWidth = 0f;
			float extents = 0;
			for (int i = 0, imax = children.Count; i < imax; ++i)
			{
				Transform child = children[i];
				Bounds b = NGUIMath.CalculateRelativeWidgetBounds(child);
				Vector3 scale = child.localScale;
				b.min = Vector3.Scale(b.min, scale);
				b.max = Vector3.Scale(b.max, scale);
				totalWidth += b.size.x + padding.x;
				extents = Mathf.Max(extents, b.size.y);
			}
			totalWidth -= padding.x;
			// Children are only measured here, not moved; the height is that of the tallest child.
			return new Bounds(transform.position, new Vector3(totalWidth, extents));
		}
	}
 
	/// <summary>
	/// Sort the list of children by position.
	/// </summary>
 
	[ContextMenu("Execute")]
	public void Reposition ()
	{
		// During play, calls made before Start only set the flag, and Start then does the first
		// reposition; outside play mode, such as from the context menu, the work is queued at
		// once.
		if (Application.isPlaying && !mInitDone)
		{
			mReposition = true;
			return;
		}
 
		ActionInvoker.InvokeNextFrame(this, () => {
			if (!mInitDone) Init();
 
			mReposition = false;
			mChildren.Clear();
 
			List<Transform> ch = children;
 
			if (ch.Count > 0)
				RepositionVariableSize(ch);
 
			if (onReposition != null)
				onReposition();
		});
	}
 
	void Start ()
	{
		Init();
		Reposition();
		// Disabling here means LateUpdate runs only after repositionNow turns the component back
		// on.
		enabled = false;
	}
 
	void Init ()
	{
		mInitDone = true;
	}
 
	void LateUpdate ()
	{
		if (mReposition) Reposition();
		enabled = false;
	}
 
	#endregion
}
