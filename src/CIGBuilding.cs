using System;
using IXBERO.Core;
using LanvoRix;
using UnityEngine;

/// <summary>
/// The game's building: its name for the player, the level that unlocks it and its price in the shop.
/// </summary>
public class CIGBuilding : UpgradableBuilding
{
	public int unlockLevel = 1;
	[SerializeField] private Currencies _purchasePrice = new Currencies();
	/// <summary>What the finished building earns an hour.</summary>
	public Currencies profitPerHour = new Currencies();

	public Currencies PurchasePrice
	{
		get { return _purchasePrice; }
		set { _purchasePrice = value; }
	}

	/// <summary>The prefab's name, also for copies placed on the island.</summary>
	public string CachedName
	{
		get { return name.Replace("(Clone)", ""); }
	}

	public string LocalizationKey
	{
		get { return CachedName.ToLowerInvariant(); }
	}

	/// <summary>The prefab the building manager holds under this building's name.</summary>
	public GameObject Prefab
	{
		get { return SingletonMonobehaviour<BuildingManager>.Instance.GetBuilding(CachedName); }
	}

	public bool IsUnlocked
	{
		get { return IsometricIsland.Current(this).gameState.Level >= unlockLevel; }
	}

	public string LocalName
	{
		get { return Localization.Get(LocalizationKey); }
	}

	/// <summary>
	/// What the building is doing: work in progress with the time left (refreshing each second, and
	/// it can be sped up), else its level.
	/// </summary>
	public string InfoText(out bool refresh, out bool canSpeedup)
	{
		double left = ConstructionTimeLeft + DemolishTimeLeft + UpgradeTimeLeft;
		string doing = (state == BuildingState.Constructing) ? "building_constructing" : (state == BuildingState.Demolishing) ? "building_demolishing" : IsUpgrading ? "building_upgrading" : null;
		refresh = canSpeedup = doing != null;
		if (doing == null)
		{
			return Localization.Format("building_level", level);
		}
		return Localization.Get(doing) + "\n" + Formatter.EndsInRemainingTimeShortString((int)Math.Ceiling(left));
	}
}
