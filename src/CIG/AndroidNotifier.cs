/*
 * Forwards local-notification requests to a static Java scheduler class through Unity's Android
 * bridge. Each method opens its own handle to that Java class, calls one static method by name,
 * and releases the handle when the using block ends. Any exception is caught and logged with its
 * message and stack trace, so callers never see a failed bridge call. No state is kept between
 * calls.
 */
using CIG;
using System;
using UnityEngine;

namespace CIG
{
    public class AndroidNotifier : INotifier
    {
        public void CancelAllNotifications()
        {
            try
            {
                // The class name string must match the Java plugin exactly; if the lookup or call
                // throws, the catch below only logs it.
                using (var notificationSchedulerClass = new AndroidJavaClass("net.obnevex.localnotificationscheduler.LocalNotificationScheduler"))
                {
                    notificationSchedulerClass.CallStatic("cancelAllNotifications");
                }
            }
            catch (Exception ex)
            {
                // Index {1} is used twice, so the stack trace starts on its own line under its
                // label.
                Debug.LogErrorFormat("[AndroidNotifier] Failed to cancel scheduled notifications. Reason: {0}{1}Stacktrace:{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace);
            }
        }

        public void RegisterForNotifications()
        {
            try
            {
                using (var notificationSchedulerClass = new AndroidJavaClass("net.obnevex.localnotificationscheduler.LocalNotificationScheduler"))
                {
                    notificationSchedulerClass.CallStatic("registerForNotifications");
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("[AndroidNotifier] Failed to register for notifications. Reason: {0}{1}Stacktrace:{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace);
            }
        }

        public void ScheduleNotification(NativeNotification notification)
        {
            try
            {
                using (var notificationSchedulerClass = new AndroidJavaClass("net.obnevex.localnotificationscheduler.LocalNotificationScheduler"))
                {
                    // Arguments are passed by position, so their order and types must match the
                    // Java method's parameters for the call to resolve.
                    notificationSchedulerClass.CallStatic("scheduleNotification", notification.Seconds, notification.Title, notification.Description, notification.Sound, notification.BadgeCount);
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("[AndroidNotifier] Failed to schedule notification. Reason: {0}{1}Stacktrace:{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace);
            }
        }
    }
}
