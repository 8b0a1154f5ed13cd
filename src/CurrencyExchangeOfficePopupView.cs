using LanvoRix;

/// <summary>
/// Shows one deal per cell; cells without a deal are hidden.
/// </summary>
public class CurrencyExchangeOfficePopupView : PopupBaseView
{
	public UILabel[] CashLabels;
	public UILabel[] GoldLabels;

	public void DisplayDeals(CIGCurrencyExchangeOffice.ExchangeDeal[] deals)
	{
		for (int i = 0; i < CashLabels.Length; i++)
		{
			bool used = i < deals.Length;
			NGUITools.SetActive(CashLabels[i].transform.parent.gameObject, used);
			if (used)
			{
				CashLabels[i].text = Formatter.GameCurrency(deals[i].CashReward);
				GoldLabels[i].text = Formatter.GameCurrency(deals[i].GoldCost);
			}
		}
	}
}
