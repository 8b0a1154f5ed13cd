/*
 * Forwards game events to Google Analytics through the native bindings. The tracking id is sent
 * once, when the singleton is constructed. Each tracked event is then asked to convert into a
 * view, a single event, a transaction and a list of events, and each result that is not null is
 * sent.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LanvoRix.Tracking
{
	public sealed class GoogleAnalytics : Singleton<GoogleAnalytics>, ITracker
	{
		private GoogleAnalyticsSettings _settings;
		
		public GoogleAnalytics ()
		{
			_settings = SettingsObject<GoogleAnalyticsSettings>.Instance;
			
			Init();
		}
		
		public void Track (IGameEvent gameEvent)
		{
			// Each conversion runs twice, once to test for null and once more for the value
			// actually sent.
			if (gameEvent.Convert(new GoogleView()) != null)
			{
				SendView((GoogleView)gameEvent.Convert(new GoogleView()));
			}
			
			if (gameEvent.Convert(new GoogleEvent()) != null)
			{
				SendEvent((GoogleEvent)gameEvent.Convert(new GoogleEvent()));
			}
			
			if (gameEvent.Convert(new GoogleTransaction()) != null)
			{
				SendPurchase((GoogleTransaction)gameEvent.Convert(new GoogleTransaction()));
			}
			
			if (gameEvent.ConvertToMany(new GoogleEvent()) != null)
			{
				List<ITrackingEvent> events = gameEvent.ConvertToMany(new GoogleEvent());

				foreach(ITrackingEvent ge in events)
				{
					SendEvent((GoogleEvent)ge);
				}
			}
		}
		
		private void Init ()
		{
			Singleton<MultiplatformManager>.Instance.NativeBindings.GoogleAnalyticsInitialize(_settings.TrackingId);
		}
		
		private void SendView (GoogleView ge)
		{
			Singleton<MultiplatformManager>.Instance.NativeBindings.GoogleAnalyticsSendView(ge.ScreenName);
		}
		
		private void SendEvent (GoogleEvent ge)
		{
			Singleton<MultiplatformManager>.Instance.NativeBindings.GoogleAnalyticsSendEvent(ge.Category, ge.Action, ge.Label, ge.Value);
		}
		
		private void SendPurchase (GoogleTransaction ge)
		{
			Singleton<MultiplatformManager>.Instance.NativeBindings.GoogleAnalyticsSendPurchase(ge.OrderId, ge.ProductId, ge.Name, ge.Category, ge.Euros);
		}
		

		
	}
}
