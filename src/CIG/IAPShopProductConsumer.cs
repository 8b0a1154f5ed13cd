/*
 * Pays out the in-game currencies of a purchased store product and reports success through its
 * return value. Shop, sale and pack products all add the product's Currencies to the game state,
 * but only while the game state is available; otherwise, or for any other category, it returns
 * false and grants nothing. FireProductConsumedEvent only notifies subscribers, and ConsumeProduct
 * never raises it itself.
 */
using IXBERO.Core;
using CIG;
using UnityEngine;
using LanvoRix;

namespace CIG
{
public class IAPShopProductConsumer : IProductConsumer
{
    public delegate void ProductConsumedEventHandler(VCISStoreProduct product);
    public event ProductConsumedEventHandler ProductConsumedEvent;

    public bool ConsumeProduct(VCISStoreProduct product)
    {
        switch (product.Category)
        {
            case CIGEnums.StoreProductCategory.Shop:
            case CIGEnums.StoreProductCategory.ShopSale:
            {
                // When the game state is unavailable, nothing is granted and the false result is
                // left for the caller to handle.
                if (CIGGameState.IsAvailable)
                {
                    CIGGameState.Instance.GiveCurrencies(product.Currencies);
                }
                else
                {
                    return false;
                }
                break;
            }
            case CIGEnums.StoreProductCategory.Packs:
            {
                if (CIGGameState.IsAvailable)
                {
                    CIGGameState.Instance.GiveCurrencies(product.Currencies);
                }
                else
                {
                    return false;
                }
                break;
            }
            // Any category not listed above, including Unknown, is logged and reported as not
            // consumed.
            default:
            {
                Debug.LogErrorFormat("Missing product consumer for product category '{0}'", product.Category);
                return false;
            }
        }
        
        return true;
    }
    
    public void FireProductConsumedEvent(VCISStoreProduct product)
    {
        // An event with no subscribers is null, so invoking it unchecked would throw.
        if (ProductConsumedEvent != null)
        {
            ProductConsumedEvent(product);
        }
    }
}

}
