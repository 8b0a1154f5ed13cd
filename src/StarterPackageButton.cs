/*
 * Fills a starter package button with a store product's formatted price and the amount of the
 * named currency it gives, and hides the button when the product is null. OnLocalize reruns Init
 * with the stored product and currency so that the texts are rebuilt.
 */
using LanvoRix;
using UnityEngine;
using CIG;

public class StarterPackageButton : MonoBehaviour {
    [SerializeField]
    private UILabel _priceLabel;

    [SerializeField]
    private UILabel _valueLabel;

    [SerializeField]
    private UILabel _xpLabel;

    private VCISStoreProduct _data;
    private string _currencyString;

    public void Init(VCISStoreProduct data, string currencyString) {
        if (data != null) {
            _data = data;
            _currencyString = currencyString;
            _priceLabel.text = data.FormattedPrice;
            _valueLabel.text = Formatter.GameCurrency(data.Currencies.GetValue(currencyString));
            _xpLabel.text = string.Format(Localization.Get("plus_x_xp_exclamation"), string.Empty);
        } else {
            gameObject.SetActive(false);
        }
    }

    void OnLocalize() {
        Init(_data, _currencyString);
    }
}
