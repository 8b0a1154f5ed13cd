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

	public string LocalName
	{
		get { return Localization.Get(LocalizationKey); }
	}

	public bool IsUnlocked
	{
		get { return IsometricIsland.Current(this).gameState.Level >= unlockLevel; }
	}
}
