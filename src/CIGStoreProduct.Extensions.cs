/// <summary>
/// Read a store product's optional "Currencies" and "Sale" values, falling back to Currencies.Zero
/// and false when the value is null.
/// </summary>
public static class CIGStoreProductExtensions
{
	public static LanvoRix.Currencies GetCurrencies( this LanvoRix.StoreProduct product )
	{
		LanvoRix.Currencies currencies = (LanvoRix.Currencies) product.GetValue( "Currencies" );
		if ( ReferenceEquals( currencies, null ) )
		{
			currencies = LanvoRix.Currencies.Zero;
		}
		
		return currencies;
	}

	
	public static bool IsSale( this LanvoRix.StoreProduct product )
	{
		object obj = product.GetValue( "Sale" );
		if ( obj == null )
		{
			return false;
		}
		
		return (bool) obj;
	}
}
