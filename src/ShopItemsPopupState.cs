/*
 * Builds the item list for one shop popup and handles taps on its cells. EnterShopType gathers a
 * custom list of buildings, info cells for the gold-for-cash deals, or a type's configured
 * buildings. For cash and gold it puts the matching store products first and sets up the starter
 * package, then hands everything to the view with OnItemClicked. A tap buys a store product, runs
 * an info cell's action, or opens BuyBuildingPopupState for an unlocked building.
 */
using System;
using System.Collections.Generic;
using IXBERO.Core;
using LanvoRix;
using UnityEngine;

/// <summary>
/// One shop list: the buildings of a shop type, a custom list of buildings, or for cash the gold-for-cash
/// deals as info cells.
/// </summary>
public class ShopItemsPopupState : PopupBaseState
{
	/// <summary>The buildings (by name) a shop type lists, in order.</summary>
	[Serializable]
	public class ShopList
	{
		public CIGEnums.ShopType Type;
		public string[] Buildings;
	}

	[SerializeField] private ShopList[] _lists = new ShopList[0];
	[SerializeField] private CIGCurrencyExchangeOffice.ExchangeDeal[] _cashDeals = new CIGCurrencyExchangeOffice.ExchangeDeal[0];

	public void EnterShopType(CIGEnums.ShopType type)
	{
		EnterShopType(type, null);
	}

	/// <summary>Fills the list; buildings are used for the custom list, the type's own list otherwise.</summary>
	public void EnterShopType(CIGEnums.ShopType type, CIGBuilding[] buildings)
	{
		var items = new List<object>();
		if (type == CIGEnums.ShopType.custom_list)
		{
			items.AddRange(buildings ?? new CIGBuilding[0]);
		}
		else if (type == CIGEnums.ShopType.cash)
		{
			foreach (var deal in _cashDeals)
			{
				// Copying the loop variable gives each cell's lambda its own deal to exchange.
				var d = deal;
				items.Add(new ShopItem.ShopItemInfo(Formatter.GameCurrency(d.CashReward), "cash_pack1", Formatter.GameCurrency(d.GoldCost), () => Exchange(d)));
			}
		}
		else
		{
			// A type with no configured ShopList falls through to an empty string array, so the
			// list just shows no buildings.
			ShopList list = Array.Find(_lists, l => l.Type == type);
			foreach (string name in list != null ? list.Buildings : new string[0])
			{
				items.Add(SingletonMonobehaviour<BuildingManager>.Instance.GetBuilding(name).GetComponent<CIGBuilding>());
			}
		}
		bool currencyList = type == CIGEnums.ShopType.cash || type == CIGEnums.ShopType.gold;
		((ShopItemsPopupView)View).StarterPackage.gameObject.SetActive(currencyList);
		if (currencyList)
		{
			string currency = type == CIGEnums.ShopType.cash ? "Cash" : "Gold";
			// Inserted at index 0, the store products come before what was already gathered: in
			// the cash list the products first, then the deal cells.
			items.InsertRange(0, StoreProducts(p => p.IsShopProduct && p.Currencies.ContainsApproximate(currency)));
			// Only the first Packs product is offered; with none, or with the store not loaded,
			// the starter package gets null.
			var pack = StoreProducts(p => p.Category == CIGEnums.StoreProductCategory.Packs);
			((ShopItemsPopupView)View).StarterPackage.Init(pack.Count > 0 ? pack[0] : null, currency);
		}
		((ShopItemsPopupView)View).Fill(Localization.Get("shop_" + type), items, OnItemClicked);
	}

	/// <summary>The store's products that match, none while the store has not loaded.</summary>
	private static List<CIG.VCISStoreProduct> StoreProducts(Predicate<CIG.VCISStoreProduct> match)
	{
		var store = SingletonMonobehaviour<CIGStoreManager>.IsAvailable ? SingletonMonobehaviour<CIGStoreManager>.Instance.Store : null;
		return store != null ? store.Products.FindAll(match) : new List<CIG.VCISStoreProduct>();
	}

	public void SetCustomTitle(string titleKey)
	{
		((ShopItemsPopupView)View).SetTitle(Localization.Get(titleKey));
	}

	private void OnItemClicked(ShopItem cell)
	{
		var product = cell.Item as CIG.VCISStoreProduct;
		if (product != null)
		{
			SingletonMonobehaviour<CIGStoreManager>.Instance.PurchaseHandler.BuyProduct(product);
		}
		var info = cell.Item as ShopItem.ShopItemInfo;
		if (info != null && info.Action != null)
		{
			info.Action();
		}
		var building = cell.Item as CIGBuilding;
		// A locked building's cell does nothing when tapped.
		if (building != null && building.IsUnlocked)
		{
			// The building is set before the switch so that it is already in place when
			// BuyBuildingPopupState is entered.
			BuyBuildingPopupState.BuildingToBuy = building;
			_fsm.SwitchState<BuyBuildingPopupState>();
		}
	}

	private void Exchange(CIGCurrencyExchangeOffice.ExchangeDeal deal)
	{
		var gameState = IsometricIsland.Current(this).gameState;
		gameState.SpendCurrencies(new Currencies("Gold", deal.GoldCost), false, CIGEnums.CurrenciesSpentReason.Exchange, (success, spent) =>
		{
			// Cash is earned only in this callback, after the gold spend reports success; a failed
			// spend earns nothing.
			if (success)
			{
				gameState.EarnCurrencies(new Currencies("Cash", deal.CashReward));
			}
		});
	}
}
