/*
 * Runs the shop popup: opening a shop type switches the state machine to the items popup, and the
 * video button is hidden while the city island's timewarp runs.
 */
using UnityEngine;

public class ShopPopupState : PopupBaseState
{
	[SerializeField] private CityIsland _cityIsland = null;

	public ShopPopupState() : base() { }

	public override void Init()
	{
		base.Init();

		_cityIsland.TimewarpStart += OnTimewarpStart;
		_cityIsland.TimewarpEnd += OnTimewarpEnd;

		// A speedup already active at Init has fired its start event, so the handler is called
		// directly to hide the button.
		if (_cityIsland.IsTimeSpeedupActive)
			OnTimewarpStart();
	}

	private void OnDestroy()
	{
		if (_cityIsland != null)
		{
			_cityIsland.TimewarpStart -= OnTimewarpStart;
			_cityIsland.TimewarpEnd -= OnTimewarpEnd;
		}
	}

	public void OpenShop(CIGEnums.ShopType forType)
	{
		var shopItemState = _fsm.SwitchState<ShopItemsPopupState>();
		shopItemState.EnterShopType(forType);
	}

	public void AskToWatchVideo()
	{
		ClosePopup();
		IXBERO.Core.SingletonMonobehaviour<CIGTimeBoostManager>.Instance.AskPlayerToWatchVideo();
	}

	private void OnTimewarpStart()
	{
		((ShopPopupView)View).SetVideoButtonVisibility(false);
	}

	private void OnTimewarpEnd()
	{
		((ShopPopupView)View).SetVideoButtonVisibility(true);
	}
}
