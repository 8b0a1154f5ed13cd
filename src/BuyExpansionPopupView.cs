using LanvoRix;
using UnityEngine;

/// <summary>
/// An expansion block's price in cash and in gold, each with its buy button (a ButtonWithParameter
/// named after its currency).
/// </summary>
public class BuyExpansionPopupView : PopupBaseView
{
	public UILabel CashPriceLabel;
	public UILabel GoldPriceLabel;

	public void SetPrice(Currencies price)
	{
		CashPriceLabel.text = Formatter.GameCurrency(price.GetValue("Cash"));
		GoldPriceLabel.text = Formatter.GameCurrency(price.GetValue("Gold"));
	}

	private void OnBuyWithClicked(GameObject button)
	{
		((BuyExpansionPopupState)State).BuyWith(button.name);
	}
}
