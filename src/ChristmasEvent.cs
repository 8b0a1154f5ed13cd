/*
 * Marks a Unity asset event as active from December 18 of the current year until the next year
 * begins.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Timed Events/Christmas", fileName = "ChristmasEvent", order = 100)]
public class ChristmasEvent : TimedEvent
{
    public override bool ActiveAtDateTime(DateTime date)
    {
        // The start is inclusive and the end exclusive, and both are rebuilt from today's year on
        // each call.
        return date >= StartTime && date < EndTime;
    }

    public override DateTime StartTime
    {
        get
        {
            return new DateTime(DateTime.Now.Year, 12, 18);
        }
    }

    public override DateTime EndTime
    {
        get
        {
            return new DateTime(DateTime.Now.Year + 1, 1, 1);
        }
    }
}
