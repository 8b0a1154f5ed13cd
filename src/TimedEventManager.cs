using System;
using IXBERO.Core;
using UnityEngine;

/// <summary>
/// Knows the timed events the game ships and picks the one whose dates hold when it is first asked; that
/// event stays the session's active event.
/// </summary>
public class TimedEventManager : SingletonMonobehaviour<TimedEventManager>
{
    [SerializeField]
    private TimedEvent[] _timedEvents = new TimedEvent[0];

    private TimedEvent _activeEvent;
    private bool _activeEventChosen;

    public TimedEvent ActiveEvent
    {
        get
        {
            if (!_activeEventChosen)
            {
                _activeEvent = Array.Find(_timedEvents, e => e.ActiveAtDateTime(DateTime.Now));
                _activeEventChosen = true;
            }
            return _activeEvent;
        }
    }

    public bool EventIsActive
    {
        get { return ActiveEvent != null; }
    }

    /// <summary>
    /// Whether the session's event still runs now; false once its end has passed.
    /// </summary>
    public bool EventIsActiveAtThisMoment
    {
        get { return EventIsActive && ActiveEvent.ActiveAtDateTime(DateTime.Now); }
    }
}
