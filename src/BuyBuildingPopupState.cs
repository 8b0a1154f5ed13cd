/*
 * Shows a purchase popup for the building placed in the static BuildingToBuy before entering.
 * Buying closes all popups and starts placing a fresh building of that name on the island found in
 * Init.
 */
using IXBERO.Core;
using UnityEngine;

public class BuyBuildingPopupState : PopupBaseState
{
	public static CIGBuilding BuildingToBuy;

	private CityIsland _island;

	public override void Init()
	{
		base.Init();
		GameObject islandObject = GameObject.Find("/Island");
		if (islandObject != null)
		{
			_island = islandObject.GetComponent<CityIsland>();
		}
	}

	public override void Enter(State oldState)
	{
		base.Enter(oldState);
		SetBuildingToBuy(BuildingToBuy);
	}

	public void BuyBuilding()
	{
		// Queued popups are held back while the stack closes and placement starts; the flag goes
		// back to false only if it was false before.
		bool suppressQueue = SingletonMonobehaviour<PopupManager>.Instance.SuppressQueue;
		SingletonMonobehaviour<PopupManager>.Instance.SuppressQueue = true;
		SingletonMonobehaviour<PopupManager>.Instance.CloseRecursive(true);
		_island.StartBuilding(SingletonMonobehaviour<BuildingManager>.Instance.GetBuilding(BuildingToBuy.CachedName, true));
		if (!suppressQueue)
		{
			SingletonMonobehaviour<PopupManager>.Instance.SuppressQueue = false;
		}
	}

	private void SetBuildingToBuy(CIGBuilding building)
	{
		bool refresh;
		bool canSpeedup;
		string info = building.InfoText(out refresh, out canSpeedup);
		((BuyBuildingPopupView)base.View).SetInfo(building.LocalName, info, building.gameObject.GetComponent<SpriteRenderer>().sprite);
	}
}
