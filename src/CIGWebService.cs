using System;
using System.Collections;
using System.Globalization;
using IXBERO.Core;
using LanvoRix;
using UnityEngine;

/// <summary>
/// The game's client of its server. A pull request (at start, then every pull interval, or forced)
/// brings the player's user key (the friend code) and the running sale; the other requests return
/// their WWW for the caller to wait on.
/// </summary>
[PersistentManager]
public class CIGWebService : SingletonMonobehaviour<CIGWebService>
{
    private const string DeviceIdKey = "CIGWebService.DeviceId";

    [Serializable]
    private class PullReply
    {
        public string key;
        public string sale;
        public long sale_expiry;
    }

    /// <summary>
    /// The server's address, e.g. "https://server.example/api/".
    /// </summary>
    [SerializeField] private string _serverUrl;
    [SerializeField] private float _pullIntervalSeconds = 300f;

    private IEnumerator _pullRoutine;

    public event Action PullRequestCompleted;

    /// <summary>
    /// Null until the first pull answers.
    /// </summary>
    public string UserKey { get; private set; }

    /// <summary>
    /// The server's sale types, comma-separated; empty when there is no sale.
    /// </summary>
    public string Sale { get; private set; }

    public DateTime SaleExpiry { get; private set; }

    /// <summary>
    /// This installation's id, made on first use and kept in PlayerPrefs.
    /// </summary>
    private static string DeviceId
    {
        get
        {
            string id = PlayerPrefs.GetString(DeviceIdKey);
            if (id.Length == 0)
            {
                id = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString(DeviceIdKey, id);
            }
            return id;
        }
    }

    private void Start()
    {
        StartCoroutine(PullRoutine());
    }

    private IEnumerator PullRoutine()
    {
        while (true)
        {
            ForcePullRequest();
            yield return new WaitForSeconds(_pullIntervalSeconds);
        }
    }

    /// <summary>
    /// Pulls now, unless a pull is already under way.
    /// </summary>
    public void ForcePullRequest()
    {
        if (_pullRoutine == null)
        {
            StartCoroutine(_pullRoutine = Pull());
        }
    }

    private IEnumerator Pull()
    {
        WWW www = Request("pull", "device", DeviceId);
        yield return www;
        _pullRoutine = null;

        PullReply reply = null;
        if (string.IsNullOrEmpty(www.error))
        {
            try
            {
                reply = JsonUtility.FromJson<PullReply>(www.text);
            }
            catch (Exception e)
            {
                Debug.LogError("Pull request: unreadable reply: " + e.Message);
            }
        }
        else
        {
            Debug.LogError("Pull request error: " + www.error);
        }
        if (reply == null)
        {
            yield break;
        }

        UserKey = reply.key;
        Sale = reply.sale ?? string.Empty;
        SaleExpiry = DateTimeOffset.FromUnixTimeSeconds(reply.sale_expiry).UtcDateTime;
        if (PullRequestCompleted != null)
        {
            PullRequestCompleted();
        }
    }

    /// <summary>
    /// The server answers "SUCCESS" once the address is registered.
    /// </summary>
    public WWW RegisterNewsLetter(string email)
    {
        return Request("newsletter", "email", email);
    }

    /// <summary>
    /// The server answers a status word or the reward as a currencies text (see ParseCurrencies).
    /// </summary>
    public WWW RedeemCode(string code)
    {
        return Request("redeem", "device", DeviceId, "code", code);
    }

    /// <summary>
    /// The server answers "OK" for a verified purchase and "ERROR" for one that is not.
    /// </summary>
    public WWW PurchaseSuccessExtended(CIGPurchaseData purchase)
    {
        return Request("verify", "device", DeviceId, "sku", purchase.sku, "orderId", purchase.orderId, "data", purchase.purchaseData, "signature", purchase.signature);
    }

    /// <summary>
    /// The store's product list: a JSON array of products, each with "identifier", "price" and
    /// "custom_properties".
    /// </summary>
    public WWW RequestProducts()
    {
        return Request("products");
    }

    /// <summary>
    /// Reads a reward such as "Gold:10,Cash:2500" (braces allowed, as Currencies prints it); parts
    /// that are no currency amount are skipped.
    /// </summary>
    public static Currencies ParseCurrencies(string text)
    {
        var currencies = new Currencies();
        foreach (string part in (text ?? string.Empty).Trim().Trim('{', '}').Split(','))
        {
            string[] pair = part.Split(':');
            decimal value;
            if (pair.Length == 2 && pair[0].Trim().Length > 0 && decimal.TryParse(pair[1].Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out value))
            {
                currencies += new Currencies(pair[0].Trim(), value);
            }
        }
        return currencies;
    }

    /// <summary>
    /// GET server/path?name=value&amp;... with the values escaped.
    /// </summary>
    private WWW Request(string path, params string[] query)
    {
        string url = _serverUrl.TrimEnd('/') + "/" + path;
        for (int i = 0; i < query.Length; i += 2)
        {
            url += (i == 0 ? "?" : "&") + query[i] + "=" + Uri.EscapeDataString(query[i + 1] ?? string.Empty);
        }
        return new WWW(url);
    }
}
