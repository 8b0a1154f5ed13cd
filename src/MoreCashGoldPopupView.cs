using LanvoRix;

/// <summary>
/// The missing amount and the green button's offer: a gold price, or the way to the bank.
/// </summary>
public class MoreCashGoldPopupView : PopupBaseView
{
	public UILabel MissingLabel;
	public UIToggleImages MissingCurrencyToggle;
	public UILabel ButtonLabel;
	public UIToggleImages ButtonCurrencyToggle;

	public void Show(Currencies missing, decimal goldCost)
	{
		bool gold = missing.ContainsApproximate("Gold");
		MissingLabel.text = Formatter.GameCurrency(missing.GetValue(gold ? "Gold" : "Cash"));
		MissingCurrencyToggle.Toggle(gold);
		ButtonCurrencyToggle.enabled = goldCost >= 0m;
		ButtonLabel.text = goldCost >= 0m ? Formatter.GameCurrency(goldCost) : Localization.Get("go_to_bank");
	}
}
