/*
 * Reports a purchase conversion to the native AdWords binding whenever a tracked event converts to
 * an AdWordsConversion. The euro value is formatted with the invariant culture, so the decimal
 * separator is a dot.
 */
using System;

namespace LanvoRix.Tracking
{
	public class AdWords : Singleton<AdWords>, ITracker
	{
		public static readonly string adWordsPurchaseConversionId = "YOUR_ADWORDS_CONVERSION_ID";
		public static readonly string adWordsPurchaseLabel = "YOUR_ADWORDS_CONVERSION_LABEL";
		public AdWords ()
		{
	
		}

		public void Track(IGameEvent gameEvent)
		{
			AdWordsConversion conv = gameEvent.Convert(new AdWordsConversion()) as AdWordsConversion;
			if(conv != null)
			{
				Singleton<GameInterface>.Instance.GetNativeBindings().AdWordsReportConversion(adWordsPurchaseConversionId, adWordsPurchaseLabel, conv.EuroValue.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
			}
		}
		

	}
}
