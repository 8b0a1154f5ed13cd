using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A timed event's data asset: when it runs, its names, the object that flies over the island with its
/// spawn intervals, the building it rewards and the popup's gift icon.
/// </summary>
public class TimedEvent : ScriptableObject
{
    /// <summary>
    /// The dates as the asset keeps them ("yyyy-MM-dd" or "yyyy-MM-dd HH:mm", local time).
    /// </summary>
    [SerializeField]
    private string _startDate;

    [SerializeField]
    private string _endDate;

    [SerializeField]
    private string _eventName;

    [SerializeField]
    private string _collectableName;

    [SerializeField]
    private TimedEventMovingObject _movingObject;

    [SerializeField]
    private float _movingObjectMinSpawnTimeSeconds = 30f;

    [SerializeField]
    private float _movingObjectMaxSpawnTimeSeconds = 90f;

    [SerializeField]
    private float _movingObjectMaxLevelReachedMinSpawnTimeInSeconds = 300f;

    [SerializeField]
    private float _movingObjectMaxLevelReachedMaxSpawnTimeInSeconds = 600f;

    [SerializeField]
    private string _rewardsBuilding;

    [SerializeField]
    private UIAtlas _uiAtlas;

    [SerializeField]
    private string _giftIconSprite;

    public virtual DateTime StartTime
    {
        get { return ParseDate(_startDate); }
    }

    public virtual DateTime EndTime
    {
        get { return ParseDate(_endDate); }
    }

    public DateTimeRange DateTimeRange
    {
        get { return new DateTimeRange(StartTime, EndTime); }
    }

    public virtual bool ActiveAtDateTime(DateTime date)
    {
        return DateTimeRange.Contains(date);
    }

    public string EventName
    {
        get { return _eventName; }
    }

    public string CollectableName
    {
        get { return _collectableName; }
    }

    public TimedEventMovingObject MovingObject
    {
        get { return _movingObject; }
    }

    public float MovingObjectMinSpawnTimeSeconds
    {
        get { return _movingObjectMinSpawnTimeSeconds; }
    }

    public float MovingObjectMaxSpawnTimeSeconds
    {
        get { return _movingObjectMaxSpawnTimeSeconds; }
    }

    public float MovingObjectMaxLevelReachedMinSpawnTimeInSeconds
    {
        get { return _movingObjectMaxLevelReachedMinSpawnTimeInSeconds; }
    }

    public float MovingObjectMaxLevelReachedMaxSpawnTimeInSeconds
    {
        get { return _movingObjectMaxLevelReachedMaxSpawnTimeInSeconds; }
    }

    /// <summary>
    /// The name of the building prefab the event rewards (see BuildingManager.GetBuilding).
    /// </summary>
    public string RewardsBuilding
    {
        get { return _rewardsBuilding; }
    }

    public UIAtlas UIAtlas
    {
        get { return _uiAtlas; }
    }

    public string GiftIconSprite
    {
        get { return _giftIconSprite; }
    }

    private static DateTime ParseDate(string date)
    {
        return DateTime.ParseExact(date, new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
    }
}
