using System;
using UnityEngine;
using LanvoRix;
using IXBERO.Core;
// TEMP copy of the buildings area's CityIsland until it lands (not committed)
public class CityIsland : MonoBehaviour
{
	public event Action TimewarpStart;
	public event Action TimewarpEnd;
	public bool IsTimeSpeedupActive { get; private set; }
	public static CityIsland Current(Component c) { IsometricIsland i = IsometricIsland.Current(c); return i != null ? i.GetComponent<CityIsland>() : null; }
	public void Timewarp(double scale, float seconds) { IsTimeSpeedupActive = true; if (TimewarpStart != null) TimewarpStart(); }
//MINE-BEGIN
	/// <summary>
	/// Places a new building: the player moves the preview, then OK pays its PurchasePrice and builds it,
	/// Cancel drops it and Flip mirrors it.
	/// </summary>
	public void StartBuilding(GameObject prefab)
	{
		Builder builder = GetComponent<Builder>();
		builder.BeginBuild(prefab);
		Confirm(builder, delegate
		{
			CIGBuilding building = builder.currentTile.GetComponent<CIGBuilding>();
			Currencies price = (building != null) ? building.PurchasePrice : Currencies.Zero;
			// Paid only where it can stand; a payment the "you need more" popup completes builds later.
			if (builder.CanBuild())
			{
				IsometricIsland.Current(this).gameState.SpendCurrencies(price, true, CIGEnums.CurrenciesSpentReason.Speedup, delegate(bool paid, Currencies spent)
				{
					if (paid && builder.FinishBuild() != null)
					{
						SingletonMonobehaviour<PopupManager>.Instance.Fsm.SwitchState<HUDState>();
					}
				});
			}
			return false;
		});
	}

	/// <summary>
	/// Lifts a placed building for the player to move; OK puts it down where it can stand, Cancel puts
	/// it back.
	/// </summary>
	public void StartMoving(GameObject building)
	{
		Builder builder = GetComponent<Builder>();
		builder.BeginMove(building);
		Confirm(builder, delegate
		{
			return builder.CanBuild() && builder.FinishBuild() != null;
		});
	}

	private void Confirm(Builder builder, HUDConfirmState.ButtonClickHandler ok)
	{
		if (!builder.isBuilding)
		{
			return;
		}
		HUDConfirmState confirm = SingletonMonobehaviour<PopupManager>.Instance.Fsm.SwitchState<HUDConfirmState>();
		if (builder.currentTile.canMirror)
		{
			confirm.ShowFlipButton();
		}
		confirm.OKEvent += ok;
		confirm.CancelEvent += delegate
		{
			builder.CancelBuild();
			return true;
		};
		confirm.FlipEvent += delegate
		{
			builder.UpdateBuild(!builder.currentTile.mirrored);
			return false;
		};
	}
//MINE-END
}
