using System;
using System.Collections.Generic;
using IXBERO.Core;
using LanvoRix;
using UnityEngine;

namespace CIG
{

/// <summary>
/// Connects the store's products to the store plug-in: asks it for their prices each time the
/// store has loaded, and buys them. A paid purchase is queued for verification with the server and
/// consumed at once.
/// </summary>
public class PurchaseHandler : MonoBehaviour
{
    [Serializable]
    private class PurchaseReceipt
    {
        public string orderId;
    }

    [SerializeField] private string _androidPublicKey;

    private IAPStore<VCISStoreProduct> _store;

    public void Init(IAPStore<VCISStoreProduct> store)
    {
        _store = store;
        MultiIAP.Instance.init(_androidPublicKey);
        _store.InitializedEvent += OnStoreInitialized;
    }

    private void OnDestroy()
    {
        if (_store != null)
        {
            _store.InitializedEvent -= OnStoreInitialized;
        }
    }

    private void OnStoreInitialized()
    {
        string[] ids = _store.Products.ConvertAll(p => p.Identifier).ToArray();
        MultiIAP.Instance.requestProductData(ids, ids, products =>
        {
            foreach (IAPProduct product in products)
            {
                _store.SetFormattedPrice(product.productId, product.price);
            }
        });
    }

    public void BuyProduct(VCISStoreProduct product)
    {
        MultiIAP.Instance.purchaseConsumableProduct(product.Identifier, (success, purchaseData, signature) =>
        {
            if (success)
            {
                var receipt = JsonUtility.FromJson<PurchaseReceipt>(purchaseData);
                SingletonMonobehaviour<CIGPurchaseVerificationManager>.Instance.AddPurchase(product.Identifier, receipt.orderId, purchaseData, signature);
                var consumer = SingletonMonobehaviour<CIGStoreManager>.Instance.IAPShopProductConsumer;
                if (consumer.ConsumeProduct(product))
                {
                    consumer.FireProductConsumedEvent(product);
                }
            }
            else
            {
                Debug.LogWarningFormat("Purchase of {0} failed: {1}", product.Identifier, purchaseData);
            }
        });
    }
}

}
