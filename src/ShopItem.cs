/*
 * Fills one shop grid cell from an object that may be null, a building, a store product or a
 * ShopItemInfo, enabling or disabling its labels, sprites and buttons to suit. Awake must run
 * before Init: it caches the GameObject, records the Icon2D size as the area icons are fitted
 * into, and creates the greyscale material for locked buildings, which OnDestroy releases. A click
 * is forwarded, with this cell, to the callback given to Init.
 */
using IXBERO.Core;
using System;
using LanvoRix;
using UnityEngine;
using LanvoRix.Tracking;

public class ShopItem : MonoBehaviour {
    /// <summary>
    /// Extra scale applied to store product icons after they are fitted into the original area, so
    /// they end up 1.5 times that fitted size.
    /// </summary>
    private const float IAPIconScale = 1.5f;

    public UILabel Title;
    public UILabel _iapPrice;
    public UILabel Price;
    public UI2DSprite Icon2D;
    public UISprite Icon;
    public UIToggleImages CashGoldToggle;
    public UISprite Lock;
    public UIButton Button;
    public UISprite SaleBanner;
    public UILabel OldPriceLabel;
    public UISprite StrikeSprite;
    public UIButton ImgButton;
    /// <summary>
    /// The object last passed to Init, so click handlers can read what this cell shows.
    /// </summary>
    public object Item;

    private Action<ShopItem> onClick;


    /// <summary>
    /// Icon2D's size at Awake. Every icon is fitted against this rather than against its current
    /// size, so resizing for one item does not carry over into the next fit.
    /// </summary>
    private Rect originalIconArea;
    private Material greyMaterial;
    public GameObject CachedGO { get; private set; }

    /// <summary>
    /// Describes a custom entry by title, sprite name and price text; InitWithInfo hides any part
    /// whose string is null or empty.
    /// </summary>
    public class ShopItemInfo {
        public string Title;
        public string Icon;
        public string Price;
        public Action Action;

        public ShopItemInfo(string title, string icon, string price, Action action) {
            this.Title = title;
            this.Icon = icon;
            this.Price = price;
            this.Action = action;
        }
    }

    private void Awake()
    {
        CachedGO = gameObject;
        originalIconArea = new Rect(0, 0, Icon2D.width, Icon2D.height);
        greyMaterial = new Material(Shader.Find("Unlit/Transparent Greyscale (SoftClip)"));
    }

    private void OnDestroy()
    {
        Destroy(greyMaterial);
    }

    #region Init
    // ReSharper disable once OptionalParameterHierarchyMismatch
    public void Init(object item, Action<ShopItem> clickCallback)
    {
        Item = item;
        onClick = clickCallback;
        // Types are checked in this order; an object of any other type sets Item and the callback
        // but leaves the visuals unchanged.
        if (object.ReferenceEquals(item, null)) {
            InitWithNull();
        } else if (item is CIGBuilding) {
            InitWithBuilding((CIGBuilding)item);
        } else if (item is CIG.VCISStoreProduct) {
            InitWithStoreProduct((CIG.VCISStoreProduct)item);
        } else if (item is ShopItemInfo) {
            InitWithInfo((ShopItemInfo)item);
        }
    }

    public void OnClicked()
    {
        if (onClick != null) {
            onClick.Invoke(this);
        }
    }

    #endregion

    #region private initialisation

    private void InitWithNull()
    {
        // Hides every part and disables both buttons, leaving an empty slot.
        gameObject.GetComponent<UISprite>().enabled = false;
        Title.enabled = false;
        _iapPrice.enabled = false;
        Price.enabled = false;
        Icon2D.enabled = false;
        Icon.enabled = false;
        SaleBanner.enabled = false;
        OldPriceLabel.enabled = false;
        StrikeSprite.enabled = false;
        CashGoldToggle.enabled = false;
        Lock.enabled = false;
        Button.enabled = false;
        ImgButton.isEnabled = false;
    }

    private void InitWithBuilding(CIGBuilding building)
    {
        var currency = Currencies.Zero;
        bool showLock = false;
        Title.text = Localization.Get(building.LocalizationKey);

        // A locked building greys its icon, hides the cash/gold toggle, disables its buttons and
        // shows its unlock level instead of a price.
        showLock = !building.IsUnlocked;
        currency = building.PurchasePrice;

        gameObject.GetComponent<UISprite>().enabled = true;
        Title.enabled = true;
        _iapPrice.enabled = false;
        Price.enabled = true;
        Icon2D.enabled = true;
        Icon.enabled = false;
        Lock.enabled = showLock;
        CashGoldToggle.enabled = !showLock;
        Button.enabled = !showLock;
        ImgButton.isEnabled = !showLock;
        Icon.enabled = false;
        SaleBanner.enabled = false;
        OldPriceLabel.enabled = false;
        StrikeSprite.enabled = false;

        // The material is reset first so that a reused cell does not keep the grey material from a
        // locked building.
        Icon2D.material = null;
        Icon2D.sprite2D = building.Prefab.GetComponent<SpriteRenderer>().sprite;
        var sc = CIGUtilities.ScaleSprite(originalIconArea, Icon2D.sprite2D);
        Icon2D.width = (int)sc.width;
        Icon2D.height = (int)sc.height;
        Icon2D.depth = 25;
        if (showLock) {
            Icon2D.material = greyMaterial;
        }
        // Any price without gold counts as cash. For example, a locked building with unlockLevel
        // 12 shows the localized level word followed by 12, while an unlocked gold building shows
        // its gold value with the toggle set to gold.
        bool usingCash = !currency.ContainsApproximate("Gold");
        CashGoldToggle.Toggle(usingCash);
        Price.text = showLock ? string.Format("{0} {1}", Localization.Get("level"), building.unlockLevel) : Formatter.GameCurrency(usingCash ? currency.GetValue("Cash") : currency.GetValue("Gold"));
    }

    private void InitWithStoreProduct(CIG.VCISStoreProduct product)
    {
        var currency = product.Currencies;
        var isOnSale = product.IsSale;
        var currencyValue = 0.0m;
        var imageName = "";
        var imageNumber = 0;
        if (currency.ContainsApproximate("Cash")) {
            currencyValue = currency.GetValue("Cash");
            imageName = "cash_pack";
            // Products on sale are banded by half their amount. For example, 6,000,000 cash on
            // sale counts as 3,000,000, which is at least 2,000,000 but under 5,000,000, so it
            // gets band 2.
            var adjustedCurrencyValue = isOnSale ? currencyValue / 2.0m : currencyValue;
            if (adjustedCurrencyValue < 2000000.0m) {
                imageNumber = 1;
            } else if (adjustedCurrencyValue < 5000000.0m) {
                imageNumber = 2;
            } else if (adjustedCurrencyValue < 10000000.0m) {
                imageNumber = 3;
            } else if (adjustedCurrencyValue < 25000000.0m) {
                imageNumber = 4;
            } else {
                imageNumber = 5;
            }
        } else if (currency.ContainsApproximate("Gold")) {
            currencyValue = currency.GetValue("Gold");
            imageName = "gold_pack";
            var adjustedCurrencyValue = isOnSale ? currencyValue / 2.0m : currencyValue;
            // Gold uses the same banding with smaller limits: for example, 120 gold not on sale is
            // under 250 but not under 100, so it gets band 3.
            if (adjustedCurrencyValue < 50.0m) {
                imageNumber = 1;
            } else if (adjustedCurrencyValue < 100.0m) {
                imageNumber = 2;
            } else if (adjustedCurrencyValue < 250.0m) {
                imageNumber = 3;
            } else if (adjustedCurrencyValue < 750.0m) {
                imageNumber = 4;
            } else {
                imageNumber = 5;
            }
        }

        // A product with neither cash nor gold keeps a value of 0 and an empty image name.
        gameObject.GetComponent<UISprite>().enabled = true;
        Title.enabled = true;
        Title.text = Formatter.GameCurrency(currencyValue, 0);
        Price.enabled = false;
        _iapPrice.enabled = true;
        _iapPrice.text = product.FormattedPrice;
        Lock.enabled = false;
        CashGoldToggle.enabled = false;
        Button.enabled = true;
        ImgButton.isEnabled = true;
        Icon2D.enabled = false;
        Icon.enabled = true;
        // The sprite name joins the pack name and band, such as gold_pack3; MakePixelPerfect sets
        // the native size before the icon is fitted to the original area and scaled by
        // IAPIconScale.
        Icon.spriteName = string.Format("{0}{1}", imageName, imageNumber);
        Icon.MakePixelPerfect();
        var iconArea = CIGUtilities.KeepRectInsideBoundsWhileKeepingAspectRatio(originalIconArea, new Rect(0, 0, Icon.width, Icon.height));
        Icon.width = Mathf.RoundToInt(iconArea.width * IAPIconScale);
        Icon.height = Mathf.RoundToInt(iconArea.height * IAPIconScale);

        SaleBanner.enabled = isOnSale;
        OldPriceLabel.enabled = isOnSale;
        StrikeSprite.enabled = isOnSale;
        if (isOnSale) {
            // The struck-out old price shows half the product amount, and the strike sprite is
            // sized to cover that label.
            OldPriceLabel.text = Formatter.GameCurrency(currencyValue / 2.0m, 0);
            StrikeSprite.width = OldPriceLabel.width;
            StrikeSprite.height = OldPriceLabel.height;
        }
    }

    private void InitWithInfo(ShopItemInfo info)
    {
        gameObject.GetComponent<UISprite> ().enabled = true;
        Icon2D.enabled = false;

        SaleBanner.enabled = false;
        OldPriceLabel.enabled = false;
        StrikeSprite.enabled = false;
        CashGoldToggle.enabled = false;
        Lock.enabled = false;
        Button.enabled = true;
        ImgButton.isEnabled = true;

        if (String.IsNullOrEmpty (info.Title)) {
            Title.enabled = false;
        } else {
            Title.enabled = true;
            Title.text = info.Title;
        }
        if (String.IsNullOrEmpty (info.Icon)) {
            Icon.enabled = false;
        } else {
            Icon.enabled = true;
            Icon.spriteName = info.Icon;
            Icon.MakePixelPerfect ();
            var iconArea = CIGUtilities.KeepRectInsideBoundsWhileKeepingAspectRatio (originalIconArea, new Rect (0, 0, Icon.width, Icon.height));
            // Unlike store product icons, these are fitted without the extra IAPIconScale.
            Icon.width = Mathf.RoundToInt (iconArea.width);
            Icon.height = Mathf.RoundToInt (iconArea.height);
        }
        // With no price text, neither price label is shown.
        if (String.IsNullOrEmpty (info.Price)) {
            Price.enabled = false;
            _iapPrice.enabled = false;
        } else {
            Price.enabled = false;
            _iapPrice.enabled = true;
            _iapPrice.text = info.Price;
        }
    }

    #endregion
}
