using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using IXBERO.Storage;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class StoreTests {
    private static GameServer.Server Server {
        get { return StoreScene.Server; }
    }

    /// <summary>A fresh island scene (the server without a sale) after its first frame.</summary>
    private static void Build() {
        Engine.Reset();
        Server.SetSale(string.Empty, DateTime.MinValue);
        Scenes.Register();
        Scenes.BuildMain();
        EngineLoop.Frame(0.1f);
    }

    /// <summary>Game time in one-second frames.</summary>
    private static void Seconds(int seconds) {
        for (int i = 0; i < seconds; i++) EngineLoop.Frame(1f);
    }

    /// <summary>Short frames until the condition holds (server replies arrive in real time), at most 10 s.</summary>
    private static void Until(Func<bool> condition) {
        DateTime end = DateTime.UtcNow.AddSeconds(10);
        while (!condition()) {
            Assert.True(DateTime.UtcNow < end, "timed out");
            Thread.Sleep(10);
            EngineLoop.Frame(0.05f);
        }
    }

    private static void Restart() {
        Storage.SaveAll();
        Engine.Restart();
        Scenes.BuildMain();
        EngineLoop.Frame(0.1f);
    }

    private static Dictionary<string, object> SaleState {
        get { return Storage.Get(StorageLifecycle.Game).GetDictionary("SaleManager"); }
    }

    [Fact]
    public void PrivateSaleIsLongOnceTheTutorialIsDoneAtLevel12ThenShortAfterThreeDaysTwoLevelsAndAnHour() {
        Build();
        var gameState = CIGGameState.Instance;
        gameState.SetValue("Level", 12);
        Seconds(61);
        Assert.False(CIGSaleManager.Instance.CurrentSale.HasSale);

        CIGTutorialManager.State[CIGTutorialManager.FinishedKey] = true;
        Seconds(60);
        CIGSaleManager.Sale sale = CIGSaleManager.Instance.CurrentSale;
        Assert.True(sale.Private && sale.Cash && sale.Gold);
        Assert.InRange((sale.Expiration - DateTime.UtcNow).TotalHours, 35.9, 36);

        // Three days later, the long sale over: the saved times move back.
        SaleState["PrivateSaleTimestamp"] = DateTime.UtcNow.AddDays(-3).Ticks;
        SaleState["PrivateSaleExpiration"] = DateTime.UtcNow.AddDays(-1).Ticks;
        Restart();
        Assert.False(CIGSaleManager.Instance.CurrentSale.HasSale);
        gameState = CIGGameState.Instance;
        gameState.SetValue("Level", 13);
        gameState.SetValue("TotalMinutesPlayed", (long)SaleState["PrivateSalePlayTime"] + 60);
        Assert.False(CIGSaleManager.Instance.CurrentSale.HasSale);
        gameState.SetValue("Level", 14);
        sale = CIGSaleManager.Instance.CurrentSale;
        Assert.True(sale.Private);
        Assert.InRange((sale.Expiration - DateTime.UtcNow).TotalHours, 1.9, 2);
    }

    [Fact]
    public void ServerSaleComesWithThePullSurvivesARestartAndEndsAtItsExpiry() {
        Build();
        Server.SetSale("cash,expansions", DateTime.UtcNow.AddSeconds(3));
        CIGWebService.Instance.ForcePullRequest();
        Until(() => CIGSaleManager.Instance.CurrentSale.HasSale);
        Assert.True(CIGSaleManager.Instance.CurrentSale.Cash && CIGSaleManager.Instance.CurrentSale.Expansions);
        Assert.False(CIGSaleManager.Instance.CurrentSale.Gold);

        Restart();
        Assert.True(CIGSaleManager.Instance.CurrentSale.Cash);
        var changes = new List<CIGSaleManager.Sale>();
        CIGSaleManager.Instance.SaleChanged += (old, now) => changes.Add(now);
        Until(() => changes.Exists(s => !s.HasSale));
    }

    private static void PauseFor(double seconds) {
        EngineLoop.Pause(true);
        FieldInfo pauseTime = typeof(CIGSessionRestarter).GetField("_pauseTime", BindingFlags.Instance | BindingFlags.NonPublic);
        pauseTime.SetValue(CIGSessionRestarter.Instance, (double)pauseTime.GetValue(CIGSessionRestarter.Instance) - seconds);
        EngineLoop.Pause(false);
    }

    [Fact]
    public void SessionRestartsAtTheLoadingScreenAfterALongPauseUnlessACriticalProcessHoldsIt() {
        Build();
        object process = new object();
        CIGSessionRestarter.Instance.RegisterCriticalProcess(process);
        PauseFor(61);
        Assert.NotNull(GameObject.Find("/Island"));

        CIGSessionRestarter.Instance.UnregisterCriticalProcess(process);
        PauseFor(50);
        Assert.NotNull(GameObject.Find("/Island"));
        PauseFor(61);
        Assert.Null(GameObject.Find("/Island"));
        Assert.NotNull(GameObject.Find("/LoadingScreen"));

        Seconds(3);
        Assert.Null(GameObject.Find("/LoadingScreen"));
        Assert.NotNull(GameObject.Find("/Island"));
    }
}
