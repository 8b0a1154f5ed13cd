/// <summary>
/// The event's last reward: its building, which the player places on the island once it is collected.
/// </summary>
public class TimedEventBuildingCollectableReward : TimedEventCollectableReward
{
    private readonly string _buildingName;

    public TimedEventBuildingCollectableReward(TimedEventCollectableItemManager manager, string storageKey, int clicks, string buildingName)
        : base(manager, storageKey, clicks)
    {
        _buildingName = buildingName;
    }

    protected override void GiveReward()
    {
        CityIsland.Current(Manager).StartBuilding(BuildingManager.Instance.GetBuilding(_buildingName, true));
    }
}
