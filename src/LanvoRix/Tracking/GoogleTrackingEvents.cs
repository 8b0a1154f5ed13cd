/*
 * Shapes of tracking events for Google Analytics: a game event's Convert fills one of these only
 * when handed an instance of the same type, e.g. ScreenView fills GoogleView.
 */
namespace LanvoRix.Tracking
{
	public class GoogleView : ITrackingEvent
	{
		public string ScreenName;
	}

	public class GoogleEvent : ITrackingEvent
	{
		public string Category;
		public string Action;
		public string Label;
		public long Value;
	}

	public class GoogleTransaction : ITrackingEvent
	{
		public string OrderId;
		public string ProductId;
		public string Name;
		public string Category;
		public double Euros;
	}

	public class GoogleAnalyticsSettings
	{
		public string TrackingId;
	}
}
