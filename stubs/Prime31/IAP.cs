// Stand-in for the Prime31 in-app billing plug-in (IAP, IAPProduct). The store's catalogue is what the host or a test
// lists with AddProduct; every purchase is answered unpaid unless a test's own call (AcceptNextPayment) pays it.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

public class IAPProduct {
    public string productId;
    /// <summary>The price as the store shows it, e.g. "€ 1,99".</summary>
    public string price;
}

public static class IAP {
    private static readonly Dictionary<string, string> _prices = new Dictionary<string, string>();
    private static string _publicKey;
    private static bool _payNext;

    /// <summary>The store console: offer productId at formattedPrice.</summary>
    public static void AddProduct(string productId, string formattedPrice) {
        _prices[productId] = formattedPrice;
    }

    /// <summary>A test's own call: the next purchase is paid.</summary>
    public static void AcceptNextPayment() {
        _payNext = true;
    }

    public static void init(string androidPublicKey) {
        _publicKey = androidPublicKey;
    }

    /// <summary>Answers the listed products among the skus asked; unknown ones are left out.</summary>
    public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler) {
        List<IAPProduct> products = new List<IAPProduct>();
        foreach (string sku in androidSkus ?? new string[0]) {
            string price;
            if (_publicKey != null && _prices.TryGetValue(sku, out price)) products.Add(new IAPProduct { productId = sku, price = price });
        }
        completionHandler(products);
    }

    /// <summary>Answers (paid, purchase data or error, signature).</summary>
    public static void purchaseConsumableProduct(string productId, Action<bool, string, string> completionHandler) {
        if (_publicKey == null || !_prices.ContainsKey(productId)) {
            completionHandler(false, "Item unavailable: " + productId, null);
        } else if (!_payNext) {
            completionHandler(false, "Payment declined", null);
        } else {
            _payNext = false;
            string data = string.Format("{{\"orderId\":\"GPA.{0}\",\"productId\":\"{1}\"}}", Guid.NewGuid().ToString("N"), productId);
            byte[] signature = HMACSHA256.HashData(Encoding.UTF8.GetBytes(_publicKey), Encoding.UTF8.GetBytes(data));
            completionHandler(true, data, Convert.ToBase64String(signature));
        }
    }
}
