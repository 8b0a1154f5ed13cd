// Stand-in for the game's server: an HttpListener on 127.0.0.1 (a free port) answering the requests of the game's
// web-service client (pull, newsletter, redeem, verify, products) and the cross-promotion list (games, icons).
// It holds what the host or a test puts in it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;

namespace GameServer {
    public sealed class Server : IDisposable {
        private sealed class GiftCode {
            public string Reward;
            public DateTime Expiry;
            public readonly HashSet<string> UsedBy = new HashSet<string>();
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly Random _random = new Random();
        private readonly Dictionary<string, string> _keys = new Dictionary<string, string>();
        private readonly Dictionary<string, GiftCode> _giftCodes = new Dictionary<string, GiftCode>();
        private readonly Dictionary<string, int> _friendCodeUses = new Dictionary<string, int>();
        private readonly HashSet<string> _usedFriendCode = new HashSet<string>();
        private readonly HashSet<string> _verifiedOrders = new HashSet<string>();
        private readonly List<Dictionary<string, object>> _products = new List<Dictionary<string, object>>();
        private readonly List<Tuple<string, string, byte[]>> _games = new List<Tuple<string, string, byte[]>>();
        private string _sale = string.Empty;
        private DateTime _saleExpiry = DateTime.MinValue;

        private const string FriendReward = "Gold:5";

        /// <summary>How often one player's friend code may be redeemed.</summary>
        public int FriendCodeLimit = 5;

        public readonly List<string> Newsletter = new List<string>();

        /// <summary>http://127.0.0.1:PORT/</summary>
        public string Url { get; private set; }

        public Server() {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port);
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        public void Dispose() {
            _listener.Close();
        }

        /// <summary>The sale the pull announces (comma-separated types) until expiry.</summary>
        public void SetSale(string types, DateTime expiry) {
            lock (_lock) {
                _sale = types;
                _saleExpiry = expiry;
            }
        }

        /// <summary>A catalogue entry; customProperties are the game's settings ("category", "cash_value", ...).</summary>
        public void AddProduct(string identifier, decimal price, Dictionary<string, string> customProperties) {
            lock (_lock) {
                _products.Add(new Dictionary<string, object> { { "identifier", identifier }, { "price", price }, { "custom_properties", customProperties } });
            }
        }

        public void AddGiftCode(string code, string reward, DateTime expiry) {
            lock (_lock) {
                _giftCodes[code.ToUpperInvariant()] = new GiftCode { Reward = reward, Expiry = expiry };
            }
        }

        /// <summary>A test's own call: the store confirmed this order, so its verification answers OK.</summary>
        public void ConfirmOrder(string orderId) {
            lock (_lock) {
                _verifiedOrders.Add(orderId);
            }
        }

        /// <summary>A game of the cross-promotion list (store id, name) with its icon file.</summary>
        public void AddGame(string appId, string name, byte[] icon) {
            lock (_lock) {
                _games.Add(Tuple.Create(appId, name, icon));
            }
        }

        /// <summary>The user key the server gave this device, or null.</summary>
        public string KeyOf(string device) {
            lock (_lock) {
                string key;
                return _keys.TryGetValue(device, out key) ? key : null;
            }
        }

        private void OnRequest(IAsyncResult result) {
            HttpListenerContext context;
            try {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnRequest, null);
            } catch (Exception) {
                return; // closed
            }
            NameValueCollection query = HttpUtility.ParseQueryString(context.Request.Url.Query);
            string reply;
            byte[] icon = null;
            int status = 200;
            lock (_lock) {
                switch (context.Request.Url.AbsolutePath.Trim('/')) {
                    case "pull": reply = Pull(query["device"]); break;
                    case "newsletter": reply = RegisterNewsletter(query["email"]); break;
                    case "redeem": reply = Redeem(query["device"], (query["code"] ?? string.Empty).Trim().ToUpperInvariant()); break;
                    case "verify": reply = _verifiedOrders.Remove(query["orderId"] ?? string.Empty) ? "OK" : "ERROR"; break;
                    case "products": reply = Products(); break;
                    case "games": reply = Games(query["game"]); break;
                    default:
                        icon = _games.Where(g => "icons/" + g.Item1 == context.Request.Url.AbsolutePath.Trim('/')).Select(g => g.Item3).FirstOrDefault();
                        reply = "Not found";
                        status = icon != null ? 200 : 404;
                        break;
                }
            }
            byte[] bytes = icon ?? Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string KeyFor(string device) {
            string key;
            if (!_keys.TryGetValue(device ?? string.Empty, out key)) {
                const string glyphs = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
                do {
                    key = new string(Enumerable.Range(0, 6).Select(i => glyphs[_random.Next(glyphs.Length)]).ToArray());
                } while (_keys.ContainsValue(key));
                _keys[device ?? string.Empty] = key;
            }
            return key;
        }

        private bool SaleRunning {
            get { return _sale.Length > 0 && _saleExpiry > DateTime.UtcNow; }
        }

        private string Pull(string device) {
            return JsonSerializer.Serialize(new Dictionary<string, object> {
                { "key", KeyFor(device) },
                { "sale", SaleRunning ? _sale : string.Empty },
                { "sale_expiry", SaleRunning ? new DateTimeOffset(_saleExpiry).ToUnixTimeSeconds() : 0L },
            });
        }

        private string RegisterNewsletter(string email) {
            if (email == null || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return "INVALID_EMAIL";
            if (Newsletter.Contains(email, StringComparer.OrdinalIgnoreCase)) return "ALREADY_REGISTERED";
            Newsletter.Add(email);
            return "SUCCESS";
        }

        private string Redeem(string device, string code) {
            string key = KeyFor(device);
            GiftCode gift;
            if (_giftCodes.TryGetValue(code, out gift)) {
                if (gift.Expiry <= DateTime.UtcNow) return "GIFTCODE_EXPIRED";
                if (!gift.UsedBy.Add(key)) return "GIFTCODE_ALREADY_USED";
                return gift.Reward;
            }
            if (code == key || !_keys.ContainsValue(code)) return "UNKNOWN_CODE";
            if (_usedFriendCode.Contains(key)) return "FRIENDCODE_ALREADY_USED";
            int uses;
            _friendCodeUses.TryGetValue(code, out uses);
            if (uses >= FriendCodeLimit) return "FRIENDCODE_LIMIT_REACHED";
            _friendCodeUses[code] = uses + 1;
            _usedFriendCode.Add(key);
            return FriendReward;
        }

        // The promoted games other than the asking one, each with the address of its icon.
        private string Games(string game) {
            return JsonSerializer.Serialize(_games.Where(g => g.Item1 != game).Select(g => new Dictionary<string, string> {
                { "name", g.Item2 }, { "icon", Url + "icons/" + g.Item1 }, { "appId", g.Item1 },
            }));
        }

        // Packs always; a shop product or its sale variant ("shopSale"), as a sale of its currency runs or not.
        private string Products() {
            string[] saleTypes = SaleRunning ? _sale.Split(',') : new string[0];
            return JsonSerializer.Serialize(_products.Where(p => {
                Dictionary<string, string> custom = (Dictionary<string, string>)p["custom_properties"];
                string category;
                custom.TryGetValue("category", out category);
                bool onSale = saleTypes.Contains(custom.ContainsKey("cash_value") ? "cash" : "gold");
                return category == "pack" || (category == "shop" && !onSale) || (category == "shopSale" && onSale);
            }));
        }
    }
}
