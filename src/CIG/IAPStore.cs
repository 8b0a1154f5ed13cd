using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using LanvoRix;
using UnityEngine;

namespace CIG
{

public enum IAPStoreError
{
    None,
    ConnectionError,
    InvalidProductList
}

/// <summary>
/// The products the web service lists, built by the given factory. InitializedEvent is raised
/// after every load that succeeds; a failed load sets LoadingError and is retried.
/// </summary>
public class IAPStore<T> where T : StoreProduct
{
    private const float RetrySeconds = 60f;

    private readonly CIGWebService _webService;
    private readonly Func<Dictionary<string, object>, T> _factory;
    private readonly Dictionary<string, Dictionary<string, object>> _properties = new Dictionary<string, Dictionary<string, object>>();
    private bool _loading;

    public event Action InitializedEvent;

    public IAPStore(CIGWebService webService, Func<Dictionary<string, object>, T> factory)
    {
        _webService = webService;
        _factory = factory;
        Products = new List<T>();
    }

    public List<T> Products { get; private set; }

    public bool IsInitialized { get; private set; }

    public IAPStoreError LoadingError { get; private set; }

    /// <summary>
    /// Loads the product list; without force only when it has not been loaded yet. Known products
    /// are updated in place, the store's own values (the formatted price) are kept.
    /// </summary>
    public IEnumerator LoadProducts(bool force)
    {
        if (_loading || (IsInitialized && !force))
        {
            yield break;
        }
        _loading = true;
        List<Dictionary<string, object>> list;
        while (true)
        {
            WWW www = _webService.RequestProducts();
            yield return www;
            list = null;
            if (!string.IsNullOrEmpty(www.error))
            {
                LoadingError = IAPStoreError.ConnectionError;
            }
            else if ((list = ParseProductList(www.text)) == null)
            {
                LoadingError = IAPStoreError.InvalidProductList;
            }
            else
            {
                break;
            }
            Debug.LogErrorFormat("Loading the store's products failed ({0}): {1}", LoadingError, www.error ?? www.text);
            yield return new WaitForSeconds(RetrySeconds);
        }

        var loaded = new List<T>();
        foreach (var properties in list)
        {
            string id = properties["identifier"] as string;
            T product = Products.Find(p => p.Identifier == id);
            Dictionary<string, object> old;
            if (_properties.TryGetValue(id, out old) && old.ContainsKey("formatted_price"))
            {
                properties["formatted_price"] = old["formatted_price"];
            }
            _properties[id] = properties;
            if (product == null)
            {
                product = _factory(properties);
            }
            else
            {
                product.Update(properties);
            }
            loaded.Add(product);
        }
        loaded.Sort();
        Products = loaded;
        LoadingError = IAPStoreError.None;
        IsInitialized = true;
        _loading = false;
        if (InitializedEvent != null)
        {
            InitializedEvent();
        }
    }

    /// <summary>
    /// Sets the price text the store plug-in gives for a product.
    /// </summary>
    public void SetFormattedPrice(string identifier, string formattedPrice)
    {
        Dictionary<string, object> properties;
        T product = Products.Find(p => p.Identifier == identifier);
        if (product != null && _properties.TryGetValue(identifier, out properties))
        {
            properties["formatted_price"] = formattedPrice;
            product.Update(properties);
        }
    }

    /// <summary>
    /// The products of a JSON array, each as a dictionary of plain values; null when the text is no
    /// such array.
    /// </summary>
    private static List<Dictionary<string, object>> ParseProductList(string text)
    {
        try
        {
            using (var json = JsonDocument.Parse(text))
            {
                var list = new List<Dictionary<string, object>>();
                foreach (var element in json.RootElement.EnumerateArray())
                {
                    var product = (Dictionary<string, object>)ToValue(element);
                    if (!(product["identifier"] is string))
                    {
                        return null;
                    }
                    list.Add(product);
                }
                return list;
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static object ToValue(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                var dict = new Dictionary<string, object>();
                foreach (var property in element.EnumerateObject())
                {
                    dict[property.Name] = ToValue(property.Value);
                }
                return dict;
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                return element.GetDecimal();
            case JsonValueKind.True:
            case JsonValueKind.False:
                return element.GetBoolean();
            default:
                return null;
        }
    }
}

}
