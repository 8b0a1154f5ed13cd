using System;
using IXBERO.Core;
using IXBERO.Scheduling;
using LanvoRix;
using UnityEngine;

/// <summary>
/// The game's side of the island, beside IsometricIsland on /Island: placing and moving buildings
/// with the HUD's confirm bar, and time warps (the game clock running faster for a while).
/// </summary>
public class CityIsland : MonoBehaviour
{
	public event Action TimewarpStart;
	public event Action TimewarpEnd;

	private DateTime _timewarpEnd;

	public bool IsTimeSpeedupActive { get; private set; }

	public static CityIsland Current(Component component)
	{
		IsometricIsland island = IsometricIsland.Current(component);
		return (island != null) ? island.GetComponent<CityIsland>() : null;
	}

	/// <summary>
	/// Runs the game clock scale times as fast for the next seconds of real time; a warp already
	/// running takes the new end.
	/// </summary>
	public void Timewarp(double scale, float seconds)
	{
		_timewarpEnd = DateTime.UtcNow.AddSeconds(seconds);
		TimingScaleRestore.Instance.SetScaleUntil(scale, _timewarpEnd);
		if (!IsTimeSpeedupActive)
		{
			IsTimeSpeedupActive = true;
			if (TimewarpStart != null)
			{
				TimewarpStart();
			}
		}
	}

	private void Update()
	{
		if (IsTimeSpeedupActive && DateTime.UtcNow >= _timewarpEnd)
		{
			Timing.scale = 1.0;
			IsTimeSpeedupActive = false;
			if (TimewarpEnd != null)
			{
				TimewarpEnd();
			}
		}
	}

	/// <summary>
	/// Places a new building: the player moves the preview, then OK pays its PurchasePrice and builds
	/// it where it can stand, Cancel drops it and Flip mirrors it.
	/// </summary>
	public void StartBuilding(GameObject prefab)
	{
		Builder builder = GetComponent<Builder>();
		builder.BeginBuild(prefab);
		Confirm(builder, delegate
		{
			if (builder.CanBuild())
			{
				CIGBuilding building = builder.currentTile.GetComponent<CIGBuilding>();
				Currencies price = (building != null) ? building.PurchasePrice : Currencies.Zero;
				// Paid at once or, after the "you need more" popup, later; either way it is built then. Not paid, it is not built.
				IsometricIsland.Current(this).gameState.SpendCurrencies(price, true, CIGEnums.CurrenciesSpentReason.Building, delegate(bool paid, Currencies spent)
				{
					if (paid)
					{
						builder.FinishBuild();
						SingletonMonobehaviour<PopupManager>.Instance.Fsm.SwitchState<HUDState>();
					}
					else
					{
						builder.CancelBuild();
					}
				});
			}
			return false;
		});
	}

	/// <summary>
	/// Lifts a placed building for the player to move; OK puts it down where it can stand, Cancel
	/// puts it back.
	/// </summary>
	public void StartMoving(GameObject building)
	{
		Builder builder = GetComponent<Builder>();
		builder.BeginMove(building);
		Confirm(builder, delegate
		{
			if (!builder.CanBuild())
			{
				return false;
			}
			builder.FinishBuild();
			return true;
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
}
