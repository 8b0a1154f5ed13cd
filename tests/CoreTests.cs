/*
 * Tests of core helpers and managers. Some need only a fresh engine: the FPS counter, the pause
 * listener, the managers and references of the main scene. Others run without a scene: collection
 * utilities, HMAC-SHA256, dictionary getters and JSON arrays. The "Engine" collection keeps them
 * from running in parallel with other tests that share the static engine state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using IXBERO.Core;
using IXBERO.Core.Crypto;
using IXBERO.Core.Utilities;
using IXBERO.Promo;
using IXBERO.Scheduling;
using LanvoRix;
using UnityEngine;
using Xunit;
using Util = IXBERO.Core.Utilities.EnumerableExtensions;

[Collection("Engine")]
public class CoreTests {
    /// <summary>
    /// A routine that never ends, so only an explicit stop can end it.
    /// </summary>
    private static IEnumerator Forever() {
        while (true) yield return null;
    }

    [Fact]
    public void FPSCounterAveragesTheFramesOfEachWindowAndDrawsIt() {
        Engine.Reset();
        new GameObject("FPS").AddComponent<FPSCounter>();
        // The label changes only when a window ends. First it reads 100.000 from one 0.01 s frame.
        // Three frames of 0.02 s later it reads 50.000, that is 3 frames over 0.06 s.
        EngineLoop.Frame(0.01f);
        Assert.Equal(new[] { "100.000" }, GUI.Labels);
        EngineLoop.Frame(0.02f);
        EngineLoop.Frame(0.02f);
        Assert.Equal(new[] { "100.000" }, GUI.Labels);
        EngineLoop.Frame(0.02f);
        Assert.Equal(new[] { "50.000" }, GUI.Labels);
    }

    [Fact]
    public void ApplicationPauseListenerRaisesPauseAndResume() {
        Engine.Reset();
        var listener = new GameObject("Pause").AddComponent<ApplicationPauseListener>();
        var seen = new List<bool>();
        listener.applicationPauseEvent += seen.Add;
        EngineLoop.Pause(true);
        EngineLoop.Pause(false);
        // Pause and resume must arrive in that order, each exactly once.
        Assert.Equal(new[] { true, false }, seen);
    }

    [Fact]
    public void UtilitiesHandleEmptyInputTiesAndMisses() {
        var words = new List<string> { "bb", "a", "cc", "a" };
        // An empty list gives null rather than an exception.
        Assert.Null(Util.PickRandom(new List<string>()));
        Assert.Contains(Util.PickRandom(words), words);
        // Both "bb" and "cc" have the longest length; the first of them wins. For the minimum, "a"
        // is first as well.
        Assert.Equal("bb", Util.MinOrMaxObject(words, w => w.Length, false));
        Assert.Equal("a", Util.MinOrMaxObject(words, w => w.Length, true));
        Assert.Throws<InvalidOperationException>(() => Util.MinOrMaxObject(new string[0], w => w.Length, true));
        Assert.Null(Util.First(words, w => w.Length > 2));
        // Every "a" is removed, while the rest keep their order.
        Assert.Equal(new[] { "cc", "bb" }, Util.Except(new[] { "cc", "a", "bb", "a" }, new[] { "a" }));
    }

    [Fact]
    public void HmacSha256MatchesRfc4231() {
        var jefe = new HmacSha256(Encoding.ASCII.GetBytes("Jefe"));
        byte[] question = Encoding.ASCII.GetBytes("what do ya want for nothing?");
        // A fixed key and message must give a known digest. Hashing the same input twice must give
        // equal bytes.
        Assert.Equal("5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843", Convert.ToHexString(jefe.ComputeHash(question)).ToLowerInvariant());
        Assert.Equal(jefe.ComputeHash(question), jefe.ComputeHash(question));
        // A 131-byte key is longer than the 64-byte SHA-256 block, so it is hashed before use.
        var longKey = new HmacSha256(Enumerable.Repeat((byte)0xaa, 131).ToArray());
        byte[] message = Encoding.ASCII.GetBytes("Test Using Larger Than Block-Size Key - Hash Key First");
        Assert.Equal("60e431591ee0b67f0d8a26aacbf5b77f8e0bc6213728c5140546040f0ee37f54", Convert.ToHexString(longKey.ComputeHash(message)).ToLowerInvariant());
    }

    [Fact]
    public void DictionaryGettersConvertInvariantlyAndFallBack() {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // German formatting uses a decimal comma, so "1.5" reads as 1.5 only if the getters parse
        // invariantly.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try {
            var d = new Dictionary<string, object> { { "int", "42" }, { "float", "1.5" }, { "bool", "true" }, { "none", null }, { "bad", "x" }, { "half", 2.5 } };
            Assert.Equal(new object[] { 42, 42L, 1.5f, 1.5, 1.5m, true, 2 },
                new object[] { d.GetInt("int", 0), d.GetLong("int", 0), d.GetFloat("float", 0), d.GetDouble("float", 0), d.GetDecimal("float", 0), d.GetBoolean("bool", false), d.GetInt("half", 0) });
            // A missing key and an unparsable value both give the fallback. A null value gives 0,
            // not the fallback 3.
            Assert.Equal(new[] { 7, 9, 0 }, new[] { d.GetInt("missing", 7), d.GetInt("bad", 9), d.GetInt("none", 3) });
            // A null value gives an empty string, whereas a missing key gives the fallback.
            Assert.Equal(new[] { "", "default", "1.5" }, new[] { d.GetString("none", "default"), d.GetString("missing", "default"), d.GetString("float", null) });
            // Get returns the stored null instead of the fallback.
            Assert.Null(IDictionaryExtensions.Get(d, "none", "default"));
            IDictionaryExtensions.RemoveAll(d, entry => entry.Value == null);
            Assert.False(d.ContainsKey("none"));
        } finally {
            // The culture is restored even on failure, so that later tests keep their formatting.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void JsonHelperReadsTopLevelArrays() {
        Assert.Equal(new[] { 1, 2, 3 }, JsonHelper.getJsonArray<int>("[1,2,3]"));
        CIGPurchaseData[] purchases = JsonHelper.getJsonArray<CIGPurchaseData>("[{\"sku\":\"a\",\"orderId\":\"o\"},{\"sku\":\"b\"}]");
        Assert.Equal(new[] { "a", "o", "b" }, new[] { purchases[0].sku, purchases[0].orderId, purchases[1].sku });
    }

    [Fact]
    public void SceneKeepsOneManagersCopyReferencesFindTheLiveOneAndButtonsPassThemselves() {
        Engine.Reset();
        Scenes.BuildMain();
        // The reference first resolves to the scene's Scheduler. A second BuildMain still leaves
        // exactly one Scheduler, and an added TimerManager does not replace the instance.
        var scheduler = new MagicalReference<Scheduler>();
        Scheduler first = scheduler.reference;
        Assert.Same(first, GameObject.Find("Managers/Scheduler").GetComponent<Scheduler>());
        Scenes.BuildMain();
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Scheduler>());
        Assert.NotSame(TimerManager.Instance, new GameObject("Extra").AddComponent<TimerManager>());

        UnityEngine.Object.Destroy(GameObject.Find("Managers"));
        // The frame carries out the deferred Destroy before the rebuild.
        EngineLoop.Frame(0.1f);
        Scenes.BuildMain();
        // The same reference object now resolves to the newly built Scheduler.
        Assert.NotSame(first, scheduler.reference);
        Assert.Same(Scheduler.Instance, scheduler.reference);

        // The object is created inactive so that the button is configured before it becomes
        // active.
        GameObject button = Scenes.Inactive("Button");
        var click = button.AddComponent<ButtonWithParameter>();
        click.Target = GameObject.Find("Managers/Scheduler");
        click.Method = "DestroyedGameObject";
        button.SetActive(true);
        IEnumerator routine = Forever();
        Scheduler.Instance.StartRoutine(routine, button);
        // The click passes the button itself to DestroyedGameObject, which stops the routine
        // started for that object.
        button.SendMessage("OnClick");
        Assert.False(Scheduler.Instance.IsRunning(routine));
    }
}
