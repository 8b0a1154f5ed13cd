using System;
using UnityEngine;
using IXBERO.Storage;
using LanvoRix;
using IXBERO.Core;

/// <summary>
/// The island's persistent state: currency balance, level and minutes played, kept in Storage.
/// </summary>
public class CIGGameState : AbstractState<CIGGameState>
{
    public const string BalanceKey = "Balance";
    public const string LevelKey = "Level";
    public const string TotalMinutesPlayedKey = "TotalMinutesPlayed";

    /// <summary>
    /// The balance a new game starts with.
    /// </summary>
    public Currencies startBalance = new Currencies();

    private float _secondsPlayed;

    public Currencies Balance
    {
        get { return GetValue<Currencies>(BalanceKey, new Currencies()); }
    }

    public int Level
    {
        get { return GetValue<int>(LevelKey, 1); }
    }

    public long TotalMinutesPlayed
    {
        get { return GetValue<long>(TotalMinutesPlayedKey, 0L); }
    }

    protected override void OnNewGameState()
    {
        SetValue(BalanceKey, new Currencies(startBalance));
        SetValue(LevelKey, 1);
        SetValue(TotalMinutesPlayedKey, 0L);
    }

    protected override string GetStorageKey()
    {
        return "GameState";
    }

    protected override StorageLifecycle GetLifecycle()
    {
        return StorageLifecycle.Game;
    }

    private void Update()
    {
        // Counts real play time, whatever the game speed.
        _secondsPlayed += Time.unscaledDeltaTime;
        if (_secondsPlayed >= 60f)
        {
            _secondsPlayed -= 60f;
            SetValue(TotalMinutesPlayedKey, TotalMinutesPlayed + 1L);
        }
    }

    /// <summary>
    /// Pays cost from the balance when it covers it and tells callback (true, cost); otherwise
    /// nothing is paid now, the missing amount goes to the "you need more" popup (when there is one)
    /// and callback gets the outcome: (true, what was paid) or (false, null).
    /// </summary>
    public bool SpendCurrencies(Currencies cost, bool enableGoldAsAlternativeForCash, CIGEnums.CurrenciesSpentReason reason, Action<bool, Currencies> callback)
    {
        Currencies missing = Balance.MissingCurrencies(cost);
        if (!missing.IsEmpty())
        {
            // Once the screens are up, the "you need more" popup offers the missing amount; gold paid
            // there replaces the missing cash.
            PopupManager popups = SingletonMonobehaviour<PopupManager>.InstanceIfAvailable;
            if (popups != null && popups.Fsm.IsInitialized)
            {
                popups.OpenYouNeedMore(missing, enableGoldAsAlternativeForCash, reason, (paid, gold) =>
                {
                    if (paid)
                        SpendCurrencies(cost - missing + gold, false, reason, callback);
                    else if (callback != null)
                        callback(false, null);
                });
            }
            else if (callback != null)
            {
                callback(false, null);
            }
            return false;
        }
        SetValue(BalanceKey, Balance - cost);
        if (callback != null)
        {
            callback(true, cost);
        }
        return true;
    }

    /// <summary>
    /// What the island's finished buildings earn together in an hour.
    /// </summary>
    public Currencies CalculateProfitPerHour()
    {
        Currencies profit = new Currencies();
        foreach (CIGBuilding building in IsometricIsland.Current(this).grid.GetComponentsInChildren<CIGBuilding>())
        {
            if ((building.status == GridTile.Status.Created) && (building.state == BuildingState.Normal))
            {
                profit += building.profitPerHour;
            }
        }
        return profit;
    }

    /// <summary>
    /// Adds currencies the player is given (gifts, purchases).
    /// </summary>
    public void GiveCurrencies(Currencies currencies)
    {
        SetValue(BalanceKey, Balance + currencies);
    }

    /// <summary>
    /// Adds currencies the player earned by playing.
    /// </summary>
    public void EarnCurrencies(Currencies currencies)
    {
        GiveCurrencies(currencies);
    }
}
