/*
 * Exercises the device-facing wrappers through ConsentLibrary, NotificationScheduler and
 * NativeBindings, whose state the tests set and read directly. It covers the consent dialog's
 * answers and queries, and the notifier's permission, schedule and cancel calls. It checks the log
 * lines and fallback values when the Java classes can't be found, and the other-games promotion on
 * the loading screen and in its popup. Each test begins with Engine.Reset, and the "Engine"
 * collection keeps them from running in parallel because they share the scene, time and static
 * library state.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using CIG;
using Device;
using LanvoRix;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class DeviceTests {
    /// <summary>
    /// Keys into AndroidJavaClass.Classes. The failure test removes both entries so lookups end in
    /// ClassNotFoundException, then puts the saved types back.
    /// </summary>
    private const string ConsentClass = "net.obnevex.consentrequester.ConsentRequester";
    private const string SchedulerClass = "net.obnevex.localnotificationscheduler.LocalNotificationScheduler";

    /// <summary>Receives the consent dialog's answer, as a scene object named in ShowConsentDialog does.</summary>
    private class ConsentReceiver : MonoBehaviour {
        /// <summary>
        /// The last string delivered to OnConsentResult; each answer overwrites it.
        /// </summary>
        public string Result;

        /// <summary>
        /// Private, so it can only be reached by its name, which ShowDialog passes to
        /// ShowConsentDialog as the callback method.
        /// </summary>
        private void OnConsentResult(string result) {
            Result = result;
        }
    }

    private static ConsentReceiver ShowDialog() {
        // Looks up the receiver by the same object name passed to ShowConsentDialog, so a test
        // must create an object named "ConsentReceiver" first. It asserts the dialog is showing
        // before any answer comes.
        ConsentReceiver receiver = GameObject.Find("ConsentReceiver").GetComponent<ConsentReceiver>();
        ConsentRequester.ShowConsentDialog("Privacy", "May we?", "Terms", "OK", "ConsentReceiver", "OnConsentResult");
        Assert.True(ConsentRequester.IsShowingConsentDialog);
        return receiver;
    }

    [Fact]
    public void Consent_DialogAnswersReachTheNamedObject_AndTheQueriesFollow() {
        // Reset comes before creating the receiver, since the reset leaves an empty scene.
        Engine.Reset();
        new GameObject("ConsentReceiver").AddComponent<ConsentReceiver>();
        // With LocatedInEU false and consent reset, the queries start from known values rather
        // than ones left by an earlier test.
        ConsentLibrary.LocatedInEU = false;
        ConsentRequester.ResetConsent();
        Assert.False(ConsentRequester.IsLocatedInEU);

        ConsentReceiver receiver = ShowDialog();
        Assert.Equal(new[] { "Privacy", "May we?", "Terms", "OK" }, ConsentLibrary.Dialog);
        // A cancel reaches the receiver as the ConsentDialogResultCancelled constant and doesn't
        // count as having requested consent.
        ConsentLibrary.Answer("cancelled");
        Assert.Equal(ConsentRequester.ConsentDialogResultCancelled, receiver.Result);
        Assert.False(ConsentRequester.HasRequestedConsent);

        ShowDialog();
        // A denial does count as requested; only HasConsent staying false tells it apart from an
        // accept.
        ConsentLibrary.Answer("deny");
        Assert.Equal("deny", receiver.Result);
        Assert.False(ConsentRequester.IsShowingConsentDialog);
        Assert.True(ConsentRequester.HasRequestedConsent);
        Assert.False(ConsentRequester.HasConsent);

        ShowDialog();
        ConsentLibrary.Answer("accept");
        Assert.Equal("accept", receiver.Result);
        Assert.True(ConsentRequester.HasConsent);
        // The timestamp is Unix milliseconds, so it must lie within the 60000 ms before now.
        Assert.InRange(ConsentRequester.ConsentRequestTimeStamp, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 60000, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

        // ResetConsent clears the requested flag and the consent, and sets the timestamp back to
        // 0.
        ConsentRequester.ResetConsent();
        Assert.False(ConsentRequester.HasRequestedConsent);
        Assert.False(ConsentRequester.HasConsent);
        Assert.Equal(0, ConsentRequester.ConsentRequestTimeStamp);
    }

    [Fact]
    public void Notifications_PermissionScheduleAndCancelReachTheDeviceScheduler() {
        Engine.Reset();
        // Cancels first so the list is empty before this test schedules one, which Assert.Single
        // relies on.
        Notifier.CancelAllNotifications();
        Notifier.RequestPermissions();
        Assert.True(NotificationScheduler.Registered);

        // 3600 is a delay in seconds: Due lands about an hour ahead, and the 3500 to 3600 range
        // allows for time passing between scheduling and the check.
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
        // Puts the library into a known state of not in the EU, consent accepted and no
        // notifications. The final asserts check that the failing calls left this state unchanged.
        ConsentLibrary.resetConsent();
        ConsentLibrary.showConsentDialog("t", "m", "tos", "ok", "x", "y");
        ConsentLibrary.Answer("accept");
        NotificationScheduler.cancelAllNotifications();
        // Saves the registered types so the finally block can restore them; otherwise later tests
        // in the collection would also find the classes missing.
        Type consent = AndroidJavaClass.Classes[ConsentClass], scheduler = AndroidJavaClass.Classes[SchedulerClass];
        AndroidJavaClass.Classes.Remove(ConsentClass);
        AndroidJavaClass.Classes.Remove(SchedulerClass);
        string text;
        try {
            // Each call reaches a missing class. The queries return fallbacks (in EU true, the
            // rest false or 0), and the commands log instead of throwing, since a throw would end
            // the lambda before the later calls.
            text = Run.Logged(log => {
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
            });
        } finally {
            AndroidJavaClass.Classes[ConsentClass] = consent;
            AndroidJavaClass.Classes[SchedulerClass] = scheduler;
        }
        // Only this message is matched in full, with its prefix and the reason naming the missing
        // class; the others are matched by fragment.
        Assert.Contains("[AndroidConsentRequester] Failed to obtain Is Located In EU value. Reason: java.lang.ClassNotFoundException: " + ConsentClass, text);
        Assert.Contains("Failed to show the Consent Dialog", text);
        Assert.Contains("Failed to Reset the Consent", text);
        Assert.Contains("[AndroidNotifier] Failed to register for notifications", text);
        Assert.Contains("[AndroidNotifier] Failed to schedule notification", text);
        Assert.Contains("[AndroidNotifier] Failed to cancel scheduled notifications", text);
        // HasConsent still true and an empty schedule show the failed ResetConsent and
        // ScheduleNotification didn't touch the library's state.
        Assert.True(ConsentRequester.HasConsent);
        Assert.Empty(NotificationScheduler.Notifications);
    }

    private static NativeBindings Device(params string[] installed) {
        // Returns the same NativeBindings the game uses, with its installed set replaced by the
        // given package names, so Calls records what the game asks of the device.
        NativeBindings device = MultiplatformManager.Instance.NativeBindings;
        device.InstalledApps.Clear();
        device.InstalledApps.UnionWith(installed);
        return device;
    }

    private static string LastCall(NativeBindings device) {
        // The most recent entry in Calls, read right after the action expected to make it.
        return device.Calls[device.Calls.Count - 1];
    }

    /// <summary>The loading screen scene as the game starts, its promotion panel asking serverUrl when given.</summary>
    private static GameObject LoadingScreenPanel(string serverUrl = null) {
        // Scenes must be registered before LoadScene can find "LoadingScreen" by name.
        Scenes.Register();
        SceneManager.LoadScene("LoadingScreen");
        // serverUrl is set on the promo component before any frame runs, so the component starts
        // with that server.
        if (serverUrl != null) Scenes.Set(GameObject.Find("/LoadingScreen/OtherGame").GetComponent<IXBERO.Promo.QuanoTroGames>(), "serverUrl", serverUrl);
        Run.Frames(1, 0.01f);
        // After one frame the panel still doesn't exist; it appears only once the promotion's data
        // has arrived.
        Assert.Null(GameObject.Find("/LoadingScreen/OtherGame/Panel"));
        // Game time runs slower than the real time the downloads take, so the loading screen stays up meanwhile.
        for (DateTime end = DateTime.UtcNow.AddSeconds(10); GameObject.Find("/LoadingScreen/OtherGame/Panel") == null; Thread.Sleep(5)) {
            Assert.True(DateTime.UtcNow < end, "timed out");
            // Frames of 0.001 s keep game time nearly still while each pass sleeps 5 ms of real
            // time; the loop gives up after 10 s.
            EngineLoop.Frame(0.001f);
        }
        return GameObject.Find("/LoadingScreen/OtherGame/Panel");
    }

    [Fact]
    public void OtherGame_TheFirstGameNotInstalledIsPromotedOnTheLoadingScreen_AndATapOpensItsStorePage() {
        Engine.Reset();
        // Only the farm is installed, so the panel promotes the castle, with the get badge and an
        // icon in full colour.
        NativeBindings device = Device("com.example.farm");
        GameObject panel = LoadingScreenPanel();
        Assert.Equal("More games", panel.GetComponentInChildren<Text>().text);
        RawImage icon = panel.GetComponentInChildren<RawImage>();
        Assert.NotNull(icon.texture);
        Assert.Equal(Color.white, icon.color);
        Assert.Equal("badge_get", panel.GetComponentInChildren<Image>().sprite.name);
        // The tap is sent by message name and shows up as the last recorded bindings call.
        icon.SendMessage("OnIconClicked");
        Assert.Equal("OpenAppInStore(com.example.castle)", LastCall(device));
    }

    [Fact]
    public void OtherGamesPopup_ListsEveryOtherGame_TapOpensTheStore_AndLiftsTheFrameLimitWhileOpen() {
        Engine.Reset();
        NativeBindings device = Device();
        Scenes.BuildMain();
        Run.Frames(1, 0.1f);
        // The main scene runs at 30 frames per second; the popup raises this to 60 while open, and
        // closing drops it back.
        Assert.Equal(30, Application.targetFrameRate);
        PopupManager.Instance.RequestPopup<OtherGamesPopupState>(null);
        // Waits for three items because the list fills from downloads on other threads.
        Run.Until(() => GameObject.Find("/UI/Popups/OtherGamesPopup/Scroll").GetComponentsInChildren<OtherGameItem>().Length == 3);
        Assert.Equal(60, Application.targetFrameRate);
        GameObject scroll = GameObject.Find("/UI/Popups/OtherGamesPopup/Scroll");
        // Labels reading "Get" are filtered out, leaving the three titles in list order.
        Assert.Equal(new[] { "Farm Valley", "Castle Builder", "Harbor Town" }, Array.ConvertAll(scroll.GetComponentsInChildren<UILabel>(), l => l.text).Where(t => t != "Get"));
        Assert.All(scroll.GetComponentsInChildren<UITexture>(), t => Assert.NotNull(t.mainTexture));
        // The second button belongs to Castle Builder, matching the label order.
        scroll.GetComponentsInChildren<UIButton>()[1].SendMessage("OnClick");
        Assert.Equal("OpenAppInStore(com.example.castle)", LastCall(device));

        GameObject.Find("/UI/Popups/OtherGamesPopup/CloseButton").SendMessage("OnClick");
        Run.Frames(2);
        Assert.Equal(30, Application.targetFrameRate);
        // Reopening and running two frames still shows three items, so the list isn't filled a
        // second time.
        PopupManager.Instance.RequestPopup<OtherGamesPopupState>(null);
        Run.Frames(2);
        Assert.Equal(3, scroll.GetComponentsInChildren<OtherGameItem>().Length);
    }

    [Fact]
    public void OtherGame_AllInstalled_TheFirstIsGreyedWithTheInstalledBadge_FromTheDeviceCopyOnceTheServerIsGone() {
        Engine.Reset();
        // Both games are installed, so nothing uninstalled remains to promote and the first game
        // is shown greyed with the installed badge.
        NativeBindings device = Device("com.example.farm", "com.example.castle");
        string url;
        // The server exists only for the first load. After it is disposed, the second load's icon
        // and list have to come from what the first load stored on the device.
        using (GameServer.Server server = new GameServer.Server()) {
            url = server.Url;
            server.AddGame("com.example.farm", "Farm Valley", Encoding.UTF8.GetBytes("farm"));
            server.AddGame("com.example.castle", "Castle Builder", Encoding.UTF8.GetBytes("castle"));
            LoadingScreenPanel(url);
        }
        // Restart keeps the persistent and cache folders but drops in-memory storage and caches,
        // so the stored copy is read back from disk.
        Engine.Restart();
        GameObject panel = LoadingScreenPanel(url);
        RawImage icon = panel.GetComponentInChildren<RawImage>();
        Assert.NotNull(icon.texture);
        Assert.Equal(Color.gray, icon.color);
        Assert.Equal("badge_installed", panel.GetComponentInChildren<Image>().sprite.name);
        icon.SendMessage("OnIconClicked");
        // The tap opens the farm's store page, the first game in the list.
        Assert.Equal("OpenAppInStore(com.example.farm)", LastCall(device));
    }
}
