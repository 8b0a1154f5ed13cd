using System;
using System.IO;
using CIG;
using Device;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class DeviceTests {
    private const string ConsentClass = "net.obnevex.consentrequester.ConsentRequester";
    private const string SchedulerClass = "net.obnevex.localnotificationscheduler.LocalNotificationScheduler";

    /// <summary>Receives the consent dialog's answer, as a scene object named in ShowConsentDialog does.</summary>
    private class ConsentReceiver : MonoBehaviour {
        public string Result;

        private void OnConsentResult(string result) {
            Result = result;
        }
    }

    private static ConsentReceiver ShowDialog() {
        ConsentReceiver receiver = GameObject.Find("ConsentReceiver").GetComponent<ConsentReceiver>();
        ConsentRequester.ShowConsentDialog("Privacy", "May we?", "Terms", "OK", "ConsentReceiver", "OnConsentResult");
        Assert.True(ConsentRequester.IsShowingConsentDialog);
        return receiver;
    }

    [Fact]
    public void Consent_DialogAnswersReachTheNamedObject_AndTheQueriesFollow() {
        Engine.Reset();
        new GameObject("ConsentReceiver").AddComponent<ConsentReceiver>();
        ConsentLibrary.LocatedInEU = false;
        ConsentRequester.ResetConsent();
        Assert.False(ConsentRequester.IsLocatedInEU);

        ConsentReceiver receiver = ShowDialog();
        Assert.Equal(new[] { "Privacy", "May we?", "Terms", "OK" }, ConsentLibrary.Dialog);
        ConsentLibrary.Answer("cancelled");
        Assert.Equal(ConsentRequester.ConsentDialogResultCancelled, receiver.Result);
        Assert.False(ConsentRequester.HasRequestedConsent);

        ShowDialog();
        ConsentLibrary.Answer("deny");
        Assert.Equal("deny", receiver.Result);
        Assert.False(ConsentRequester.IsShowingConsentDialog);
        Assert.True(ConsentRequester.HasRequestedConsent);
        Assert.False(ConsentRequester.HasConsent);

        ShowDialog();
        ConsentLibrary.Answer("accept");
        Assert.Equal("accept", receiver.Result);
        Assert.True(ConsentRequester.HasConsent);
        Assert.InRange(ConsentRequester.ConsentRequestTimeStamp, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 60000, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

        ConsentRequester.ResetConsent();
        Assert.False(ConsentRequester.HasRequestedConsent);
        Assert.False(ConsentRequester.HasConsent);
        Assert.Equal(0, ConsentRequester.ConsentRequestTimeStamp);
    }

    [Fact]
    public void Notifications_PermissionScheduleAndCancelReachTheDeviceScheduler() {
        Engine.Reset();
        Notifier.CancelAllNotifications();
        Notifier.RequestPermissions();
        Assert.True(NotificationScheduler.Registered);

        Notifier.ScheduleNotification(new NativeNotification(3600, "Island", "Your taxes are ready", true, 3));
        NotificationScheduler.Scheduled scheduled = Assert.Single(NotificationScheduler.Notifications);
        Assert.Equal(new object[] { "Island", "Your taxes are ready", true, 3 }, new object[] { scheduled.Title, scheduled.Description, scheduled.Sound, scheduled.BadgeCount });
        Assert.InRange((scheduled.Due - DateTime.UtcNow).TotalSeconds, 3500, 3600);

        Notifier.CancelAllNotifications();
        Assert.Empty(NotificationScheduler.Notifications);
    }

    [Fact]
    public void NativeFailures_AreLogged_AndTheQueriesFallBack() {
        Engine.Reset();
        ConsentLibrary.LocatedInEU = false;
        ConsentLibrary.resetConsent();
        ConsentLibrary.showConsentDialog("t", "m", "tos", "ok", "x", "y");
        ConsentLibrary.Answer("accept");
        NotificationScheduler.cancelAllNotifications();
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Type consent = AndroidJavaClass.Classes[ConsentClass], scheduler = AndroidJavaClass.Classes[SchedulerClass];
        AndroidJavaClass.Classes.Remove(ConsentClass);
        AndroidJavaClass.Classes.Remove(SchedulerClass);
        try {
            Console.SetOut(log);
            Assert.True(ConsentRequester.IsLocatedInEU);
            Assert.False(ConsentRequester.HasRequestedConsent);
            Assert.False(ConsentRequester.HasConsent);
            Assert.Equal(0, ConsentRequester.ConsentRequestTimeStamp);
            Assert.False(ConsentRequester.IsShowingConsentDialog);
            ConsentRequester.ShowConsentDialog("t", "m", "tos", "ok", "x", "y");
            ConsentRequester.ResetConsent();
            Notifier.RequestPermissions();
            Notifier.ScheduleNotification(new NativeNotification(60, "t", "d"));
            Notifier.CancelAllNotifications();
        } finally {
            Console.SetOut(console);
            AndroidJavaClass.Classes[ConsentClass] = consent;
            AndroidJavaClass.Classes[SchedulerClass] = scheduler;
        }
        string text = log.ToString();
        Assert.Contains("[AndroidConsentRequester] Failed to obtain Is Located In EU value. Reason: java.lang.ClassNotFoundException: " + ConsentClass, text);
        Assert.Contains("Failed to show the Consent Dialog", text);
        Assert.Contains("Failed to Reset the Consent", text);
        Assert.Contains("[AndroidNotifier] Failed to register for notifications", text);
        Assert.Contains("[AndroidNotifier] Failed to schedule notification", text);
        Assert.Contains("[AndroidNotifier] Failed to cancel scheduled notifications", text);
        Assert.True(ConsentRequester.HasConsent);
        Assert.Empty(NotificationScheduler.Notifications);
    }
}
