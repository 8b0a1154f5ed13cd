using System.Collections.Generic;

namespace LanvoRix.Tracking
{
	/// <summary>
	/// Hands every game event to each tracker it holds.
	/// </summary>
	public class Trackers : Singleton<Trackers>
	{
		private readonly List<ITracker> _trackers = new List<ITracker>();

		public Trackers()
		{
			_trackers.Add(GoogleAnalytics.Instance);
		}

		public void Track(IGameEvent gameEvent)
		{
			foreach (ITracker tracker in _trackers)
			{
				tracker.Track(gameEvent);
			}
		}
	}

	public interface ITracker
	{
		void Track(IGameEvent gameEvent);
	}

	/// <summary>An event in a tracker's own form.</summary>
	public interface ITrackingEvent
	{
	}

	/// <summary>
	/// Something that happened in the game. Convert gives it in the form of the given tracking event's type,
	/// or null when it has none; ConvertToMany gives several, or null.
	/// </summary>
	public interface IGameEvent
	{
		ITrackingEvent Convert(ITrackingEvent target);
		List<ITrackingEvent> ConvertToMany(ITrackingEvent target);
	}

	/// <summary>A screen the player opened; a view for Google Analytics.</summary>
	public class ScreenView : IGameEvent
	{
		private readonly string _screenName;

		public ScreenView(string screenName)
		{
			_screenName = screenName;
		}

		public ITrackingEvent Convert(ITrackingEvent target)
		{
			return target is GoogleView ? new GoogleView { ScreenName = _screenName } : null;
		}

		public List<ITrackingEvent> ConvertToMany(ITrackingEvent target)
		{
			return null;
		}
	}

	/// <summary>Gold the player spent, on what and where; an event for Google Analytics.</summary>
	public class MinGold : IGameEvent
	{
		private readonly string _action;
		private readonly int _gold;
		private readonly string _label;

		public MinGold(string action, int gold, string label)
		{
			_action = action;
			_gold = gold;
			_label = label;
		}

		public ITrackingEvent Convert(ITrackingEvent target)
		{
			return target is GoogleEvent ? new GoogleEvent { Category = "MinGold", Action = _action, Label = _label, Value = _gold } : null;
		}

		public List<ITrackingEvent> ConvertToMany(ITrackingEvent target)
		{
			return null;
		}
	}
}
