using System.Globalization;

namespace LanvoRix
{
	/// <summary>
	/// Texts for amounts and times as the screens show them.
	/// </summary>
	public static class Formatter
	{
		/// <summary>An amount with thousands separators, e.g. 1234567 gives "1,234,567".</summary>
		public static string GameCurrency(decimal value, int decimals = 0)
		{
			return value.ToString("N" + decimals, CultureInfo.InvariantCulture);
		}

		/// <summary>The time left in its two largest units, e.g. 93784 seconds give "Ends in 1d 2h".</summary>
		public static string EndsInRemainingTimeShortString(int seconds)
		{
			return string.Format(Localization.Get("ends_in"), Extensions.TimeLeftString(seconds));
		}
	}
}
