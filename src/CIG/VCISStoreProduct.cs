/*
 * Wraps a store product and derives game data from its string CustomProperties: the currencies
 * granted, a bonus value, a game category, a game product name and two integers, From and To. Both
 * constructors and Update run Init after the base class has applied the properties, so these
 * values are rebuilt from the current properties each time. Missing or unparsable entries fall
 * back to zero, an empty string or Unknown rather than throwing. Sorting uses the base comparison
 * first and breaks ties by whether the product carries Gold.
 */
using System;
using System.Collections.Generic;
using IXBERO.Core;
using CIG;
using UnityEngine;
using LanvoRix;

namespace CIG
{

public class VCISStoreProduct : StoreProduct, IComparable<VCISStoreProduct>
{
    #region Private members

    private const string GoldValueKey = "diamonds_value";
    private const string CashValueKey = "cash_value";
    private const string XPValueKey = "experience_value";
    private const string BonusValueKey = "bonus_value";

    private const string GameCategoryKey = "category";
    private const string FromKey = "from";
    private const string ToKey = "to";
    private const string GameProductNameKey = "game_product_name";

    /// <summary>
    /// Maps the raw "category" property to the game enum. Lookups use the dictionary's default
    /// case-sensitive string comparison, so "Shop" would not match "shop" and would become Unknown.
    /// </summary>
    private static readonly Dictionary<string, CIGEnums.StoreProductCategory> GameCategoryMapping = 
        new Dictionary<string, CIGEnums.StoreProductCategory>
        {
            {"shop", CIGEnums.StoreProductCategory.Shop},
            {"shopSale", CIGEnums.StoreProductCategory.ShopSale},
            {"pack", CIGEnums.StoreProductCategory.Packs}
        };

    #endregion

    public VCISStoreProduct(StoreProduct product) : base(product)
    {
        Init();
    }

    public VCISStoreProduct(Dictionary<string, object> properties) : base(properties)
    {
        Init();
    }

    public override void Update(Dictionary<string, object> props)
    {
        base.Update(props);
        // Init must run after base.Update so the derived values reflect the new properties rather
        // than the old ones.
        Init();
    }

    #region Public members

    public CIGEnums.StoreProductCategory Category { get; private set; }
    public string GameProductName { get; private set; }
    public int From { get; private set; }
    public int To { get; private set; }
    public Currencies Currencies { get; private set; }
    public decimal BonusValue { get; private set; }

    public bool IsShopProduct
    {
        // Sale products count as shop products too, so IsSale implies IsShopProduct.
        get { return Category == CIGEnums.StoreProductCategory.Shop || Category == CIGEnums.StoreProductCategory.ShopSale; }
    }

    public bool IsSale
    {
        get { return Category == CIGEnums.StoreProductCategory.ShopSale; }
    }

    #endregion

    public int CompareTo(VCISStoreProduct other)
    {
        // On a tie, the product for which ContainsApproximate("Gold") is false sorts first,
        // because false compares lower than true.
        int ret = base.CompareTo(other);
        if (ret == 0)
            ret = (this.Currencies.ContainsApproximate("Gold")).CompareTo(other.Currencies.ContainsApproximate("Gold"));
        return ret;
    }

    #region Private methods

    private void Init()
    {
        // Currencies is recreated on every call, so repeated Updates replace the amounts instead
        // of adding to them.
        Currencies = new Currencies();

        string value;
        long longValue;

        // Each of the three currency keys is parsed as a long and skipped if unparsable; for
        // example, diamonds_value "500" with cash_value "abc" yields only 500 Gold.
        if (CustomProperties.TryGetValue(GoldValueKey, out value))
        {
            if (long.TryParse(value, out longValue))
            {
                Currencies += new Currencies("Gold", longValue);
            }
        }
        if (CustomProperties.TryGetValue(CashValueKey, out value))
        {
            if (long.TryParse(value, out longValue))
            {
                Currencies += new Currencies("Cash", longValue);
            }
        }
        if (CustomProperties.TryGetValue(XPValueKey, out value))
        {
            if (long.TryParse(value, out longValue))
            {
                Currencies += new Currencies("XP", longValue);
            }
        }

        decimal decimalValue;
        // A missing or non-numeric bonus resets BonusValue to 0, so a stale value from an earlier
        // Update does not survive.
        if (CustomProperties.TryGetValue(BonusValueKey, out value) && decimal.TryParse(value, out decimalValue))
        {
            BonusValue = decimalValue;
        }
        else
            BonusValue = 0;

        // A missing category becomes Unknown silently, while a present but unmapped one also
        // becomes Unknown and logs an error naming the product.
        if (CustomProperties.TryGetValue(GameCategoryKey, out value))
        {
            CIGEnums.StoreProductCategory category;
            if (GameCategoryMapping.TryGetValue(value, out category))
            {
                Category = category;
            }
            else
            {
                Category = CIGEnums.StoreProductCategory.Unknown;
                Debug.LogErrorFormat("Missing mapping of GameCategory '{0}' for StoreProduct '{1}'", value, Identifier);
            }
        }
        else
            Category = CIGEnums.StoreProductCategory.Unknown;

        int intValue;

        if (CustomProperties.TryGetValue(GameProductNameKey, out value))
        {
            GameProductName = value;
        }
        else
            GameProductName = string.Empty;

        // From and To each default to 0 when absent or not a valid int.
        if (CustomProperties.TryGetValue(FromKey, out value) && int.TryParse(value, out intValue))
        {
            this.From = intValue;
        }
        else
            this.From = 0;

        if (CustomProperties.TryGetValue(ToKey, out value) && int.TryParse(value, out intValue))
        {
            this.To = intValue;
        }
        else
            this.To = 0;
    }

    #endregion
}

}
