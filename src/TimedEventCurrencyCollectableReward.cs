using LanvoRix;

/// <summary>
/// A step on the event's progress bar that pays RewardValue cash when collected.
/// </summary>
public class TimedEventCurrencyCollectableReward : TimedEventCollectableReward
{
    public const string Currency = "Cash";

    public TimedEventCurrencyCollectableReward(TimedEventCollectableItemManager manager, string storageKey, int clicks, int rewardValue)
        : base(manager, storageKey, clicks)
    {
        RewardValue = rewardValue;
    }

    public int RewardValue { get; private set; }

    protected override void GiveReward()
    {
        CIGGameState.Instance.GiveCurrencies(new Currencies(Currency, RewardValue));
    }
}
