using System;
using IXBERO.Core;
using LanvoRix;
using UnityEngine;

/// <summary>
/// "You need more": shows what is missing and offers to pay missing cash with gold when the caller allows
/// it and the player's gold covers it, or to go to the bank otherwise. The callback gets the outcome once:
/// (true, the gold to pay) or (false, nothing).
/// </summary>
public class MoreCashGoldPopupState : PopupBaseState
{
	[SerializeField] private int _cashPerGold = 1000;

	private Currencies _missing;
	/// <summary>Gold that replaces the missing cash, or -1 when gold may not or cannot stand in for it.</summary>
	private decimal _goldCost;
	private Action<bool, Currencies> _callback;

	public static MoreCashGoldPopupState Instance
	{
		get { return SingletonMonobehaviour<PopupManager>.Instance.Fsm.GetState<MoreCashGoldPopupState>(); }
	}

	public void ShowPopup(Currencies missing, bool enableGoldAsAlternativeForCash, CIGEnums.CurrenciesSpentReason reason, Action<bool, Currencies> callback)
	{
		_missing = missing;
		_callback = callback;
		_goldCost = -1m;
		if (enableGoldAsAlternativeForCash && !missing.ContainsApproximate("Gold"))
		{
			decimal gold = Math.Ceiling(missing.GetValue("Cash") / _cashPerGold);
			if (IsometricIsland.Current(this).gameState.Balance.GetValue("Gold") >= gold)
			{
				_goldCost = gold;
			}
		}
		_fsm.SwitchState(this);
		((MoreCashGoldPopupView)View).Show(missing, _goldCost);
	}

	/// <summary>The green button: pay with gold, or go to the bank for the missing currency.</summary>
	public void BuyClicked()
	{
		Action<bool, Currencies> callback = _callback;
		_callback = null;
		if (_goldCost >= 0m)
		{
			var gold = new Currencies("Gold", _goldCost);
			ClosePopup(() => callback(true, gold));
			return;
		}
		var shopType = _missing.ContainsApproximate("Gold") ? CIGEnums.ShopType.gold : CIGEnums.ShopType.cash;
		ClosePopup(() =>
		{
			callback(false, Currencies.Zero);
			// Closed back to a shop list, the request for the current popup would be ignored: switch that list.
			var list = _fsm.CurrentState as ShopItemsPopupState;
			if (list != null)
			{
				list.EnterShopType(shopType);
			}
			else
			{
				SingletonMonobehaviour<PopupManager>.Instance.OpenShopMenu(shopType);
			}
		});
	}

	public override void ClosePopup(Action callback, bool animate, bool synchronous)
	{
		Action<bool, Currencies> outcome = _callback;
		_callback = null;
		if (outcome != null)
		{
			callback = (Action)Delegate.Combine(callback, (Action)(() => outcome(false, Currencies.Zero)));
		}
		base.ClosePopup(callback, animate, synchronous);
	}
}
