/*
 * Exercises the storage layer end to end. Values written into the game-lifecycle root dictionary
 * are expected to come back with their exact types after Engine.Restart, and a named WWWCache
 * stores, expires and deletes entries and keeps its index. CachedWWW is expected to fetch from the
 * local Loopback server only once. The tests also cover Currencies arithmetic, rounding, equality
 * and culture-independent text, the order of Serializing's messages to its receivers,
 * AbstractState defaults and change events, and the rule that failed downloads and unreadable
 * storage files are dropped. The storage tests begin with Engine.Reset, and the class shares the
 * xunit "Engine" collection so it never runs in parallel with other engine tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXBERO.Storage;
using IXBERO.Storage.Web;
using LanvoRix;
using UnityEngine;
using Xunit;

/// <summary>An HTTP server on 127.0.0.1 at a free port: answers a path with its own name, "missing..." with 404.</summary>
internal sealed class Loopback : IDisposable {
    /// <summary>
    /// Serves requests until Dispose closes it; closing makes the pending GetContextAsync throw,
    /// which ends Serve.
    /// </summary>
    private readonly HttpListener _listener = new HttpListener();
    /// <summary>
    /// Incremented with Interlocked on the serving task and read on the test thread through Hits,
    /// so a test can count the requests that actually reached the server.
    /// </summary>
    private int _hits;

    public Loopback() {
        // Port 0 lets the operating system choose a free port. The probe is stopped so that
        // HttpListener can register a prefix on the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        // HttpListener prefixes must end with a slash, so the URL carries one and tests append
        // bare names to it.
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        _listener.Prefixes.Add(Url);
        _listener.Start();
        // Serving runs on a thread-pool task that is not awaited, so the constructor returns once
        // the listener has started.
        Task.Run(Serve);
    }

    public string Url { get; private set; }
    public int Hits { get { return _hits; } }

    private async Task Serve() {
        while (true) {
            HttpListenerContext context;
            try {
                context = await _listener.GetContextAsync();
            } catch (Exception) {
                return;
            }
            Interlocked.Increment(ref _hits);
            // The slash-trimmed path is both the body and the status choice. For example, /picture
            // answers 200 with body "picture", and /missing answers 404 with body "missing".
            string name = context.Request.Url.AbsolutePath.Trim('/');
            context.Response.StatusCode = name.StartsWith("missing") ? 404 : 200;
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(name));
            // Closing the response completes it, so the client's request can finish.
            context.Response.Close();
        }
    }

    public void Dispose() {
        _listener.Close();
    }
}

/// <summary>A component of a saved object, as the game's own receivers of Serializing's messages.</summary>
public class SaveReceiver : MonoBehaviour {
    /// <summary>
    /// Records the order in which Serializing's callbacks arrive; the Serializing test compares it
    /// to an exact sequence.
    /// </summary>
    public readonly List<string> Log = new List<string>();
    public int Coins;
    /// <summary>
    /// Each flag triggers one reentrant call and clears itself first, so the nested call happens
    /// once and cannot repeat.
    /// </summary>
    public bool SaveWhenLoaded, LoadWhenSaving;

    /// <summary>
    /// Writes Coins under "coins" into the dictionary that Serializing keeps under its storage key.
    /// </summary>
    private void OnSerialize(Dictionary<string, object> values) {
        Log.Add("save");
        values["coins"] = Coins;
        if (LoadWhenSaving) {
            LoadWhenSaving = false;
            // Requests a load while a save is still running; the expected log puts that load after
            // the save rather than inside it.
            GetComponent<Serializing>().Deserialize();
        }
    }

    private void OnDeserialize(Dictionary<string, object> values) {
        Log.Add("load");
        // Unboxing to int throws InvalidCastException if the stored value is any other boxed type.
        Coins = (int)values["coins"];
    }

    private void OnDeserialized() {
        Log.Add("loaded");
        if (SaveWhenLoaded) {
            SaveWhenLoaded = false;
            // Requests a save from inside the after-load callback; the expected log shows it after
            // the "loaded" entry.
            GetComponent<Serializing>().Serialize();
        }
    }
}

/// <summary>A game state with one default, as the game's states derive from AbstractState.</summary>
public class CoinState : AbstractState<CoinState> {
    /// <summary>
    /// Supplies the default used when nothing is stored, so GetValue("coins", 0) returns 5 on a
    /// fresh state.
    /// </summary>
    protected override void OnNewGameState() {
        SetValue("coins", 5);
    }

    /// <summary>
    /// The key of this state's dictionary in storage; after the restart a new component finds the
    /// stored 7 under the same key.
    /// </summary>
    protected override string GetStorageKey() {
        return "CoinState";
    }

    protected override StorageLifecycle GetLifecycle() {
        return StorageLifecycle.Game;
    }
}

[Collection("Engine")]
public class StorageTests {
    /// <summary>
    /// Waits for the download to finish, asserts there is no error and returns the bytes. Cache
    /// loads return WWW objects, so the cache tests read through this helper.
    /// </summary>
    private static byte[] Loaded(WWW www) {
        Run.Until(() => www.isDone);
        Assert.Null(www.error);
        return www.bytes;
    }

    private static Dictionary<string, object> Dict(object value) {
        // Unchecked cast: it throws InvalidCastException when the value is not a string-keyed
        // dictionary.
        return (Dictionary<string, object>)value;
    }

    [Fact]
    public void StorageKeepsEveryKindOfValueAcrossAFreshLoad() {
        Engine.Reset();
        var gold = new Currencies("gold", 12.5m);
        var expires = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        // The reference is taken before the restart and fetched again afterwards, because the test
        // reads the reloaded root, not this object.
        Dictionary<string, object> root = Storage.Get(StorageLifecycle.Game).Root;
        // The embedded quote checks that a string containing a quote survives saving and loading.
        root["text"] = "a\"b";
        root["flag"] = true;
        root["int"] = 3;
        // 1L << 40 is 1099511627776, beyond int range, so it must come back as a long.
        root["long"] = 1L << 40;
        root["double"] = 0.1;
        root["decimal"] = 1.10m;
        root["nested"] = new Dictionary<string, object> { { "inner", new Dictionary<string, object> { { "n", 1 } } } };
        root["currencies"] = gold;
        root["entry"] = new PurchaseEntry("order", "product", gold);
        root["purchases"] = new[] { new CIGPurchaseData { sku = "sku", orderId = "order", purchaseData = "{}", signature = "sig" } };
        root["item"] = new WWWCachedItem("http://host/a", "/cache/a") { ExpireDate = expires };
        // The pause comes before Restart here, as in the other tests whose stored values must be
        // found again after a restart.
        EngineLoop.Pause(true);
        Engine.Restart();

        root = Storage.Get(StorageLifecycle.Game).Root;
        // Assert.Equal compares these boxed values with Equals, which also requires the same type.
        // So 3 must return as int, 1L << 40 as long, 0.1 as double and 1.10m as decimal; the
        // nested value is reached through two dictionary levels.
        Assert.Equal(new object[] { "a\"b", true, 3, 1L << 40, 0.1, 1.10m, 1 },
            new[] { root["text"], root["flag"], root["int"], root["long"], root["double"], root["decimal"], Dict(Dict(root["nested"])["inner"])["n"] });
        Assert.Equal(gold, root["currencies"]);
        var entry = Assert.IsType<PurchaseEntry>(root["entry"]);
        Assert.Equal(new[] { "order", "product" }, new[] { entry.orderId, entry.productId });
        Assert.Equal(gold, entry.currencies);
        // The "as" cast yields null if the value is not this array type, and indexing it then
        // throws, which fails the test.
        var purchases = root["purchases"] as CIGPurchaseData[];
        Assert.Equal(new[] { "sku", "order", "{}", "sig" }, new[] { purchases[0].sku, purchases[0].orderId, purchases[0].purchaseData, purchases[0].signature });
        var item = Assert.IsType<WWWCachedItem>(root["item"]);
        // DateTime equality compares ticks only, so this checks the stored instant, not the Utc
        // kind.
        Assert.Equal(new object[] { "http://host/a", "/cache/a", expires }, new object[] { item.Url, item.FilePath, item.ExpireDate });
    }

    [Fact]
    public void WWWCacheStoresLoadsExpiresDeletesAndKeepsItsIndex() {
        Engine.Reset();
        byte[] data = { 1, 2, 3 };
        // The query string in Fresh checks that a URL with parameters works as a cache key.
        const string Fresh = "http://host/fresh.png?v=1", Old = "http://host/old.png";
        WWWCache cache = WWWCache.Get("Pictures");
        Assert.True(cache.StoreInCache(Fresh, data, TimeSpan.FromHours(1)));
        // A negative lifetime makes this entry expired the moment it is stored.
        Assert.True(cache.StoreInCache(Old, data, TimeSpan.FromSeconds(-1)));
        // An expired entry is not returned by default, but passing true still loads its bytes.
        Assert.Null(cache.LoadFromCache(Old));
        Assert.Equal(data, Loaded(cache.LoadFromCache(Old, true)));
        // The file path is captured before the delete so the file's removal can be checked
        // afterwards.
        string oldFile = cache[Old].FilePath;
        Assert.True(cache.DeleteFromCache(Old));
        Assert.False(cache.Contains(Old));
        Assert.False(File.Exists(oldFile));

        // Store writes the cache index. After the restart, Get returns a new instance that must
        // know Fresh from that index and must no longer list Old.
        WWWCache.Store();
        Engine.Restart();
        WWWCache again = WWWCache.Get("Pictures");
        Assert.NotSame(cache, again);
        Assert.False(again.Contains(Old));
        Assert.Equal(data, Loaded(again.LoadFromCache(Fresh)));
    }

    [Fact]
    public void CachedWWWDownloadsOnceThenReadsTheDeviceCopy() {
        Engine.Reset();
        using (var server = new Loopback()) {
            var first = new CachedWWW(server.Url + "picture");
            Run.Until(() => !first.keepWaiting);
            Engine.Restart();
            var second = new CachedWWW(server.Url + "picture");
            Run.Until(() => !second.keepWaiting);
            Assert.Equal(new[] { "picture", "picture" }, new[] { first.Text, second.Text });
            // One hit for two loads of the same URL, one on each side of a restart, shows that the
            // second load came from the device copy.
            Assert.Equal(1, server.Hits);
        }
    }

    [Fact]
    public void CurrenciesAddRoundCompareAndListWhatIsMissing() {
        var wallet = new Currencies("gold", 5m, "cash", 2m);
        var price = new Currencies("gold", 3m);
        // Addition merges keys: gold 5 + 3 = 8 while cash 2 is untouched. The expected value lists
        // cash first, so equality does not depend on key order.
        Assert.Equal(new Currencies("cash", 2m, "gold", 8m), wallet + price);
        Assert.Equal(new Currencies("cash", 2m, "gold", 2m), wallet - price);
        // A key missing on the left counts as zero: Zero minus gold 3 gives gold -3.
        Assert.Equal(new Currencies("gold", -3m), Currencies.Zero - price);
        Assert.Equal(new Currencies("cash", 4m, "gold", 10m), wallet * 2m);
        // Division applies to every entry: gold 5 / 2 = 2.5 and cash 2 / 2 = 1.
        Assert.Equal(new Currencies("cash", 1m, "gold", 2.5m), wallet / 2m);
        Assert.Equal(new Currencies("gold", -3m), -price);
        Assert.Equal(5m, wallet.GetValue("gold"));

        var odd = new Currencies("gold", 2.5m, "gems", 1.235m);
        // The default rounding gives 2.5 → 2 and 1.235 → 1. Floor at 2 places keeps 2.5 and cuts
        // 1.235 to 1.23, and Ceiling gives 3 and 2.
        Assert.Equal(new Currencies("gold", 2m, "gems", 1m), odd.Round());
        Assert.Equal(new Currencies("gold", 2.5m, "gems", 1.23m), odd.Round(Currencies.RoundingMethod.Floor, 2));
        Assert.Equal(new Currencies("gold", 3m, "gems", 2m), odd.Round(Currencies.RoundingMethod.Ceiling));

        // MissingCurrencies returns what the argument asks for beyond the owner's amounts: 5 gold
        // against 3 is short by 2, and 1 cash against none is short by 1.
        Assert.Equal(new Currencies("cash", 1m, "gold", 2m), new Currencies("gold", 3m).MissingCurrencies(new Currencies("gold", 5m, "cash", 1m)));
        // Zero-valued entries are ignored by equality, so gold 0 equals an empty Currencies, and a
        // null Currencies equals it too.
        Assert.True(new Currencies("gold", 0m) == new Currencies());
        Assert.True((Currencies)null == new Currencies("gold", 0m));
        Assert.True(null != price);
        Assert.True(wallet != price);
        // The final 2 is an int, not a decimal, and the constructor is expected to reject it with
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => new Currencies("gold", 5m, "cash", 2));

        var withZero = new Currencies("cash", 0m, "gold", 1.0m);
        // The hash follows the same equality rules: a zero cash entry and the scale of 1.0m versus
        // 1m do not change it. Contains still reports the zero entry.
        Assert.Equal(new Currencies("gold", 1m).GetHashCode(), withZero.GetHashCode());
        Assert.Equal(new Currencies("gold", 1m), withZero);
        Assert.True(withZero.Contains("cash"));
        IStorable loaded = new Currencies("gold", 9m);
        // The hash is computed before FromStorage so the last assertion can check that loading
        // replaces it with the hash of the new values.
        loaded.GetHashCode();
        loaded.FromStorage(new Dictionary<string, object> { { "gold", 1m }, { "cash", 2m } });
        Assert.Equal(new Currencies("cash", 2m, "gold", 1m), loaded);
        Assert.Equal(new Currencies("cash", 2m, "gold", 1m).GetHashCode(), loaded.GetHashCode());

        var read = new CurrencyValue();
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        try {
            CultureInfo.CurrentCulture = comma;
            // The stored text comes from a CurrencyValue built while the comma culture is current
            // and is then read under the invariant culture. Reading 2.5 back therefore requires a
            // text form that does not depend on the current culture.
            Scenes.Set(read, "stringValue", typeof(CurrencyValue).GetField("stringValue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(new CurrencyValue("gold", 2.5m)));
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal(2.5m, read.Value);
        } finally {
            // Restores the thread's culture so that later tests running on the same thread are not
            // affected.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void SerializingReachesTheObjectsComponentsAndDefersNestedCalls() {
        Engine.Reset();
        // Both components are added while the object is inactive, so both exist before activation
        // starts their callbacks.
        GameObject go = Scenes.Inactive("Saver");
        Serializing serializing = go.AddComponent<Serializing>();
        serializing.StorageKey = "Saver";
        SaveReceiver receiver = go.AddComponent<SaveReceiver>();
        go.SetActive(true);
        // After this first frame, the log already holds the "loaded" entry that opens the expected
        // sequence.
        EngineLoop.Frame(0.1f);
        receiver.Coins = 5;
        serializing.Serialize();
        Dictionary<string, object> root = Storage.Get(StorageLifecycle.Game).Root;
        Assert.Equal(5, Dict(root["Saver"])["coins"]);
        serializing.Import(new Dictionary<string, object> { { "coins", 9 } });
        Assert.Equal(9, receiver.Coins);
        receiver.SaveWhenLoaded = true;
        serializing.Deserialize();
        receiver.LoadWhenSaving = true;
        serializing.Serialize();
        // Trace: startup adds "loaded" and the first Serialize adds "save". Import adds "load",
        // "loaded". Deserialize adds "load", "loaded", then the requested "save". The last
        // Serialize adds "save", and the load requested inside it follows as "load", "loaded".
        Assert.Equal(new[] { "loaded", "save", "load", "loaded", "load", "loaded", "save", "save", "load", "loaded" }, receiver.Log);

        // Rename moves the stored dictionary to the new key and removes the old one; Delete then
        // removes the new one.
        serializing.Rename("Saver2");
        Assert.False(root.ContainsKey("Saver"));
        Assert.Equal(9, Dict(root["Saver2"])["coins"]);
        serializing.Delete();
        Assert.False(root.ContainsKey("Saver2"));
    }

    [Fact]
    public void AbstractStateStartsFromDefaultsAnnouncesChangesAndPersists() {
        Engine.Reset();
        // The test expects the default of 5 to be readable right after AddComponent.
        CoinState state = new GameObject("State").AddComponent<CoinState>();
        var changes = new List<string>();
        state.ValueChangedEvent += (key, oldValue, newValue) => changes.Add(key + ":" + oldValue + ">" + newValue);
        state.AnyValueChangedEvent += () => changes.Add("any");
        Assert.Equal(5, state.GetValue("coins", 0));
        state.SetValue("coins", 7);
        // Setting an unchanged value raises no events, so the list holds exactly one change and
        // one "any".
        state.SetValue("coins", 7);
        Assert.Equal(new[] { "coins:5>7", "any" }, changes);
        // Asking with a string default for an int value returns the default rather than
        // converting.
        Assert.Equal("none", state.GetValue("coins", "none"));

        EngineLoop.Pause(true);
        Engine.Restart();
        state = new GameObject("State").AddComponent<CoinState>();
        // The new component becomes the Instance and reads the stored 7 rather than the default 5.
        Assert.Same(state, CoinState.Instance);
        Assert.Equal(7, state.GetValue("coins", 0));
    }

    [Fact]
    public void FailedDownloadsAndUnreadableStorageAreNotKept() {
        // Reset returns the storage folder, whose files are corrupted later in this test.
        string folder = Engine.Reset();
        using (var server = new Loopback()) {
            string url = server.Url + "missing";
            var first = new CachedWWW(url);
            Run.Until(() => !first.keepWaiting);
            Assert.NotNull(first.Error);
            var second = new CachedWWW(url);
            Run.Until(() => !second.keepWaiting);
            var www = new WWW(url);
            Run.Until(() => www.isDone);
            // StoreInCache refuses a download that ended in 404, so nothing is added under the
            // URL.
            Assert.False(WWWCache.Get("Failures").StoreInCache(www, TimeSpan.FromHours(1)));
            Assert.False(WWWCache.Get("Failures").Contains(url));
            // Three hits: each CachedWWW attempt reaches the server because the 404 was not
            // cached, and the plain WWW adds one more.
            Assert.Equal(3, server.Hits);
        }

        Storage.Get(StorageLifecycle.Game).Root["kept"] = 1;
        EngineLoop.Pause(true);
        // Every storage file is overwritten with truncated text. The empty root after the restart
        // shows that unreadable storage is dropped rather than partly kept.
        foreach (string file in Directory.GetFiles(folder)) File.WriteAllText(file, "{ \"kept\": ");
        Engine.Restart();
        Assert.Empty(Storage.Get(StorageLifecycle.Game).Root);
        Exception error;
        // A path below a regular file cannot be written. SaveDictionary reports this through false
        // and the out exception instead of throwing.
        Assert.False(Storage.SaveDictionary(new Dictionary<string, object>(), Path.Combine(Directory.GetFiles(folder)[0], "below a file"), out error));
        Assert.NotNull(error);
    }
}
