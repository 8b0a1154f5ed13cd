/*
 * Holds one Google conversion record: a conversion id, a label, a value string, and whether it may
 * be reported repeatedly. Factories build a repeatable purchase conversion and a one-off download
 * conversion.
 */
namespace LanvoRix.Tracking
{
	public class GoogleConversion : ITrackingEvent
	{
		// Properties
		
		public string ConversionId
		{
			get;
			protected set;
		}
		
		public string Label
		{
			get;
			protected set;
		}
		
		public string Value
		{
			get;
			protected set;
		}
		
		public bool IsRepeatable
		{
			get;
			protected set;
		}
		
		public static bool IsAvailableOnPlatform
		{
			get
			{
				return true;
			}
		}
		
		public static GoogleConversion PurchaseConversion(double euroValue)
		{
			// The value reported is 70 percent of the euro amount, so 10 euros reports roughly 7.
			return new GoogleConversion("YOUR_PURCHASE_CONVERSION_ID", "YOUR_PURCHASE_CONVERSION_LABEL",(0.7 * euroValue).ToString(System.Globalization.CultureInfo.InvariantCulture), true);
		}
		
		public static GoogleConversion DownloadConversion()
		{
			return new GoogleConversion("YOUR_DOWNLOAD_CONVERSION_ID", "YOUR_DOWNLOAD_CONVERSION_LABEL","1", false);
		}

		public GoogleConversion (string conversionId, string label, string value, bool isRepeatable)
		{
			ConversionId = conversionId;
			Label = label;
			Value = value;
			IsRepeatable = isRepeatable;
		}
		
		public GoogleConversion ()
		{
		}

	}
}
