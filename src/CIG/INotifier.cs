namespace CIG
{
    /// <summary>
    /// A platform's local notification scheduler; see Notifier.
    /// </summary>
    public interface INotifier
    {
        void CancelAllNotifications();

        void RegisterForNotifications();

        void ScheduleNotification(NativeNotification notification);
    }
}
