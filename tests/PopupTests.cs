/*
 * Exercises the popup layer of the built main scene through its manager: requesting, queuing,
 * stacking and closing popups, the buttons and backdrops of each popup view, the HUD confirm bar,
 * road building, shop listings, currency shortfalls, widget layout, input classification and
 * analytics calls. Most tests begin with Scene, which resets the engine, builds the main scene,
 * lets it settle and empties the recorded native calls, so Calls only holds what the test itself
 * triggers. Run.Current exposes the manager's current FSM state, and the tests use it to see which
 * popup is open. Click sends OnClick to an object found by hierarchy path and then waits out the
 * close animation. Where a test must act before that animation ends, it sends OnClick directly
 * instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IXBERO.Core;
using LanvoRix;
using LanvoRix.Tracking;
using UnityEngine;
using Xunit;

/// <summary>The example's /UI (see UIScene): PopupManager with its FSM, overlay and popups, the HUD, InputManager.</summary>
[Collection("Engine")]
public class PopupTests {
    /// <summary>
    /// Reassigned by every test, because Engine.Reset replaces the scene together with its manager.
    /// </summary>
    private PopupManager _popups;

    /// <summary>
    /// The order matters: the instance is read only after BuildMain has made it, and the call log
    /// is cleared after the 0.1 s run so calls made while the scene starts up are not counted by
    /// any test.
    /// </summary>
    private void Scene() {
        Engine.Reset();
        Scenes.BuildMain();
        _popups = PopupManager.Instance;
        Run.Seconds(0.1f);
        MultiplatformManager.Instance.NativeBindings.Calls.Clear();
    }

    /// <summary>A tap on the object at path, as NGUI delivers it, and the close animation played out.</summary>
    private static void Click(string path) {
        GameObject.Find(path).SendMessage("OnClick");
        Run.Seconds(0.3f);
    }

    /// <summary>The native calls since the scene started, but analytics' one-time start.</summary>
    private static List<string> Calls { get { return MultiplatformManager.Instance.NativeBindings.Calls.FindAll(c => !c.StartsWith("GoogleAnalyticsInitialize")); } }

    /// <summary>
    /// Looked up on every read, so it always follows the island of the scene the current test
    /// built.
    /// </summary>
    private CIGGameState GameState { get { return IsometricIsland.Current(_popups).gameState; } }

    /// <summary>
    /// The scene is built by hand here instead of through Scene, so a request can be made before
    /// any frame has run.
    /// </summary>
    [Fact]
    public void RequestsQueueUntilPopupsMayOpenAndOpenOneAtATimeFirstRequestFirst() {
        Engine.Reset();
        Scenes.BuildMain();
        _popups = PopupManager.Instance;
        // The request reports false because nothing can open yet. It is still kept, and the
        // generic popup is current once 0.1 s has passed.
        Assert.False(_popups.RequestPopup<GenericPopupState>(null));
        Run.Seconds(0.1f);
        Assert.IsType<GenericPopupState>(Run.Current);
        _popups.CloseRecursive(false);

        var opened = new List<State>();
        // With opening blocked, the two plain requests wait in the order they were made.
        // RequestFirstPopup puts the exchange office ahead of both and also returns false.
        _popups.PopupsMayOpen = false;
        _popups.RequestPopup<AdInfoPopupState>(s => opened.Add(Run.Current));
        _popups.RequestPopup<ReceiveRewardPopupState>(s => opened.Add(Run.Current));
        Assert.False(_popups.RequestFirstPopup<CurrencyExchangeOfficePopupState>(s => opened.Add(Run.Current)));
        // Raising SuppressQueue before PopupsMayOpen holds the queue back. Nothing opens until
        // SuppressQueue is cleared, and then only the front entry, the exchange office, opens.
        _popups.SuppressQueue = true;
        _popups.PopupsMayOpen = true;
        Assert.Empty(opened);
        _popups.SuppressQueue = false;
        Assert.IsType<CurrencyExchangeOfficePopupState>(Assert.Single(opened));
        Assert.True(GameObject.Find("/UI/Popups/Overlay").activeSelf);
        // Setting the flag again opens the next waiting request, the ad info popup, on top of the
        // exchange office. PopupCount is 2 afterwards, so the reward request has not opened by
        // this point.
        _popups.PopupsMayOpen = true;
        Assert.IsType<AdInfoPopupState>(opened[1]);
        // The stacked popup's panel sits 100 above the one beneath it: 10 for the first and 110
        // for the second, so the newer popup draws over the older.
        Assert.Equal(10, GameObject.Find("/UI/Popups/CurrencyExchangeOfficePopup").GetComponent<UIPanel>().depth);
        Assert.Equal(110, GameObject.Find("/UI/Popups/AdInfoPopup").GetComponent<UIPanel>().depth);
        Assert.Equal(2, PopupBaseView.PopupCount);

        // Closing the whole stack returns to the HUD and destroys the popup objects, so Find
        // returns null for them. The overlay is left inactive, with its alpha tween still enabled
        // and rewound to factor 0.
        _popups.CloseRecursive(true);
        Assert.IsType<HUDState>(Run.Current);
        Assert.False(_popups.PopupIsOpen());
        Assert.Equal(0, PopupBaseView.PopupCount);
        Assert.Null(GameObject.Find("/UI/Popups/CurrencyExchangeOfficePopup"));
        TweenAlpha overlay = _popups.transform.GetChild(0).GetComponent<TweenAlpha>();
        Assert.False(overlay.gameObject.activeSelf);
        Assert.True(overlay.enabled);
        Assert.Equal(0f, overlay.tweenFactor);
    }

    [Fact]
    public void GenericPopupButtonsRunTheirActionsOnce() {
        Scene();
        int ok = 0, cancel = 0, closed = 0;
        // An ok popup has only the green button. Tapping it runs the close action once and returns
        // to the HUD.
        _popups.ShowOkPopup("icon", "Title", "Body", () => closed++);
        Assert.Equal("Body", Run.Text("/UI/Popups/GenericPopup/Body"));
        Assert.Null(GameObject.Find("/UI/Popups/GenericPopup/RedButton"));
        Click("/UI/Popups/GenericPopup/GreenButton");
        Assert.Equal(1, closed);
        Assert.IsType<HUDState>(Run.Current);

        _popups.ShowOkCancelPopup("icon", "Title", "Sure?", () => ok++, () => cancel++);
        Assert.Equal("Cancel", Run.Text("/UI/Popups/GenericPopup/RedButton/Label"));
        Click("/UI/Popups/GenericPopup/RedButton");
        Assert.Equal((0, 1), (ok, cancel));
        _popups.ShowOkCancelPopup("icon", "Title", "Sure?", () => ok++, () => cancel++);
        // A tap on the dark backdrop of an ok/cancel popup counts as cancel: cancel goes from 1 to
        // 2 and ok stays 0.
        Click("/UI/Popups/GenericPopup/BlackOverlay");
        Assert.Equal((0, 2), (ok, cancel));

        // The final false makes this popup ignore backdrop taps, so it is still the current state
        // after the click.
        _popups.RequestGenericPopup("icon", "Title", "Wait", "Go", null, () => ok++, null, () => closed++, false);
        Click("/UI/Popups/GenericPopup/BlackOverlay");
        Assert.IsType<GenericPopupState>(Run.Current);
        // While that popup is open, ShowOrUpdateGenericPopup rewrites it in place. An empty icon
        // name disables the icon sprite.
        _popups.ShowOrUpdateGenericPopup("", "Title", "Updated", "Go", null, () => ok++, null, () => closed++);
        Assert.Equal("Updated", Run.Text("/UI/Popups/GenericPopup/Body"));
        Assert.False(GameObject.Find("/UI/Popups/GenericPopup/Icon").GetComponent<UISprite>().enabled);
        // The close button runs only the close action, taking closed from 1 to 2. The green
        // button's action never runs, so ok stays 0.
        Click("/UI/Popups/GenericPopup/CloseButton");
        Assert.Equal((0, 2), (ok, closed));
        Assert.IsType<HUDState>(Run.Current);

        // ShowInfoPopup needs no button text of its own; its green button is labelled OK.
        _popups.ShowInfoPopup("Note", "Read me");
        Assert.Equal("OK", Run.Text("/UI/Popups/GenericPopup/GreenButton/Label"));
    }

    [Fact]
    public void RatingPopupsGreenButtonTracksStoresTheMarkerAndAsksToRate() {
        Scene();
        // The green button stores the shown-version marker in the game state and then makes
        // exactly two native calls.
        _popups.ShowRatingPopup();
        string body = Run.Text("/UI/Popups/GenericPopup/Body");
        Assert.StartsWith("Do you enjoy ", body);
        Click("/UI/Popups/GenericPopup/GreenButton");
        Assert.Equal("1.9.6", GameState.GetValue<string>("shownRatingPopupVersion", null));
        // The screen view is recorded before the native rating request. The request carries the
        // popup's body text as its last argument.
        Assert.Equal("GoogleAnalyticsSendView(RateGame)", Calls[0]);
        Assert.StartsWith("RateThisApp(", Calls[1]);
        Assert.EndsWith(", Rate the game, " + body + ")", Calls[1]);
        Assert.Equal(2, Calls.Count);
    }

    [Fact]
    public void AdInfoPopupCountsDownBeforeItCanClose() {
        Scene();
#pragma warning disable 612
        _popups.ShowAdInfoPopup();
#pragma warning restore 612
        // The countdown starts at 8, and the close button does not exist while it runs.
        Assert.Equal("8", Run.Text("/UI/Popups/AdInfoPopup/Seconds"));
        Assert.Null(GameObject.Find("/UI/Popups/AdInfoPopup/CloseButton"));
        // Waiting 3.05 s instead of exactly 3 s keeps the check clear of the third second's
        // boundary.
        Run.Seconds(3.05f);
        Assert.Equal("5", Run.Text("/UI/Popups/AdInfoPopup/Seconds"));
        UICamera device = GameObject.Find("/UI/Camera").GetComponent<UICamera>();
        // Escape is ignored during the countdown, so the ad popup remains the current state.
        device.Key("Escape");
        Run.Seconds(0.5f);
        Assert.IsType<AdInfoPopupState>(Run.Current);
        // Five more seconds, 8.05 in total, end the countdown: the seconds label is disabled, the
        // close button appears, and Escape then closes the popup.
        Run.Seconds(5f);
        Assert.False(GameObject.Find("/UI/Popups/AdInfoPopup/Seconds").GetComponent<UILabel>().enabled);
        Assert.NotNull(GameObject.Find("/UI/Popups/AdInfoPopup/CloseButton"));
        device.Key("Escape");
        Run.Seconds(0.5f);
        Assert.IsType<HUDState>(Run.Current);
    }

    [Fact]
    public void ExchangeOfficeShowsOneCellPerDeal() {
        Scene();
        // The exchange office makes one cell per deal in UIScene.Deals, with amounts shown with
        // thousands separators. Deal0 holds 10,000 cash for 10 gold, and no Deal2 exists.
        _popups.OpenExchangeOffice(UIScene.Deals);
        Assert.Equal(("10,000", "10"), (Run.Text("/UI/Popups/CurrencyExchangeOfficePopup/Deal0/Cash"), Run.Text("/UI/Popups/CurrencyExchangeOfficePopup/Deal0/Gold")));
        Assert.Equal("60,000", Run.Text("/UI/Popups/CurrencyExchangeOfficePopup/Deal1/Cash"));
        Assert.Null(GameObject.Find("/UI/Popups/CurrencyExchangeOfficePopup/Deal2"));
    }

    [Fact]
    public void ReceiveRewardPopupShowsTheCurrenciesWithApplauseAndTracking() {
        Scene();
        // Sound effects are switched on first, so the applause clip really plays and can be found
        // among the playing AudioSources.
        CIGAudioManager.Instance.EnableSFX(true);
        // Currencies are listed in the order given: cash fills the first slot as 1,500 and gold
        // the second as 5. Icon sprite names are the lowercase currency names.
        _popups.ShowReceiveRewardPopup(new Currencies("Cash", 1500m, "Gold", 5m));
        const string Row = "/UI/Popups/ReceiveRewardPopup/RewardRow/";
        Assert.Equal("You received", Run.Text("/UI/Popups/ReceiveRewardPopup/Title"));
        Assert.Equal(("1,500", "5"), (Run.Text(Row + "Reward1"), Run.Text(Row + "Reward2")));
        Assert.Equal("cash", GameObject.Find(Row + "Reward1/Currency1").GetComponent<UISprite>().spriteName);
        Assert.Equal("gold", GameObject.Find(Row + "Reward2/Currency2").GetComponent<UISprite>().spriteName);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.clip.name == "applause" && a.isPlaying);
        Assert.Equal("GoogleAnalyticsSendView(MoneyReceived)", Assert.Single(Calls));
        // After 0.8 s the glow has faded in to full alpha.
        Run.Seconds(0.8f);
        Assert.Equal(1f, GameObject.Find("/UI/Popups/ReceiveRewardPopup/Glow").GetComponent<SpriteRenderer>().color.a);
        // Unlike the ok/cancel popup, the reward popup stays open when its backdrop is tapped.
        Click("/UI/Popups/ReceiveRewardPopup/BlackOverlay");
        Assert.IsType<ReceiveRewardPopupState>(Run.Current);

        _popups.CloseRecursive(false);
        // With one currency, gold takes the first slot. The second slot's label and icon stay in
        // the hierarchy but are disabled.
        _popups.ShowReceiveRewardPopup(new Currencies("Gold", 7m));
        Assert.Equal("7", Run.Text(Row + "Reward1"));
        Assert.Equal("gold", GameObject.Find(Row + "Reward1/Currency1").GetComponent<UISprite>().spriteName);
        Assert.False(GameObject.Find(Row + "Reward2").GetComponent<UILabel>().enabled);
        Assert.False(GameObject.Find(Row + "Reward2/Currency2").GetComponent<UISprite>().enabled);
    }

    [Fact]
    public void HUDConfirmRunsItsHandlersAndStaysWhileOneSaysNo() {
        Scene();
        // The confirm state is switched to directly on the FSM, not requested as a popup. Its flip
        // button exists only after ShowFlipButton.
        HUDConfirmState confirm = _popups.Fsm.SwitchState<HUDConfirmState>();
        Assert.Null(GameObject.Find("/UI/HUDConfirm/FlipButton"));
        confirm.ShowFlipButton();
        confirm.SetHintText("Drag to place");
        Assert.Equal("Drag to place", Run.Text("/UI/HUDConfirm/Hint"));
        int flips = 0;
        confirm.FlipEvent += () => { flips++; return false; };
        // An OK handler that returns false keeps the confirm bar open. The flip handler still ran
        // once, and the confirm state is still current after OK.
        confirm.OKEvent += () => false;
        Click("/UI/HUDConfirm/FlipButton");
        Click("/UI/HUDConfirm/OKButton");
        Assert.Equal(1, flips);
        Assert.Same(confirm, Run.Current);
        bool cancelled = false;
        confirm.CancelEvent += () => cancelled = true;
        // Cancel runs its handler, returns to the HUD and removes the whole HUDConfirm object.
        Click("/UI/HUDConfirm/CancelButton");
        Assert.True(cancelled);
        Assert.IsType<HUDState>(Run.Current);
        Assert.Null(GameObject.Find("/UI/HUDConfirm"));
    }

    [Fact]
    public void RoadButtonsStartRoadModeThatOKKeepsAndCancelUndoes() {
        Scene();
        Builder builder = IsometricIsland.Current(_popups).GetComponent<Builder>();
        IsometricGrid grid = IsometricIsland.Current(_popups).grid;
        // The HUD road button opens the road selection popup. Choosing a road type puts the
        // builder into road mode under the confirm bar.
        Click("/UI/SafeArea/HUD/RoadButton");
        Click("/UI/Popups/RoadSelectionPopup/WalkwayButton");
        Assert.IsType<HUDConfirmState>(Run.Current);
        Assert.True(builder.isBuildingRoad);
        Assert.Equal(IslandScene.WalkwayType, builder.currentRoadType);
        // UpdateRoad places a road tile at the cell right away. OK keeps it and leaves road mode.
        builder.UpdateRoad(new GridIndex(5, 3));
        Click("/UI/HUDConfirm/OKButton");
        Assert.False(builder.isBuildingRoad);
        Assert.Equal(IslandScene.WalkwayType, grid[5, 3].Tile.GetComponent<Road>().type);

        Click("/UI/SafeArea/HUD/RoadButton");
        Click("/UI/Popups/RoadSelectionPopup/RailButton");
        Assert.Equal(IslandScene.RailType, builder.currentRoadType);
        // The rail tile exists as soon as UpdateRoad runs. Cancel then removes it and returns to
        // the HUD.
        builder.UpdateRoad(new GridIndex(6, 3));
        Assert.NotNull(grid[6, 3].Tile);
        Click("/UI/HUDConfirm/CancelButton");
        Assert.Null(grid[6, 3].Tile);
        Assert.IsType<HUDState>(Run.Current);
    }

    [Fact]
    public void ShopListsBuildingsWithPriceOrLockCustomListsAndCashDeals() {
        Scene();
        const string Item = "/UI/Popups/ShopItemsPopup/Scroll/Item";
        // Pier is the first decoration and is locked until level 2: its lock sprite shows, its
        // button is disabled and its price reads Level 2. The second item's sprite is disabled.
        _popups.OpenShopMenu(CIGEnums.ShopType.decorations);
        Assert.Equal(("Decorations", "Pier", "Level 2"), (Run.Text("/UI/Popups/ShopItemsPopup/Title"), Run.Text(Item + "0/Title"), Run.Text(Item + "0/Price")));
        Assert.True(GameObject.Find(Item + "0/Lock").GetComponent<UISprite>().enabled);
        Assert.False(GameObject.Find(Item + "0/Button").GetComponent<UIButton>().isEnabled);
        Assert.False(GameObject.Find(Item + "1").GetComponent<UISprite>().enabled);
        _popups.CloseRecursive(false);

        // The list order is kept, duplicates included, so Shop shows at both item 0 and item 3.
        // Shop costs 10 gold and House 1,000 cash.
        _popups.OpenShopWithBuildings("shop_custom_list", new List<string> { "Shop", "House", "Pier", "Shop" });
        Assert.Equal("Buildings", Run.Text("/UI/Popups/ShopItemsPopup/Title"));
        Assert.Equal(("10", "gold"), (Run.Text(Item + "0/Price"), GameObject.Find(Item + "0/CashGold").GetComponent<UISprite>().spriteName));
        Assert.Equal(("1,000", "cash"), (Run.Text(Item + "1/Price"), GameObject.Find(Item + "1/CashGold").GetComponent<UISprite>().spriteName));
        Assert.Equal("shop", GameObject.Find(Item + "3/Icon2D").GetComponent<UI2DSprite>().sprite2D.name);
        _popups.CloseRecursive(false);

        // The store's own cash packs come first once their download has arrived (StoreTests covers them).
        _popups.OpenShopMenu(CIGEnums.ShopType.cash);
        // Checks items 0 to 8 for the first one whose title is the given cash amount. First throws
        // if none match, which fails the test.
        Func<string, string> deal = cash => Enumerable.Range(0, 9).Select(i => Item + i).First(p => Run.Text(p + "/Title") == cash);
        Assert.Equal("50", Run.Text(deal("60,000") + "/IAPPrice"));
        UISprite icon = GameObject.Find(deal("60,000") + "/Icon").GetComponent<UISprite>();
        // The pack icon must fit inside 100 by 80 pixels.
        Assert.True(icon.spriteName == "cash_pack1" && icon.width <= 100 && icon.height <= 80);
        Click(deal("10,000") + "/Button");
        // The balance starts at 5,000 cash and 20 gold, as the shortfall test's numbers show.
        // Buying 10,000 cash for 10 gold gives 15,000 cash and 10 gold.
        Assert.Equal(new Currencies("Cash", 15000m, "Gold", 10m), GameState.Balance);
    }

    [Fact]
    public void YouNeedMorePaysMissingCashWithGoldOrGoesToTheBank() {
        Scene();
        var outcomes = new List<Currencies>();
        // The callback records what was spent when payment succeeds, and null when it fails.
        GameState.SpendCurrencies(new Currencies("Cash", 7500m), true, CIGEnums.CurrenciesSpentReason.Speedup, (paid, spent) => outcomes.Add(paid ? spent : null));
        Assert.IsType<MoreCashGoldPopupState>(Run.Current);
        // 7,500 cash asked for with 5,000 held leaves 2,500 missing, which costs 3 gold. Paying
        // takes all 5,000 cash plus 3 gold, leaving 0 cash and 17 gold.
        Assert.Equal(("2,500", "3"), (Run.Text("/UI/Popups/MoreCashGoldPopup/Missing"), Run.Text("/UI/Popups/MoreCashGoldPopup/GreenButton/Label")));
        Click("/UI/Popups/MoreCashGoldPopup/GreenButton");
        Assert.Equal(new Currencies("Cash", 5000m, "Gold", 3m), Assert.Single(outcomes));
        Assert.Equal(new Currencies("Cash", 0m, "Gold", 17m), GameState.Balance);

        // A shortfall this large is not offered for gold. The button sends the player to the bank,
        // the callback gets a failed payment, and the cash shop opens.
        GameState.SpendCurrencies(new Currencies("Cash", 100000m), true, CIGEnums.CurrenciesSpentReason.Speedup, (paid, spent) => outcomes.Add(paid ? spent : null));
        Assert.Equal("Go to the bank", Run.Text("/UI/Popups/MoreCashGoldPopup/GreenButton/Label"));
        Click("/UI/Popups/MoreCashGoldPopup/GreenButton");
        Assert.Null(outcomes[1]);
        Assert.IsType<ShopItemsPopupState>(Run.Current);
        Assert.Equal("Cash", Run.Text("/UI/Popups/ShopItemsPopup/Title"));
    }

    [Fact]
    public void WidgetsLayOutToggleFollowTheSafeAreaAndLinkScrollViews() {
        Scene();
        _popups.ShowReceiveRewardPopup(new Currencies("Cash", 1500m, "Gold", 5m));
        GameObject row = GameObject.Find("/UI/Popups/ReceiveRewardPopup/RewardRow");
        // Reposition is sent as a message so the row lays out again, and the 0.1 s wait lets the
        // layout apply.
        row.SendMessage("Reposition");
        Run.Seconds(0.1f);
        // "1,500" is 50 pixels wide, "5" as wide as its 40 pixel icon: 50 + 20 padding + 40 centred, 10 padding round.
        Assert.Equal(-30f, GameObject.Find("/UI/Popups/ReceiveRewardPopup/RewardRow/Reward1").transform.localPosition.x, 3);
        // The 130 pixel row is centred, so its left edge is at -65. Reward1's centre is -65 + 10 +
        // 25 = -30, and Reward2's is -65 + 10 + 50 + 20 + 20 = 35.
        Assert.Equal(35f, GameObject.Find("/UI/Popups/ReceiveRewardPopup/RewardRow/Reward2").transform.localPosition.x, 3);
        // The background spans the full row: 10 + 50 + 20 + 40 + 10 = 130.
        Assert.Equal(130, GameObject.Find("/UI/Popups/ReceiveRewardPopup/RewardBackground").GetComponent<UISprite>().width);
        UIWidget reward1 = GameObject.Find("/UI/Popups/ReceiveRewardPopup/RewardRow/Reward1").GetComponent<UIWidget>();
        reward1.pivot = UIWidget.Pivot.Top;
        row.SendMessage("Reposition");
        Run.Seconds(0.1f);
        // A top pivot sits half the 40 pixel height of label and icon above the row's middle.
        Assert.Equal(20f, reward1.transform.localPosition.y, 3);

        UIToggleImages toggle = GameObject.Find("/UI/Popups/ReceiveRewardPopup/RewardRow/Reward2/Currency2").GetComponent<UIToggleImages>();
        // Toggling off switches the target sprite to cash. Disabling the component then hides the
        // target.
        toggle.Toggle(false);
        Assert.Equal("cash", toggle.target.spriteName);
        toggle.enabled = false;
        Assert.False(toggle.target.enabled);

        _popups.OpenShopMenu(CIGEnums.ShopType.cash);
        Run.Seconds(0.1f);
        // Each item's drag forwarder is linked to the popup's scroll view, so dragging an item
        // scrolls the list.
        Assert.Same(GameObject.Find("/UI/Popups/ShopItemsPopup/Scroll").GetComponent<UIScrollView>(), GameObject.Find("/UI/Popups/ShopItemsPopup/Scroll/Item0").GetComponent<UIDragScrollView>().scrollView);

        _popups.CloseRecursive(false);
        UIWidget area = GameObject.Find("/UI/SafeArea").GetComponent<UIWidget>();
        Assert.Equal(1280, area.width);
        // The safe area is read during the frame that follows the orientation change. The screen
        // values are restored before the asserts, so the widget's size shows what it read during
        // that frame.
        Screen.safeArea = new Rect(44f, 0f, 1192f, 700f);
        Screen.orientation = ScreenOrientation.LandscapeRight;
        Run.Seconds(0.1f);
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        Screen.safeArea = new Rect(0f, 0f, Screen.width, Screen.height);
        Assert.Equal((1192, 700), (area.width, area.height));
        // The left edge 44 becomes 44 - 1280 / 2 = -596 relative to the screen centre.
        Assert.Equal((-596f, -360f), (area.WorldRect.x, area.WorldRect.y));
        // Disabling the safe-area fitter leaves the last size it applied in place.
        GameObject.Find("/UI/SafeArea").GetComponent<CIG.NGUISafeArea>().Disable();
        Run.Seconds(0.1f);
        Assert.Equal((1192, 700), (area.width, area.height));
    }

    /// <summary>
    /// Yields a fixed transaction only when asked for the transaction tracking type, and null for
    /// any other target. Only the purchase call therefore comes from this event.
    /// </summary>
    private class Purchase : IGameEvent {
        public ITrackingEvent Convert(ITrackingEvent target) {
            return target is GoogleTransaction ? new GoogleTransaction { OrderId = "o1", ProductId = "gold1", Name = "Gold", Category = "shop", Euros = 1.99 } : null;
        }

        public List<ITrackingEvent> ConvertToMany(ITrackingEvent target) {
            return null;
        }
    }

    [Fact]
    public void InputManagerFlagsPressesThatHitNoWidgetAndAnalyticsGetsTrackedEvents() {
        Scene();
        UICamera camera = GameObject.Find("/UI/Camera").GetComponent<UICamera>();
        // A press that lands on a HUD widget is not game input. A press that hits no widget is.
        camera.Press("/UI/SafeArea/HUD/RoadButton");
        Assert.False(InputManager.Instance.IsGameInput);
        camera.Press(null);
        Assert.True(InputManager.Instance.IsGameInput);
        // Releasing does not clear the flag at once; it is still set until 0.05 s have passed.
        camera.Release(null);
        Assert.True(InputManager.Instance.IsGameInput);
        Run.Seconds(0.05f);
        Assert.False(InputManager.Instance.IsGameInput);
        bool scrolled = false;
        // This local routine runs up to its first yield right away and finishes during the next
        // frame. It reads the flag mid-frame, so a scroll counts as game input during its frame
        // and the flag is cleared by the frame's end.
        IEnumerator DuringTheFrame() { yield return null; scrolled = InputManager.Instance.IsGameInput; }
        camera.Scroll("0.5");
        InputManager.Instance.StartCoroutine(DuringTheFrame());
        EngineLoop.Frame(0.02f);
        Assert.True(scrolled);
        Assert.False(InputManager.Instance.IsGameInput);

        // Each tracked event becomes one native analytics call, in the order tracked. The MinGold
        // call puts the amount last.
        Trackers.Instance.Track(new ScreenView("Shop"));
        Trackers.Instance.Track(new MinGold("Speedup construction", 3, "House"));
        Trackers.Instance.Track(new Purchase());
        Assert.Equal(new[] { "GoogleAnalyticsSendView(Shop)", "GoogleAnalyticsSendEvent(MinGold, Speedup construction, House, 3)", "GoogleAnalyticsSendPurchase(o1, gold1, Gold, shop, 1.99)" }, Calls);
    }

    [Fact]
    public void ClosingDuringTheAnimationRunsTheCallbackOnceAndStackedPopupsGoBackInOrder() {
        Scene();
        int closed = 0;
        _popups.ShowOkPopup("", "T", "B", () => closed++);
        // The exchange office opens over the ok popup. Closing the office returns to the generic
        // popup, which is still there.
        _popups.OpenExchangeOffice(UIScene.Deals);
        Assert.NotNull(GameObject.Find("/UI/Popups/GenericPopup"));
        Click("/UI/Popups/CurrencyExchangeOfficePopup/CloseButton");
        Assert.IsType<GenericPopupState>(Run.Current);
        Assert.Equal(1, PopupBaseView.PopupCount);
        // Two taps and a full close sent before the close animation ends still run the close
        // action only once.
        GameObject.Find("/UI/Popups/GenericPopup/GreenButton").SendMessage("OnClick");
        GameObject.Find("/UI/Popups/GenericPopup/GreenButton").SendMessage("OnClick");
        _popups.CloseRecursive(true);
        Run.Seconds(0.5f);
        Assert.Equal(1, closed);
        Assert.Equal(0, PopupBaseView.PopupCount);

        _popups.ShowReceiveRewardPopup(new Currencies("Gold", 1m));
        // Collect starts closing the reward popup, and the office is opened while it closes. Once
        // the office closes, the state returns to the HUD, not to the reward popup.
        GameObject.Find("/UI/Popups/ReceiveRewardPopup/CollectButton").SendMessage("OnClick");
        _popups.OpenExchangeOffice(UIScene.Deals);
        Run.Seconds(1f);
        Assert.IsType<CurrencyExchangeOfficePopupState>(Run.Current);
        Assert.Null(GameObject.Find("/UI/Popups/ReceiveRewardPopup"));
        Click("/UI/Popups/CurrencyExchangeOfficePopup/CloseButton");
        Assert.IsType<HUDState>(Run.Current);
        Assert.Equal(0, PopupBaseView.PopupCount);
    }

    [Fact]
    public void ClosingYouNeedMoreTellsTheCallerOnce() {
        Scene();
        int outcomes = 0;
        // Gold itself is short, so there is nothing to convert: the button offers the bank. The
        // close button followed by a backdrop tap reports one failed payment.
        _popups.OpenYouNeedMore(new Currencies("Gold", 5m), true, CIGEnums.CurrenciesSpentReason.Speedup, (paid, gold) => { outcomes++; Assert.False(paid); });
        Assert.Equal("Go to the bank", Run.Text("/UI/Popups/MoreCashGoldPopup/GreenButton/Label"));
        GameObject.Find("/UI/Popups/MoreCashGoldPopup/CloseButton").SendMessage("OnClick");
        Click("/UI/Popups/MoreCashGoldPopup/BlackOverlay");
        Assert.Equal(1, outcomes);
    }
}
