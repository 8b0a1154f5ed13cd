using System.Collections.Generic;
using IXBERO.Core;
using IXBERO.Storage;
using UnityEngine;

/// <summary>
/// Counts the event's items the player collected and holds the rewards they unlock: currency steps along
/// the way and the event's building at the end. The progress is kept in Storage per event; the rewards are
/// built from it at Start, and Deserialized tells who waited for them.
/// </summary>
public class TimedEventCollectableItemManager : SingletonMonobehaviour<TimedEventCollectableItemManager>
{
    public delegate void DeserializedHandler(List<TimedEventCurrencyCollectableReward> currencyRewards, TimedEventBuildingCollectableReward buildingReward);

    private const string TotalCollectedKey = "TotalCollected";

    /// <summary>
    /// The currency steps: items needed and cash paid, pairwise.
    /// </summary>
    [SerializeField]
    private int[] _currencyRewardClicks = new int[0];

    [SerializeField]
    private int[] _currencyRewardValues = new int[0];

    [SerializeField]
    private int _buildingRewardClicks = 100;

    private Dictionary<string, object> _progress = new Dictionary<string, object>();

    public event DeserializedHandler Deserialized;

    public List<TimedEventCurrencyCollectableReward> CurrencyCollectableRewards { get; private set; } = new List<TimedEventCurrencyCollectableReward>();

    public TimedEventBuildingCollectableReward BuildingCollectableReward { get; private set; }

    public int TotalCollected
    {
        get { return GetProgress(TotalCollectedKey, 0); }
    }

    /// <summary>
    /// Whether the building reward is unlocked; the flying object then stops dropping items and comes less often.
    /// </summary>
    public bool ProgressMaximumLevelReached { get; set; }

    private void Start()
    {
        if (!TimedEventManager.Instance.EventIsActive)
        {
            return;
        }
        TimedEvent timedEvent = TimedEventManager.Instance.ActiveEvent;
        _progress = Storage.Get(StorageLifecycle.Game).GetDictionary("TimedEvent." + timedEvent.name);
        for (int i = 0; i < _currencyRewardClicks.Length; i++)
        {
            CurrencyCollectableRewards.Add(new TimedEventCurrencyCollectableReward(this, "CurrencyReward" + i, _currencyRewardClicks[i], _currencyRewardValues[i]));
        }
        BuildingCollectableReward = new TimedEventBuildingCollectableReward(this, "BuildingReward", _buildingRewardClicks, timedEvent.RewardsBuilding);
        ProgressMaximumLevelReached = BuildingCollectableReward.Unlocked;
        if (Deserialized != null)
        {
            Deserialized(CurrencyCollectableRewards, BuildingCollectableReward);
        }
    }

    /// <summary>
    /// Counts one more collected item.
    /// </summary>
    public void AddCollectedItem()
    {
        SetProgress(TotalCollectedKey, TotalCollected + 1);
        ProgressMaximumLevelReached = BuildingCollectableReward.Unlocked;
    }

    internal T GetProgress<T>(string key, T defaultValue)
    {
        object value;
        return _progress.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
    }

    internal void SetProgress(string key, object value)
    {
        _progress[key] = value;
    }
}
