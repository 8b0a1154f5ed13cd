/*
 * Popup listing other games in a scroll view. While it is open, it holds a request with FPSLimiter
 * for an unlimited frame rate.
 */
using UnityEngine;

public class OtherGamesPopupView : PopupBaseView
{
	public UIScrollView Scrollview;

	public override void Open()
	{
		base.Open();

		// This runs after base.Open has set the popup depth, so the scroll panel draws just above
		// it.
		Scrollview.panel.depth = popupPanel.depth + 1;
		IXBERO.Core.SingletonMonobehaviour<FPSLimiter>.Instance.PushUnlimitedFPSRequest( this );
	}

	public override void Close()
	{
		IXBERO.Core.SingletonMonobehaviour<FPSLimiter>.Instance.PopUnlimitedFPSRequest( this );
		base.Close();
	}

	void OnEnable()
	{
		Scrollview.ResetPosition();
	}
}
