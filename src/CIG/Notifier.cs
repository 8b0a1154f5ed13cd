using UnityEngine;

namespace CIG
{
    /// <summary>
    /// Allows to send local push notifications
    /// </summary>
    public static class Notifier
    {
        private static INotifier _notifier;

        /// <summary>
        /// Every platform gets the Android implementation; no other INotifier is created here.
        /// </summary>
        static Notifier()
        {
            _notifier = new AndroidNotifier();
        }

        /// <summary>
        /// Cancels all scheduled notifications
        /// </summary>
        public static void CancelAllNotifications()
        {
            // Each public call is forwarded only while IsAvailableOnPlatform is true, which the
            // getter below always returns.
            if (IsAvailableOnPlatform)
            {
                _notifier.CancelAllNotifications();
            }
        }

        /// <summary>
        /// Registers app to receive push notifications
        /// </summary>
        public static void RequestPermissions()
        {
            if (IsAvailableOnPlatform)
            {
                _notifier.RegisterForNotifications();
            }
        }

        /// <summary>
        /// Schedules notification for delivery
        /// </summary>
        /// <param name="notification">Notification to be scheduled</param>
        /// <remarks>App must be registered for notifications before scheduling</remarks>
        public static void ScheduleNotification(NativeNotification notification)
        {
            // The notification is passed through unchanged; nothing here validates it.
            if (IsAvailableOnPlatform)
            {
                _notifier.ScheduleNotification(notification);
            }
        }

        /// <summary>
        /// Whether push notifications are available on the current platform
        /// </summary>
        public static bool IsAvailableOnPlatform { get { return true;  } }
    }
}
