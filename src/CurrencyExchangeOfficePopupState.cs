/// <summary>
/// Popup state that passes exchange deals to its view, which must be a
/// CurrencyExchangeOfficePopupView.
/// </summary>
public class CurrencyExchangeOfficePopupState : PopupBaseState
{
    public CurrencyExchangeOfficePopupState()
    {
    }

    public void LoadDeals(CIGCurrencyExchangeOffice.ExchangeDeal[] deals)
    {
        ((CurrencyExchangeOfficePopupView)View).DisplayDeals(deals);
    }
}
