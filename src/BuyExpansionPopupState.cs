/*
 * Sells one expansion block. Setting Block computes its price once and shows it, and BuyWith
 * spends that price in a single chosen currency. A successful spend unlocks the block, raises the
 * expansion achievement counter and tracks any gold, and the popup closes either way.
 */
using IXBERO.Core;
using LanvoRix;
using LanvoRix.Tracking;
using UnityEngine;

public class BuyExpansionPopupState : PopupBaseState
{
	private const string BuyCancelledSuffix = ", buying will be cancelled";

	private CIGExpansions.ExpansionBlock _block;

	private Currencies _price;

	private CIGExpansions expansions;

	public CIGExpansions.ExpansionBlock Block
	{
		get
		{
			return _block;
		}
		set
		{
			_block = value;
			if (value != null)
			{
				_price = value.CalculatePrice();
				((BuyExpansionPopupView)base.View).SetPrice(_price);
			}
			else
			{
				Debug.LogWarning("ExpansionBlock is null");
			}
		}
	}

	private Currencies Price
	{
		get
		{
			return _price;
		}
	}

	public override void Init()
	{
		base.Init();
		expansions = GameObject.Find("/Island").GetComponent<CIGExpansions>();
	}

	/// <summary>
	/// Returns false without spending when the block, island or game state is missing; otherwise it
	/// returns what SpendCurrencies returns.
	/// </summary>
	public bool BuyWith(string currency)
	{
		if (Block == null)
		{
			Debug.LogWarning("Buying unknown block, buying will be cancelled");
			return false;
		}
		LanvoRix.IsometricIsland isometricIsland = LanvoRix.IsometricIsland.Current(this);
		if (isometricIsland == null)
		{
			Debug.LogError("Cannot find island object, buying will be cancelled");
			return false;
		}
		if (!SingletonMonobehaviour<CIGGameState>.IsAvailable)
		{
			Debug.LogError("Game state is not known, buying will be cancelled");
			return false;
		}
		CIGGameState gameState = SingletonMonobehaviour<CIGGameState>.Instance;
		// Only the chosen currency's amount from the stored price is charged, with no gold
		// fallback.
		decimal value = Price.GetValue(currency);
		Currencies currencies = new Currencies(currency, value);
		return gameState.SpendCurrencies(currencies, false, CIGEnums.CurrenciesSpentReason.Expansion, delegate(bool succes, Currencies spent)
		{
			if (succes)
			{
				expansions.UnlockBlock(Block, currencies);
				// The counter is raised before tracking, so the tracked label carries the new
				// count, such as #3 for the third expansion.
				CityIsland.Current(this).gameObject.GetComponent<CIGAchievementManager>().Expansions.Add(1);
				if (spent.GetValue("Gold") > 0m)
				{
					string property = "#" + CityIsland.Current(this).gameObject.GetComponent<CIGAchievementManager>().Expansions.Value;
					Singleton<Trackers>.Instance.Track(new MinGold("Expansion", (int)spent.GetValue("Gold"), property));
				}
				ClosePopup();
			}
			else
			{
				ClosePopup();
			}
		});
	}
}
