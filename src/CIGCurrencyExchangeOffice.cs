using System;

/// <summary>
/// Exchange of gold for cash.
/// </summary>
public static class CIGCurrencyExchangeOffice
{
	/// <summary>One offer: pay GoldCost gold, receive CashReward cash.</summary>
	[Serializable]
	public class ExchangeDeal
	{
		public decimal GoldCost;
		public decimal CashReward;

		public ExchangeDeal(decimal goldCost, decimal cashReward)
		{
			GoldCost = goldCost;
			CashReward = cashReward;
		}
	}
}
