// Stand-in for the device's local notification scheduler (a Java class reached through AndroidJavaClass): keeps
// what it is told to deliver.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Device {
    public static class NotificationScheduler {
        public sealed class Scheduled {
            public DateTime Due;
            public string Title;
            public string Description;
            public bool Sound;
            public int BadgeCount;
        }

        public static bool Registered { get; private set; }

        public static readonly List<Scheduled> Notifications = new List<Scheduled>();

        public static void registerForNotifications() {
            Registered = true;
        }

        /// <summary>
        /// Only records the notification: unlike the device's scheduler, nothing is shown when Due
        /// comes, and past entries stay listed.
        /// </summary>
        public static void scheduleNotification(int seconds, string title, string description, bool sound, int badgeCount) {
            Notifications.Add(new Scheduled { Due = DateTime.UtcNow.AddSeconds(seconds), Title = title, Description = description, Sound = sound, BadgeCount = badgeCount });
            Debug.Log(string.Format("[device] notification in {0} s: {1}", seconds, title));
        }

        public static void cancelAllNotifications() {
            Notifications.Clear();
        }
    }
}
