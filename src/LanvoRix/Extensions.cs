using System;

namespace LanvoRix {
	public static class Extensions {
		/// <summary>
		/// Seconds as the two largest units, e.g. "1d 12h", "2h 0m", "5m 3s", "42s"; negative counts as 0.
		/// </summary>
		public static string TimeLeftString(double seconds) {
			TimeSpan t = TimeSpan.FromSeconds(Math.Max(0.0, Math.Floor(seconds)));
			if (t.Days > 0) {
				return string.Format("{0}d {1}h", t.Days, t.Hours);
			}
			if (t.Hours > 0) {
				return string.Format("{0}h {1}m", t.Hours, t.Minutes);
			}
			if (t.Minutes > 0) {
				return string.Format("{0}m {1}s", t.Minutes, t.Seconds);
			}
			return string.Format("{0}s", t.Seconds);
		}
	}
}
