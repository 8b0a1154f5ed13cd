/*
 * Drives the info popup for one placed building. Assigning Building fills the view and starts a
 * routine that keeps the info text and speed-up state current until the state is left. Init must
 * run first, because it finds the island and its isometric component, which relocation, speed-up
 * pricing and spending depend on. Player actions demolish, relocate, upgrade or speed up the
 * building, and each closes the popup. A speed-up is priced from the time left in gold or cash, or
 * is free after a fully watched video, and the spend callback finishes whichever timer is running.
 */
using System.Collections;
using IXBERO.Core;
using LanvoRix;
using LanvoRix.Ads;
using LanvoRix.Tracking;
using UnityEngine;

public class BuildingPopupState : PopupBaseState
{
	private CIGAchievementManager _achievementManager;

	private CIGBuilding _building;

	private CityIsland island;

	private LanvoRix.IsometricIsland isoIsland;

	/// <summary>
	/// Looked up lazily from the isometric island found in Init and then cached; it stays null
	/// before Init or when that island is missing.
	/// </summary>
	public CIGAchievementManager AchievementManager
	{
		get
		{
			if (_achievementManager == null && isoIsland != null)
			{
				_achievementManager = isoIsland.GetComponent<CIGAchievementManager>();
			}
			return _achievementManager;
		}
	}

	public CIGBuilding Building
	{
		get
		{
			return _building;
		}
		set
		{
			_building = value;
			if (value != null)
			{
				((BuildingPopupView)base.View).UpdateInfo(_building);
				// Started by name so that Leave can stop it with the same string.
				StartCoroutine("UpdateBuildingInfoRoutine");
			}
			else
			{
				Debug.LogWarning("Building value is null");
			}
		}
	}

	protected IEnumerator UpdateBuildingInfoRoutine()
	{
		BuildingPopupView view = base.View as BuildingPopupView;
		if (view != null && _building != null)
		{
			PopupImage popupImage = _building.GetComponent<PopupImage>();
			SpriteRenderer spriteRenderer = _building.GetComponent<SpriteRenderer>();
			if (popupImage != null || spriteRenderer != null)
			{
				// A PopupImage sprite wins over the renderer's own sprite; with neither, the view
				// keeps its current sprite.
				view.SetSprite((popupImage != null) ? popupImage.sprite : spriteRenderer.sprite);
			}
			while (_building != null)
			{
				bool refresh = false;
				bool canSpeedup = false;
				string info = _building.InfoText(out refresh, out canSpeedup);
				info += "\n\n";
				view.SetSpeedupState(canSpeedup, ref info);
				view.SetInfo(info);
				// A running timer polls every second, otherwise the text refreshes once a minute;
				// the loop ends when _building becomes null.
				yield return new WaitForSeconds(refresh ? 1f : 60f);
			}
		}
	}

	public override void Init()
	{
		base.Init();
		GameObject islandObject = GameObject.Find("/Island");
		if (islandObject != null)
		{
			island = islandObject.GetComponent<CityIsland>();
			isoIsland = (island != null) ? island.GetComponent<LanvoRix.IsometricIsland>() : null;
			if (island == null)
			{
				Debug.LogWarning(string.Format("{0} has no CityIsland", islandObject.name));
			}
		}
		else
		{
			Debug.LogWarning(string.Format("/Island not found"));
		}
	}

	public override void Leave(State newState)
	{
		base.Leave(newState);
		StopCoroutine("UpdateBuildingInfoRoutine");
	}

	public void DestroyBuilding()
	{
		// Held in a local so the confirm callback still acts on this building if the popup is
		// later given another.
		LanvoRix.Building building = _building;
		if (building != null)
		{
			ClosePopup(delegate
			{
				PopupManager popupManager = SingletonMonobehaviour<PopupManager>.InstanceIfAvailable;
				if (popupManager != null)
				{
					popupManager.RequestFirstGenericPopup("option_demolish", Localization.Get("building_destroy"), Localization.Get("destroy_building_confirm"), Localization.Get("ok"), Localization.Get("cancel"), delegate
					{
						if (building != null)
						{
							building.StartDemolishing();
						}
					}, null, null);
				}
			});
		}
	}

	public void RelocateBuilding()
	{
		ClosePopup(delegate
		{
			island.StartMoving(_building.gameObject);
		});
	}

	public void UpgradeBuilding()
	{
		if (_building == null)
		{
			Debug.LogWarning("Building is destroyed or null, cannot upgrade");
			return;
		}
		UpgradableBuilding upgradable = _building.GetComponent<UpgradableBuilding>();
		if (upgradable != null)
		{
			// When the upgrade cannot start, the popup still closes, and the building's reason, if
			// it gives one, is shown afterwards in an info popup.
			if (!upgradable.StartUpgrade())
			{
				string title;
				string text = upgradable.ReasonWhyCantUpgrade(out title);
				if (!string.IsNullOrEmpty(text))
				{
					ClosePopup(delegate
					{
						SingletonMonobehaviour<PopupManager>.Instance.ShowInfoPopup(title, text);
					});
				}
				else
				{
					ClosePopup();
				}
			}
			else
			{
				ClosePopup();
			}
		}
		else
		{
			Debug.LogWarning(string.Format("{0} is not a UpgradableBuilding", _building.gameObject.name));
		}
	}

	public void SpeedupGold()
	{
		Currencies costs = CalcSpeedUpGoldCosts();
		SpeedUp(costs, true);
	}

	public void SpeedupCash()
	{
		Currencies costs = CalcSpeedUpCashCosts();
		SpeedUp(costs, false);
	}

	public void SpeedupVideo()
	{
		if (Singleton<CrashWatchingVideoManager>.Instance.VideoAvailable)
		{
			// Both handlers are added on each request and removed by whichever fires first, so
			// repeated requests do not stack them.
			Singleton<CrashWatchingVideoManager>.Instance.VideoWatchedEvent += OnVideoWatched;
			Singleton<CrashWatchingVideoManager>.Instance.VideoFailedEvent += OnVideoFailed;
			Singleton<CrashWatchingVideoManager>.Instance.ShowVideo();
		}
	}

	private void OnVideoWatched(bool fullWatch, string reward)
	{
		Singleton<CrashWatchingVideoManager>.Instance.VideoWatchedEvent -= OnVideoWatched;
		Singleton<CrashWatchingVideoManager>.Instance.VideoFailedEvent -= OnVideoFailed;
		if (fullWatch)
		{
			// A full watch finishes the timer at zero cost; a partial watch only unsubscribes.
			SpeedUp(Currencies.Zero, false);
		}
	}

	private void OnVideoFailed()
	{
		Singleton<CrashWatchingVideoManager>.Instance.VideoWatchedEvent -= OnVideoWatched;
		Singleton<CrashWatchingVideoManager>.Instance.VideoFailedEvent -= OnVideoFailed;
	}

	private Currencies CalcSpeedUpGoldCosts()
	{
		int secondsLeft = GetSecondsLeft();
		// Minutes round up; up to 15 cost 1 gold, beyond that 1 plus one per whole 50 minutes:
		// 3600 s is 60 minutes, 1 + 60/50 = 2 gold.
		int minutesLeft = Mathf.CeilToInt(secondsLeft / 60f);
		if (minutesLeft <= 15)
		{
			return new Currencies("Gold", 1m);
		}
		return new Currencies("Gold", 1 + minutesLeft / 50);
	}

	private Currencies CalcSpeedUpCashCosts()
	{
		// Profit is floored at 10000 an hour and time at 60 s; cost is factor × profit × seconds /
		// 36000, at least 750. With a factor of 1, 10000 an hour and 3600 s, that is 1000 cash.
		int profitPerHour = Mathf.RoundToInt(Mathf.Max(10000f, (float)isoIsland.gameState.CalculateProfitPerHour().GetValue("Cash")));
		int secondsLeft = Mathf.Max(GetSecondsLeft(), 60);
		return new Currencies("Cash", (decimal)Mathf.Max(750f, SingletonMonobehaviour<CIGVariables>.Instance.FactorForSpeedupCostCash() * profitPerHour * secondsLeft / 60f / 60f / 10f));
	}

	private void SpeedUp(Currencies costs, bool enableGoldAsAlternativeForCash)
	{
		// Does nothing before Init has found the isometric island.
		if (isoIsland != null && isoIsland.gameState != null)
		{
			isoIsland.gameState.SpendCurrencies(costs, enableGoldAsAlternativeForCash, CIGEnums.CurrenciesSpentReason.Speedup, delegate(bool succes, Currencies spent)
			{
				// The callback can arrive after this popup was destroyed or its building cleared,
				// so both are checked first. Gold spent is tracked before the timer is finished.
				if (succes && !object.ReferenceEquals(spent, null) && this != null && _building != null)
				{
					if (_building.state == BuildingState.Constructing)
					{
						if (spent.GetValue("Gold") > 0m)
						{
							Singleton<Trackers>.Instance.Track(new MinGold("Speedup construction", (int)spent.GetValue("Gold"), Building.name));
						}
						_building.FinishConstruction();
					}
					else if (_building.state == BuildingState.Demolishing)
					{
						if (spent.GetValue("Gold") > 0m)
						{
							Singleton<Trackers>.Instance.Track(new MinGold("Speedup destroy", (int)spent.GetValue("Gold"), Building.name));
						}
						_building.FinishDemolishing();
					}
					else
					{
						UpgradableBuilding upgradable = _building.GetComponent<UpgradableBuilding>();
						if (upgradable && upgradable.IsUpgrading)
						{
							if (spent.GetValue("Gold") > 0m)
							{
								ActivatableBuilding activatable = _building.GetComponent<ActivatableBuilding>();
								// Gold spent on a building that is not yet activated is tracked as
								// activation rather than upgrade.
								if (activatable != null && !activatable.Activated)
								{
									Singleton<Trackers>.Instance.Track(new MinGold("Speedup activation", (int)spent.GetValue("Gold"), Building.name));
								}
								else
								{
									Singleton<Trackers>.Instance.Track(new MinGold("Speedup upgrade", (int)spent.GetValue("Gold"), Building.name));
								}
							}
							upgradable.FinishUpgrade();
						}
					}
					ClosePopup();
				}
			});
		}
	}

	/// <summary>
	/// Whole seconds left on the current timer, or 0 when nothing is constructing, demolishing or
	/// upgrading; needs a non-null _building.
	/// </summary>
	private int GetSecondsLeft()
	{
		int result = 0;
		if (_building.state == BuildingState.Constructing)
		{
			result = Mathf.FloorToInt((float)_building.ConstructionTimeLeft);
		}
		else if (_building.state == BuildingState.Demolishing)
		{
			result = Mathf.FloorToInt((float)_building.DemolishTimeLeft);
		}
		else
		{
			UpgradableBuilding upgradable = _building.GetComponent<UpgradableBuilding>();
			if (upgradable && upgradable.IsUpgrading)
			{
				result = Mathf.FloorToInt((float)upgradable.UpgradeTimeLeft);
			}
		}
		return result;
	}
}
