// Stands in for the device's native bindings (analytics, rating, spinner): keeps each call it is given in
// Calls (oldest first) and logs it.
using System.Collections.Generic;
using UnityEngine;

public class NativeBindings
{
	public readonly List<string> Calls = new List<string>();

	public void RateThisApp(string appId, string title, string message)
	{
		Keep("RateThisApp", appId, title, message);
	}

	public void ShowSpinner()
	{
		Keep("ShowSpinner");
	}

	public void HideSpinner()
	{
		Keep("HideSpinner");
	}

	public void GoogleAnalyticsInitialize(string trackingId)
	{
		Keep("GoogleAnalyticsInitialize", trackingId);
	}

	public void GoogleAnalyticsSendView(string screenName)
	{
		Keep("GoogleAnalyticsSendView", screenName);
	}

	public void GoogleAnalyticsSendEvent(string category, string action, string label, long value)
	{
		Keep("GoogleAnalyticsSendEvent", category, action, label, value);
	}

	public void GoogleAnalyticsSendPurchase(string orderId, string productId, string name, string category, double euros)
	{
		Keep("GoogleAnalyticsSendPurchase", orderId, productId, name, category, euros);
	}

	private void Keep(string call, params object[] args)
	{
		string line = call + "(" + string.Join(", ", args) + ")";
		Calls.Add(line);
		Debug.Log("[native] " + line);
	}
}
