/*
 * On Start, searches this object and then its parents for the nearest UIScrollView and assigns it
 * to the linked drag component, with a warning if none is found.
 */
using UnityEngine;


public class LinkDragScrollView : MonoBehaviour
{
	public UIDragScrollView	dragScrollView;

	public void Start ()
	{
		UIScrollView linkScrollView = null;
	
		// The loop has an empty body; this object is checked first, and the search stops at the
		// first match or at the root.
		for (Transform t = transform; linkScrollView == null && t != null; linkScrollView = t.GetComponent<UIScrollView>(), t = t.parent) {}
		if(linkScrollView!=null)
		{
			dragScrollView.scrollView = linkScrollView;
		}
		else
		{
			Debug.LogWarning("Cannot find UIScrollView in " + name + " or any of its parents" );
		}
	}
}
