using UnityEngine;
using CIG;

/// <summary>
/// Notification metadata
/// </summary>
public class PlannedNotification
{
    /// <param name="seconds">Number of seconds in which the notification should be delivered</param>
    /// <param name="description">Notification description to be shown to the user</param>
    /// <param name="sound">Whether alert sound should be played upon receiving notification</param>
    public PlannedNotification(int seconds, string description, bool sound = false)
    {
        Seconds = seconds;
        Description = description;
        Sound = sound;
    }

    /// <summary>
    /// Number of seconds in which the notification should be delivered
    /// </summary>
    public int Seconds { get; private set; }
    /// <summary>
    /// Notification description to be shown to the user
    /// </summary>
    public string Description { get; private set; }
    /// <summary>
    /// Whether alert sound should be played upon receiving notification
    /// </summary>
    public bool Sound { get; private set; }

    /// <summary>
    /// Whether notification data is valid
    /// </summary>
    public bool IsValid
    {
        get
        {
            // A delay of zero or less is invalid, so Empty never passes this check.
            return Seconds > 0;
        }
    }

    /// <summary>
    /// Provides uninitialized notification
    /// </summary>
    public static PlannedNotification Empty
    {
        get
        {
            // A new instance is built on every read, so two Empty values are not reference-equal.
            // Seconds is 0 here, which IsValid rejects.
            return new PlannedNotification(0, string.Empty, false);
        }
    }
}
