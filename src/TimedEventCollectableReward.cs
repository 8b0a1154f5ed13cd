/// <summary>
/// A reward of the timed event: it unlocks once the player has collected Clicks items and can then be
/// collected once. Whether it was collected is kept with the event's progress.
/// </summary>
public abstract class TimedEventCollectableReward
{
    private readonly string _storageKey;

    protected TimedEventCollectableReward(TimedEventCollectableItemManager manager, string storageKey, int clicks)
    {
        Manager = manager;
        _storageKey = storageKey;
        Clicks = clicks;
    }

    protected TimedEventCollectableItemManager Manager { get; private set; }

    public int Clicks { get; private set; }

    public bool Unlocked
    {
        get { return Manager.TotalCollected >= Clicks; }
    }

    public bool Collected
    {
        get { return Manager.GetProgress(_storageKey, false); }
    }

    public void Collect()
    {
        if (!Unlocked || Collected)
        {
            return;
        }
        Manager.SetProgress(_storageKey, true);
        GiveReward();
    }

    protected abstract void GiveReward();
}
