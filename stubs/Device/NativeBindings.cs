// Stand-in for the device's native bindings (analytics, rating, spinner, installed apps, store pages): keeps each
// call it is given in Calls (oldest first) and logs it; the installed apps are those put in InstalledApps.
using System.Collections.Generic;
using UnityEngine;

public class NativeBindings {
    public readonly List<string> Calls = new List<string>();

    public void RateThisApp(string appId, string title, string message) {
        Keep("RateThisApp", appId, title, message);
    }

    public void ShowSpinner() {
        Keep("ShowSpinner");
    }

    public void HideSpinner() {
        Keep("HideSpinner");
    }

    public void GoogleAnalyticsInitialize(string trackingId) {
        Keep("GoogleAnalyticsInitialize", trackingId);
    }

    public void GoogleAnalyticsSendView(string screenName) {
        Keep("GoogleAnalyticsSendView", screenName);
    }

    public void GoogleAnalyticsSendEvent(string category, string action, string label, long value) {
        Keep("GoogleAnalyticsSendEvent", category, action, label, value);
    }

    public void GoogleAnalyticsSendPurchase(string orderId, string productId, string name, string category, double euros) {
        Keep("GoogleAnalyticsSendPurchase", orderId, productId, name, category, euros);
    }

    /// <summary>The ids of the apps installed on the device; the test or the host installs them.</summary>
    public readonly HashSet<string> InstalledApps = new HashSet<string>();

    public bool IsAppInstalled(string appId) {
        return InstalledApps.Contains(appId);
    }

    public void OpenAppInStore(string appId) {
        Keep("OpenAppInStore", appId);
    }

    private void Keep(string call, params object[] args) {
        string line = call + "(" + string.Join(", ", args) + ")";
        Calls.Add(line);
        Debug.Log("[native] " + line);
    }
}
