/*
 * Drives shop and web flows through a built island scene and the local game server from
 * StoreScene. The flows are sales triggered by tutorial, level and play time or pushed by the
 * server, session restarts after long pauses, product loading and retries, paid purchases and
 * their verification, the newsletter popup, and code redemption in the social popup. Helpers build
 * the scene, advance game time in one-second frames, click or type into UI objects found by path,
 * and reach private fields by reflection. One of those fields is the web service's server URL,
 * which tests point at a disposed server to make requests fail. Several tests read or rewind saved
 * state directly in storage dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using CIG;
using IXBERO.Storage;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class StoreTests {
    /// <summary>
    /// The server is static and shared across tests, so tests reset the settings they change, such
    /// as the sale in Build and the friend-code limit.
    /// </summary>
    private static GameServer.Server Server {
        get { return StoreScene.Server; }
    }

    /// <summary>A fresh island scene (the server without a sale) after its first frame.</summary>
    private static void Build() {
        Engine.Reset();
        // Clears any sale left on the shared server by an earlier test before the scene is built.
        Server.SetSale(string.Empty, DateTime.MinValue);
        Scenes.Register();
        Scenes.BuildMain();
        EngineLoop.Frame(0.1f);
    }

    /// <summary>Game time in one-second frames.</summary>
    private static void Seconds(int seconds) {
        // Each iteration is one frame with a one-second delta, so Seconds(61) runs 61 frames.
        for (int i = 0; i < seconds; i++) EngineLoop.Frame(1f);
    }

    private static void Restart() {
        Run.Restart();
        // One frame after the restart lets the scene's managers start before the test reads them.
        EngineLoop.Frame(0.1f);
    }

    private static Dictionary<string, object> SaleState {
        // The sale manager's saved values, which tests read and move back in time.
        get { return Storage.Get(StorageLifecycle.Game).GetDictionary("SaleManager"); }
    }

    [Fact]
    public void PrivateSaleIsLongOnceTheTutorialIsDoneAtLevel12ThenShortAfterThreeDaysTwoLevelsAndAnHour() {
        Build();
        var gameState = CIGGameState.Instance;
        gameState.SetValue("Level", 12);
        Seconds(61);
        // Level 12 alone is not enough: with the tutorial unfinished, no sale appears after a
        // minute.
        Assert.False(CIGSaleManager.Instance.CurrentSale.HasSale);

        CIGTutorialManager.State[CIGTutorialManager.FinishedKey] = true;
        Seconds(60);
        CIGSaleManager.Sale sale = CIGSaleManager.Instance.CurrentSale;
        Assert.True(sale.Private && sale.Cash && sale.Gold);
        // The long sale lasts about 36 hours; the range allows for the frames already played.
        Assert.InRange((sale.Expiration - DateTime.UtcNow).TotalHours, 35.9, 36);

        // Three days later, the long sale over: the saved times move back.
        SaleState["PrivateSaleTimestamp"] = DateTime.UtcNow.AddDays(-3).Ticks;
        SaleState["PrivateSaleExpiration"] = DateTime.UtcNow.AddDays(-1).Ticks;
        Restart();
        Assert.False(CIGSaleManager.Instance.CurrentSale.HasSale);
        gameState = CIGGameState.Instance;
        gameState.SetValue("Level", 13);
        // Play time is set to 60 minutes past the value saved when the last private sale began.
        // Level 13 is still one short of two levels up, so no sale yet.
        gameState.SetValue("TotalMinutesPlayed", (long)SaleState["PrivateSalePlayTime"] + 60);
        Assert.False(CIGSaleManager.Instance.CurrentSale.HasSale);
        gameState.SetValue("Level", 14);
        sale = CIGSaleManager.Instance.CurrentSale;
        Assert.True(sale.Private);
        // The short sale lasts about 2 hours.
        Assert.InRange((sale.Expiration - DateTime.UtcNow).TotalHours, 1.9, 2);
    }

    [Fact]
    public void ServerSaleComesWithThePullSurvivesARestartAndEndsAtItsExpiry() {
        Build();
        // The user key appears once the first pull has finished; only then is the sale set and a
        // forced pull sent.
        Run.Until(() => CIGWebService.Instance.UserKey != null);
        // The sale covers cash and expansions and ends four seconds from now.
        Server.SetSale("cash,expansions", DateTime.UtcNow.AddSeconds(4));
        CIGWebService.Instance.ForcePullRequest();
        Run.Until(() => CIGSaleManager.Instance.CurrentSale.HasSale);
        Assert.True(CIGSaleManager.Instance.CurrentSale.Cash && CIGSaleManager.Instance.CurrentSale.Expansions);
        Assert.False(CIGSaleManager.Instance.CurrentSale.Gold);

        Restart();
        // The cash sale is still in effect after the restart.
        Assert.True(CIGSaleManager.Instance.CurrentSale.Cash);
        var changes = new List<CIGSaleManager.Sale>();
        CIGSaleManager.Instance.SaleChanged += (old, now) => changes.Add(now);
        // Completes once SaleChanged reports a sale without HasSale, which happens after the
        // four-second expiry passes.
        Run.Until(() => changes.Exists(s => !s.HasSale));
    }

    /// <summary>
    /// Moves the restarter's private pause timestamp back by the given seconds while paused, so
    /// unpausing looks as if that much time had passed. The field is unboxed as double.
    /// </summary>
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
        // While a critical process is registered, even a 61-second pause leaves the island in
        // place.
        CIGSessionRestarter.Instance.RegisterCriticalProcess(process);
        PauseFor(61);
        Assert.NotNull(GameObject.Find("/Island"));

        CIGSessionRestarter.Instance.UnregisterCriticalProcess(process);
        // 50 seconds keeps the island and 61 seconds replaces it with the loading screen, so the
        // restart threshold lies between the two.
        PauseFor(50);
        Assert.NotNull(GameObject.Find("/Island"));
        PauseFor(61);
        Assert.Null(GameObject.Find("/Island"));
        Assert.NotNull(GameObject.Find("/LoadingScreen"));

        // After three seconds, the loading screen gives way to a rebuilt island.
        Seconds(3);
        Assert.Null(GameObject.Find("/LoadingScreen"));
        Assert.NotNull(GameObject.Find("/Island"));
    }

    private static IAPStore<VCISStoreProduct> Store {
        get { return CIGStoreManager.Instance.Store; }
    }

    private static void Loaded() {
        // TrueForAll is true for an empty list, so this waits for initialization and prices, not
        // for products to exist.
        Run.Until(() => Store.IsInitialized && Store.Products.TrueForAll(p => p.FormattedPrice != null));
    }

    private static void Click(string path) {
        // GameObject.Find returns null for a missing path, and calling SendMessage on that throws
        // NullReferenceException.
        GameObject.Find(path).SendMessage("OnClick");
    }

    private static void Type(string path, string text) {
        GameObject.Find(path).GetComponent<UIInput>().value = text;
    }

    /// <summary>Closes the generic popup with its green button and gives its body text.</summary>
    private static string GenericBody() {
        Run.Until(() => Run.Current is GenericPopupState);
        string body = Run.Text("/UI/Popups/GenericPopup/Body");
        Click("/UI/Popups/GenericPopup/GreenButton");
        // Waiting until the popup is gone means the caller sees the state beneath it.
        Run.Until(() => !(Run.Current is GenericPopupState));
        return body;
    }

    private static CIGPurchaseData[] Queue() {
        object queue;
        // TryGetValue leaves queue null when nothing is stored, and the "as" cast turns null or
        // another type into an empty array.
        Storage.Get(StorageLifecycle.Game).GetDictionary("PurchaseVerification").TryGetValue("UnverifiedPurchases", out queue);
        return queue as CIGPurchaseData[] ?? new CIGPurchaseData[0];
    }

    /// <summary>The web service's serialized server address.</summary>
    private static string ServerUrl {
        // Reads the private field by reflection; the setter writes it through Scenes.Set.
        get { return (string)typeof(CIGWebService).GetField("_serverUrl", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(CIGWebService.Instance); }
        set { Scenes.Set(CIGWebService.Instance, "_serverUrl", value); }
    }

    /// <summary>The address of a server that has gone: requests to it fail.</summary>
    private static string DeadServer() {
        // Requests to the address of a disposed server are expected to fail, which is how tests
        // simulate an unreachable server.
        var server = new GameServer.Server();
        server.Dispose();
        return server.Url;
    }

    [Fact]
    public void StoreLoadsTheServersProductsWithStorePricesRefreshesAfter900SecondsAndTheShopShowsThePacks() {
        Build();
        Loaded();
        // The products come in the server's order.
        Assert.Equal(new[] { "cash_pack_1", "gold_pack_1", "starter_pack", "cash_pack_2", "gold_pack_2" }, Store.Products.ConvertAll(p => p.Identifier));
        Assert.Equal("€ 4,99", Store.Products[3].FormattedPrice);

        Server.SetSale("gold", DateTime.UtcNow.AddHours(1));
        // There is no reload at 899 seconds. Two more seconds pass the 900-second mark, after
        // which the reload brings in the server's gold sale.
        Seconds(899);
        Assert.DoesNotContain(Store.Products, p => p.IsSale);
        Seconds(2);
        Run.Until(() => Store.Products.Exists(p => p.IsSale));
        Loaded();

        PopupManager.Instance.OpenShopMenu(CIGEnums.ShopType.gold);
        EngineLoop.Frame(0.1f);
        ShopItem cell = GameObject.Find("/UI/Popups/ShopItemsPopup/Scroll/Item0").GetComponent<ShopItem>();
        Assert.Equal("gold_pack1", cell.Icon.spriteName);
        Assert.Equal("€ 1,99", cell._iapPrice.text);
        Assert.True(cell.SaleBanner.enabled);
        // Re-initializing the cell with other info turns the banner off, so Init resets it and
        // does not only switch it on.
        cell.Init(new ShopItem.ShopItemInfo("100", "cash_pack1", "5", null), null);
        Assert.False(cell.SaleBanner.enabled);
        Assert.Equal("€ 2,99", Run.Text("/UI/Popups/ShopItemsPopup/StarterPackage/Price"));
    }

    [Fact]
    public void StoreRetriesAfterAFailedLoad() {
        Engine.Reset();
        Scenes.BuildMain();
        // The real URL is kept so it can be restored once the first load has failed.
        string url = ServerUrl;
        ServerUrl = DeadServer();
        EngineLoop.Frame(0.1f);
        Run.Until(() => Store.LoadingError == IAPStoreError.ConnectionError);
        ServerUrl = url;
        // With the server back, the store is still not loaded after 59 seconds, but it is loaded
        // after two more.
        Seconds(59);
        Assert.False(Store.IsInitialized);
        Seconds(2);
        Loaded();
        Assert.Equal(IAPStoreError.None, Store.LoadingError);
    }

    [Fact]
    public void BuyingInTheShopGivesNothingUnpaidAndOncePaidQueuesVerifiesConsumesAndTellsListeners() {
        Build();
        Loaded();
        var consumed = new List<VCISStoreProduct>();
        CIGStoreManager.Instance.IAPShopProductConsumer.ProductConsumedEvent += consumed.Add;
        decimal cash = CIGGameState.Instance.Balance.GetValue("Cash");
        PopupManager.Instance.OpenShopMenu(CIGEnums.ShopType.cash);
        EngineLoop.Frame(0.1f);
        // Without an accepted payment, the click grants no cash, consumes nothing and queues no
        // purchase.
        Click("/UI/Popups/ShopItemsPopup/Scroll/Item0/Button");
        Assert.Equal(cash, CIGGameState.Instance.Balance.GetValue("Cash"));
        Assert.Empty(consumed);
        Assert.Empty(Queue());

        IAP.AcceptNextPayment();
        Click("/UI/Popups/ShopItemsPopup/Scroll/Item0/Button");
        // The paid click adds 1000000 cash, reports the product once to ProductConsumedEvent and
        // queues one purchase for verification.
        Assert.Equal(cash + 1000000m, CIGGameState.Instance.Balance.GetValue("Cash"));
        Assert.Equal("cash_pack_1", Assert.Single(consumed).Identifier);
        Assert.Equal("cash_pack_1", Assert.Single(Queue()).sku);
    }

    [Fact]
    public void VerificationKeepsQueuedPurchasesOverARestartDropsThemOnOkOrErrorAndRetriesWithoutAnAnswer() {
        Build();
        Loaded();
        foreach (string id in new[] { "cash_pack_1", "gold_pack_1" }) {
            IAP.AcceptNextPayment();
            // Buys through the purchase handler directly, bypassing the shop UI.
            CIGStoreManager.Instance.PurchaseHandler.BuyProduct(Store.Products.Find(p => p.Identifier == id));
        }
        Restart();
        CIGPurchaseData[] queue = Queue();
        Assert.Equal(2, queue.Length);
        // Only the first order is confirmed on the server, so the second is answered as not
        // verified.
        Server.ConfirmOrder(queue[0].orderId);
        var results = new List<string>();
        CIGPurchaseVerificationManager.Instance.purchaseVerifiedEvent += (purchase, verified) => results.Add(purchase.sku + " " + verified);
        // Both answers remove their purchase from the queue, and a verified purchase marks the
        // user as paying in the shared ad state.
        Seconds(31);
        Run.Until(() => results.Count == 2);
        Assert.Equal(new[] { "cash_pack_1 True", "gold_pack_1 False" }, results);
        Assert.Empty(Queue());
        Assert.True(LanvoRix.Singleton<LanvoRix.Ads.SharedAdState>.Instance.IsPayingUser);

        Loaded();
        string url = ServerUrl;
        ServerUrl = DeadServer();
        IAP.AcceptNextPayment();
        CIGStoreManager.Instance.PurchaseHandler.BuyProduct(Store.Products[0]);
        // With the server dead, 21 seconds of frames plus about one second of real time in short
        // frames let the attempt fail. Without an answer, the purchase stays queued.
        Seconds(21);
        for (DateTime end = DateTime.UtcNow.AddSeconds(1); DateTime.UtcNow < end; Thread.Sleep(10)) EngineLoop.Frame(0.05f);
        Assert.Single(Queue());
        ServerUrl = url;
        Server.ConfirmOrder(Queue()[0].orderId);
        // With the server restored and the order confirmed, 600 seconds of frames reach a retry
        // that empties the queue.
        Seconds(600);
        Run.Until(() => results.Count == 3);
        Assert.Empty(Queue());
    }

    [Fact]
    public void NewsletterChecksNameAndAddressShowsTheServersAnswerAndCannotCloseWhileBusy() {
        Build();
        int registered = 0;
        // The first callback counts successful registrations.
        PopupManager.Instance.RequestPopup<NewsletterPopupState>(s => ((NewsletterPopupState)s).SetCallbacks(() => registered++, null));
        EngineLoop.Frame(0.1f);
        const string popup = "/UI/Popups/NewsletterPopup/";
        Click(popup + "SubmitButton");
        Assert.Equal(Localization.Get("register_enter_name"), GenericBody());
        Type(popup + "Name", "Ann");
        // An address without "@" is rejected before any request is sent.
        Type(popup + "Email", "ann.example.org");
        Click(popup + "SubmitButton");
        Assert.Equal(Localization.Get("register_enter_emailaddress"), GenericBody());

        // This address passes the local check but the server rejects it. While the request runs,
        // Close is ignored and Submit is disabled, and afterwards the error popup appears over the
        // still-open newsletter popup.
        Type(popup + "Email", "ann@example");
        Click(popup + "SubmitButton");
        Click(popup + "CloseButton");
        Assert.False(GameObject.Find(popup + "SubmitButton").GetComponent<UIButton>().isEnabled);
        Assert.Equal(Localization.Get("SSP_ERROR"), GenericBody());
        Assert.IsType<NewsletterPopupState>(Run.Current);

        Type(popup + "Email", "ann@example.org");
        Click(popup + "SubmitButton");
        // A valid address gets the success text with the address filled in, then returns to the
        // HUD, and the server lists the address.
        Assert.Equal(string.Format(Localization.Get("register_success_confirmation"), "ann@example.org"), GenericBody());
        Run.Until(() => Run.Current is HUDState);
        Assert.Contains("ann@example.org", Server.Newsletter);
        Assert.True(registered > 0);
    }

    /// <summary>Redeems code in the social popup; gives the info popup's text, "reward" or "open" (still open).</summary>
    private static string Redeem(string code) {
        if (!(Run.Current is SocialPopupState)) PopupManager.Instance.RequestPopup<SocialPopupState>(null);
        EngineLoop.Frame(0.1f);
        Type("/UI/Popups/SocialPopup/Code", code);
        Click("/UI/Popups/SocialPopup/RedeemButton");
        UIButton button = GameObject.Find("/UI/Popups/SocialPopup/RedeemButton").GetComponent<UIButton>();
        // Waits until the redeem button is enabled again or the social popup has closed.
        Run.Until(() => button.enabled || !(Run.Current is SocialPopupState));
        for (int i = 0; i < 10; i++) EngineLoop.Frame(0.05f); // a closing popup animates out
        if (Run.Current is SocialPopupState) return "open";
        // Any state other than the social or reward popup is treated as a generic popup, whose
        // body text is returned.
        if (!(Run.Current is ReceiveRewardPopupState)) return GenericBody();
        Click("/UI/Popups/ReceiveRewardPopup/CollectButton");
        Run.Until(() => Run.Current is HUDState);
        return "reward";
    }

    private static string FriendCode(string device) {
        // A pull for the device makes the server assign its key, which the test can then redeem as
        // a friend code.
        using (var client = new HttpClient()) client.GetStringAsync(Server.Url + "pull?device=" + device).Wait();
        return Server.KeyOf(device);
    }

    [Fact]
    public void SocialShowsTheFriendCodeAfterThePullAndAnswersEveryRedeemOutcome() {
        Build();
        PopupManager.Instance.RequestPopup<SocialPopupState>(null);
        // Before the first pull completes, the friend-code field shows the loading text.
        Assert.Equal(Localization.Get("social_loading"), Run.Text("/UI/Popups/SocialPopup/FriendCode"));
        Run.Until(() => CIGWebService.Instance.UserKey != null);
        Assert.Equal(CIGWebService.Instance.UserKey, Run.Text("/UI/Popups/SocialPopup/FriendCode"));

        Server.AddGiftCode("old", "Gold:1", DateTime.UtcNow.AddDays(-1));
        Server.AddGiftCode("gift", "Gold:7,Cash:300", DateTime.UtcNow.AddDays(1));
        Server.AddGiftCode("nothing", "", DateTime.UtcNow.AddDays(1));
        // A limit of 1 lets the single redemption by friend-c fill the popular code.
        Server.FriendCodeLimit = 1;
        string popular = FriendCode("friend-a"), friend = FriendCode("friend-b"), other = FriendCode("friend-c");
        using (var client = new HttpClient()) client.GetStringAsync(Server.Url + "redeem?device=friend-c&code=" + popular).Wait();
        decimal gold = CIGGameState.Instance.Balance.GetValue("Gold");

        Assert.Equal(Localization.Get("social_code_unknown", true), Redeem("NO-SUCH-CODE"));
        Assert.Equal(Localization.Get("social_code_expired", true), Redeem("old"));
        Assert.Equal("reward", Redeem("gift"));
        Assert.Equal(gold + 7m, CIGGameState.Instance.Balance.GetValue("Gold"));
        Assert.Equal(Localization.Get("social_code_already_used_giftcode", true), Redeem("gift"));
        // The popular code is at its limit. The next friend code is rewarded, and a further friend
        // code is refused because this player already redeemed one.
        Assert.Equal(Localization.Get("social_code_maximum_reached", true), Redeem(popular));
        Assert.Equal("reward", Redeem(friend));
        Assert.Equal(Localization.Get("social_code_already_used_friendcode", true), Redeem(other));
        // A code with an empty reward shows no popup and leaves the social popup open.
        Assert.Equal("open", Redeem("nothing"));
        ServerUrl = DeadServer();
        Assert.Equal(Localization.Get("social_code_error", true), Redeem("gift"));
        // Restores the shared server's friend-code limit for later tests.
        Server.FriendCodeLimit = 5;
    }
}
