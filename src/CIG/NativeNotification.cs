namespace CIG
{
    /// <summary>
    /// A planned notification as the device shows it: with a title and the number for the app's badge.
    /// </summary>
    public class NativeNotification : PlannedNotification
    {
        public NativeNotification(int seconds, string title, string description, bool sound = false, int badgeCount = 0)
            : base(seconds, description, sound)
        {
            Title = title;
            BadgeCount = badgeCount;
        }

        /// <summary>
        /// Notification title to be shown to the user
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Number shown on the app's badge when the notification is delivered
        /// </summary>
        public int BadgeCount { get; private set; }
    }
}
