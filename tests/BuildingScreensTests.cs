/*
 * Tests of the building popup, the shop list, expansion purchase, mission balloons and plings, run
 * on the main scene at 30 frames per second. Scene resets the engine, seeds the random generator,
 * calls VideoAdNetwork.Fail and builds the scene; every test starts with it. Click sends OnClick
 * as input would, then runs frames so that popup tweens finish. The Shop, Cash and Gold properties
 * read live state, so they stay correct after a demolish, a move or a restart. Tracked counts
 * recorded native binding calls, and tests compare the count before and after an action to see one
 * new call.
 */
using System.Linq;
using IXBERO.Core;
using LanvoRix;
using LanvoRix.Ads;
using UnityEngine;
using Xunit;

/// <summary>
/// The example's building screens (see BuildingScreensScene): the Shop at (6,4) carries the activate-hint balloon,
/// the House at (4,4) the missing-rails balloon; expansion blocks at (10,1) 1x4 and (6,8) 3x1. Start: 5000 cash, 20 gold.
/// </summary>
[Collection("Engine")]
public class BuildingScreensTests {
    /// <summary>
    /// Path prefix of the popups; child paths are appended to it.
    /// </summary>
    private const string Popups = "/UI/Popups/";
    private CIGGameState _game;
    private IsometricGrid _grid;

    /// <summary>
    /// The fixed seed 7 makes the scene's random choices the same on each run. The two frames let
    /// the freshly built objects start.
    /// </summary>
    private void Scene() {
        Engine.Reset();
        UnityEngine.Random.InitState(7);
        VideoAdNetwork.Fail();
        Scenes.BuildMain();
        _game = GameObject.Find("/Island").GetComponent<CIGGameState>();
        _grid = IsometricIsland.Current(_game).grid;
        Frames(2);
    }

    /// <summary>
    /// Each frame is 1/30 s, so 30 frames make one second of frame time.
    /// </summary>
    private static void Frames(int count) {
        for (int i = 0; i < count; i++) EngineLoop.Frame(1f / 30f);
    }

    /// <summary>A tap or click on the object at path, then the popups' tweens run out.</summary>
    private static void Click(string path) {
        // Ten frames, about a third of a second, let opening and closing tweens run out.
        GameObject.Find(path).SendMessage("OnClick", null);
        Frames(10);
    }

    private decimal Cash { get { return _game.Balance.GetValue("Cash"); } }
    private decimal Gold { get { return _game.Balance.GetValue("Gold"); } }

    /// <summary>
    /// This reads whatever the cell (6,4) holds on each access; after a demolish that cell holds no
    /// tile.
    /// </summary>
    private CIGBuilding Shop { get { return _grid[6, 4].Tile.GetComponent<CIGBuilding>(); } }

    private Builder Builder { get { return _game.GetComponent<Builder>(); } }

    /// <summary>
    /// Counts recorded native calls whose text contains what; tests compare this before and after
    /// an action.
    /// </summary>
    private static int Tracked(string what) {
        return MultiplatformManager.Instance.NativeBindings.Calls.Count(c => c.Contains(what));
    }

    /// <summary>
    /// The activate-hint balloon opens the building popup, and the assert checks that the popup
    /// belongs to the shop.
    /// </summary>
    private void OpenShopPopup() {
        Click("/Island/Grid/Shop/ActivateHint");
        Assert.Same(Shop, ((BuildingPopupState)Run.Current).Building);
    }

    [Fact]
    public void BuildingInfoRefreshesWhileOpenAndStopsOnLeave() {
        Scene();
        OpenShopPopup();
        UILabel label = GameObject.Find(Popups + "BuildingPopup/Info").GetComponent<UILabel>();
        string info = label.text;
        Assert.Equal("Shop", Run.Text(Popups + "BuildingPopup/Title"));
        // The two-second jump changes the construction time left, and 45 frames (1.5 s) give the
        // open popup time to redraw its info label.
        IXBERO.Scheduling.Timing.Instance.MakeTimeJump(System.TimeSpan.FromSeconds(2));
        Frames(45);
        Assert.NotEqual(info, label.text);
        Click(Popups + "BuildingPopup/CloseButton");
        Assert.IsType<HUDState>(Run.Current);
        // A marker text: if the closed popup still refreshed, the 60 frames (2 s) would overwrite
        // it.
        label.text = "left";
        Frames(60);
        Assert.Equal("left", label.text);
    }

    /// <summary>
    /// Finishing the construction costs 1 gold (20 → 19). An upgrade of one hour then costs 2 gold
    /// (19 → 17). Each speedup adds one tracked call of its own kind.
    /// </summary>
    [Fact]
    public void SpeedupWithGoldCostsByTheMinutesLeftAndTracksTheGold() {
        Scene();
        int tracked = Tracked("Speedup construction");
        OpenShopPopup();
        Click(Popups + "BuildingPopup/SpeedupGoldButton");
        Assert.Equal(BuildingState.Normal, Shop.state);
        Assert.Equal(19m, Gold);
        Assert.Equal(tracked + 1, Tracked("Speedup construction"));
        Assert.IsType<HUDState>(Run.Current);
        // A one-hour upgrade time gives a known time left for the next speedup's price.
        Shop.upgradeTime = 3600f;
        Assert.True(Shop.StartUpgrade());
        tracked = Tracked("Speedup upgrade");
        OpenShopPopup();
        Click(Popups + "BuildingPopup/SpeedupGoldButton");
        Assert.Equal(17m, Gold);
        Assert.Equal(tracked + 1, Tracked("Speedup upgrade"));
    }

    /// <summary>
    /// The construction speedup costs the 750 minimum (5000 → 4250). For the upgrade, a tenth of
    /// 20000 per hour over one hour is 2000, so 4250 − 2000 = 2250. The range allows up to 2251
    /// because the frames in between shorten the time left.
    /// </summary>
    [Fact]
    public void SpeedupWithCashCostsAtLeast750ElseATenthOfTheProfitOverTheTimeLeft() {
        Scene();
        OpenShopPopup();
        Click(Popups + "BuildingPopup/SpeedupCashButton");
        Assert.Equal(BuildingState.Normal, Shop.state);
        Assert.Equal(4250m, Cash);
        Shop.profitPerHour = new Currencies("Cash", 20000m);
        Shop.upgradeTime = 3600f;
        Assert.True(Shop.StartUpgrade());
        OpenShopPopup();
        Click(Popups + "BuildingPopup/SpeedupCashButton");
        Assert.Equal(2, Shop.level);
        Assert.InRange(Cash, 2250m, 2251m);
    }

    [Fact]
    public void SpeedupWithVideoIsFreeAndOnlyForAFullyWatchedVideo() {
        Scene();
        OpenShopPopup();
        Click(Popups + "BuildingPopup/SpeedupVideoButton");
        // A video that is not fully watched leaves the construction running.
        VideoAdNetwork.Finish(false, "speedup");
        Assert.Equal(BuildingState.Constructing, Shop.state);
        Click(Popups + "BuildingPopup/SpeedupVideoButton");
        Assert.True(VideoAdNetwork.Playing);
        // Only a completed video finishes the construction, at no cost in cash or gold.
        VideoAdNetwork.Finish(true, "speedup");
        Frames(10);
        Assert.Equal(BuildingState.Normal, Shop.state);
        Assert.Equal((5000m, 20m), (Cash, Gold));
        Assert.IsType<HUDState>(Run.Current);
    }

    /// <summary>
    /// The first click only asks. The green button starts the demolition, and a gold speedup then
    /// finishes it.
    /// </summary>
    [Fact]
    public void DemolishAsksFirstThenDemolishesAndSpeedsUpTheDemolition() {
        Scene();
        OpenShopPopup();
        Click(Popups + "BuildingPopup/DestroyBuildingButton");
        Assert.IsType<GenericPopupState>(Run.Current);
        Assert.Equal(Localization.Get("destroy_building_confirm"), Run.Text(Popups + "GenericPopup/Body"));
        Assert.Equal(BuildingState.Constructing, Shop.state);
        Click(Popups + "GenericPopup/GreenButton");
        // The reference is kept because the Shop property reads the cell, which is empty once the
        // demolition finishes.
        CIGBuilding shop = Shop;
        Assert.Equal(BuildingState.Demolishing, shop.state);
        int tracked = Tracked("Speedup destroy");
        OpenShopPopup();
        Click(Popups + "BuildingPopup/SpeedupGoldButton");
        // A destroyed object converts to false, so this checks that the building is gone.
        Assert.False(shop);
        Assert.Null(_grid[6, 4].Tile);
        Assert.Equal(tracked + 1, Tracked("Speedup destroy"));
    }

    [Fact]
    public void RelocateMovesTheBuildingWhereTheDragPutsIt() {
        Scene();
        CIGBuilding shop = Shop;
        OpenShopPopup();
        Click(Popups + "BuildingPopup/RelocateBuildingButton");
        Assert.IsType<HUDConfirmState>(Run.Current);
        Assert.Equal(GridTile.Status.Moving, shop.status);
        // Place receives the target cell as an "x,y" string.
        GameObject.Find("/Island").SendMessage("Place", "8,4");
        Click("/UI/HUDConfirm/OKButton");
        Assert.Equal((new GridIndex(8, 4), GridTile.Status.Created), (shop.index, shop.status));
        Assert.IsType<HUDState>(Run.Current);
    }

    [Fact]
    public void UpgradeShowsWhyItCannotStartOrStarts() {
        Scene();
        OpenShopPopup();
        Click(Popups + "BuildingPopup/UpgradeBuildingButton");
        Assert.IsType<GenericPopupState>(Run.Current);
        string title;
        // The body must equal the reason the building gives while still under construction; the
        // title is not checked.
        Assert.Equal(((UpgradableBuilding)Shop).ReasonWhyCantUpgrade(out title), Run.Text(Popups + "GenericPopup/Body"));
        Click(Popups + "GenericPopup/GreenButton");
        // Once construction is finished, the same button starts the upgrade and closes back to the
        // HUD.
        Shop.FinishConstruction();
        OpenShopPopup();
        Click(Popups + "BuildingPopup/UpgradeBuildingButton");
        Assert.True(Shop.IsUpgrading);
        Assert.IsType<HUDState>(Run.Current);
    }

    /// <summary>The shop list's Shop cell, its buy popup and Buy: placement starts with no popup open.</summary>
    private void BuyShopFromTheList() {
        PopupManager.Instance.OpenShopMenu(CIGEnums.ShopType.commercial);
        Frames(10);
        Click(Popups + "ShopItemsPopup/Scroll/Item0/Button");
        Assert.Equal("Shop", Run.Text(Popups + "BuyBuildingPopup/Title"));
        Click(Popups + "BuyBuildingPopup/BuyBuildingButton");
        Assert.IsType<HUDConfirmState>(Run.Current);
        Assert.False(PopupManager.Instance.SuppressQueue);
        Assert.False(PopupManager.Instance.PopupIsOpen());
    }

    [Fact]
    public void BuyBuildingPlacesThenOkPaysAndBuilds() {
        Scene();
        BuyShopFromTheList();
        GridTile preview = Builder.currentTile;
        // Flip mirrors the preview tile before it is placed.
        Click("/UI/HUDConfirm/FlipButton");
        Assert.True(preview.mirrored);
        GameObject.Find("/Island").SendMessage("Place", "8,4");
        Click("/UI/HUDConfirm/OKButton");
        Assert.Same(preview, _grid[8, 4].Tile);
        Assert.Equal(BuildingState.Constructing, preview.GetComponent<Building>().state);
        // The price is read from the building's prefab, so the expected balance follows whatever
        // that prefab asks.
        Currencies price = BuildingManager.Instance.GetBuilding("Shop").GetComponent<CIGBuilding>().PurchasePrice;
        Assert.Equal((5000m - price.GetValue("Cash"), 20m - price.GetValue("Gold")), (Cash, Gold));
        Assert.IsType<HUDState>(Run.Current);
    }

    /// <summary>
    /// (3,7) already holds a tile, so OK leaves placement running and charges nothing. After Cancel
    /// the cell holds its tile but no Building.
    /// </summary>
    [Fact]
    public void OkWhereTheBuildingCannotStandKeepsPlacingAndPaysNothing() {
        Scene();
        BuyShopFromTheList();
        GameObject.Find("/Island").SendMessage("Place", "3,7");
        Click("/UI/HUDConfirm/OKButton");
        Assert.IsType<HUDConfirmState>(Run.Current);
        Assert.Equal(5000m, Cash);
        Click("/UI/HUDConfirm/CancelButton");
        Assert.False(Builder.isBuilding);
        Assert.Null(_grid[3, 7].Tile.GetComponent<Building>());
    }

    [Fact]
    public void BuyingAnExpansionWithOneCurrencyUnlocksTheBlock() {
        Scene();
        int tracked = Tracked("Expansion");
        GameObject building = BuildingManager.Instance.GetBuilding("Shop");
        // (10,2) lies in the locked block 0, so building there fails until the block is bought.
        Assert.False(Builder.BuildAt(building, new GridIndex(10, 2), false, false));
        Click("/Island/Expansions/Block0");
        // Replacing '.' lets the assert hold whichever of '.' or ',' the culture uses as the group
        // separator.
        Assert.Equal("1,000", Run.Text(Popups + "BuyExpansionPopup/Cash/Price").Replace(".", ","));
        Click(Popups + "BuyExpansionPopup/Gold");
        // Gold 20 → 10 pays the block; cash 5000 → 5500 is the first expansion level's 500 reward.
        Assert.Equal((5500m, 10m), (Cash, Gold)); // with the first expansion's achievement reward
        Assert.Equal(1, _game.GetComponent<CIGAchievementManager>().Expansions.Value);
        Assert.Equal(tracked + 1, Tracked("Expansion, #1"));
        Assert.Null(GameObject.Find("/Island/Expansions/Block0"));
        Assert.True(Builder.BuildAt(building, new GridIndex(10, 2), false, false));
        // The first expansion's achievement reward shows.
        Frames(1);
        Assert.IsType<ReceiveRewardPopupState>(Run.Current);
        PopupManager.Instance.CloseRecursive(false);

        Click("/Island/Expansions/Block1");
        // With only 10 gold left, the second block cannot be paid, so the more-currency popup
        // opens and the counter stays at 1.
        Click(Popups + "BuyExpansionPopup/Gold");
        Assert.IsType<MoreCashGoldPopupState>(Run.Current);
        Click(Popups + "MoreCashGoldPopup/CloseButton");
        Frames(10);
        Assert.IsType<HUDState>(Run.Current);
        Assert.Equal(1, _game.GetComponent<CIGAchievementManager>().Expansions.Value);

        // The bought block stays bought across a restart, and the next one keeps its raised price.
        Run.Restart();
        Frames(2);
        CIGExpansions expansions = GameObject.Find("/Island").GetComponentInChildren<CIGExpansions>();
        Assert.Null(GameObject.Find("/Island/Expansions/Block0"));
        Assert.True(expansions.blocks[0].unlocked);
        // Block 1's price lists 2000 cash and 20 gold after the restart.
        Assert.Equal(new Currencies("Cash", 2000m, "Gold", 20m), expansions.blocks[1].CalculatePrice());
    }

    [Fact]
    public void ShopMenuOpensListsHidesTheVideoInATimeWarpAndAsksForAVideo() {
        Scene();
        PopupManager.Instance.RequestPopup<ShopPopupState>(null);
        Frames(10);
        Click(Popups + "ShopPopup/commercial");
        Assert.IsType<ShopItemsPopupState>(Run.Current);
        Assert.Equal("Shops", Run.Text(Popups + "ShopItemsPopup/Title"));
        Click(Popups + "ShopItemsPopup/CloseButton");
        Click(Popups + "ShopPopup/AskToWatchVideoButton");
        Assert.IsType<GenericPopupState>(Run.Current);
        Click(Popups + "GenericPopup/GreenButton");
        // A boost of 0.2 s keeps the test short. While it runs, the scheduling time scale is 2 and
        // the video offer is hidden.
        CIGTimeBoostManager.Instance.boostSeconds = 0.2f;
        VideoAdNetwork.Finish(true, "speedup");
        CityIsland island = _game.GetComponent<CityIsland>();
        Assert.True(island.IsTimeSpeedupActive);
        Assert.Equal(2.0, IXBERO.Scheduling.Timing.scale);
        PopupManager.Instance.RequestPopup<ShopPopupState>(null);
        Frames(10);
        Assert.Null(GameObject.Find(Popups + "ShopPopup/AskToWatchVideoButton"));
        // The ten frames after reopening already add a third of a second of frame time without
        // ending the boost. The 250 ms sleep lets it run out, and one frame then shows the scale
        // back at 1 and the button back.
        System.Threading.Thread.Sleep(250);
        Frames(1);
        Assert.Equal((false, 1.0), (island.IsTimeSpeedupActive, IXBERO.Scheduling.Timing.scale));
        Assert.NotNull(GameObject.Find(Popups + "ShopPopup/AskToWatchVideoButton"));
    }

    /// <summary>Runs the island until the feedback manager gives a vehicle a mission (every 5 to 10 seconds).</summary>
    private Icon NextBalloon() {
        Icon balloon = null;
        for (int i = 0; i < 30 * 10 && balloon == null; i++) {
            Frames(1);
            // Only balloons whose parent carries a Vehicle count as mission balloons.
            balloon = _grid.GetComponentsInChildren<Icon>().FirstOrDefault(b => b.transform.parent.GetComponent<Vehicle>() != null);
        }
        return balloon;
    }

    [Fact]
    public void MissionBalloonShowsOverAVehicleForItsSpanAndATapRewardsOnce() {
        Scene();
        CIGFeedbackManager missions = _game.GetComponentInChildren<CIGFeedbackManager>();
        Icon balloon = NextBalloon();
        // The second tap must pay nothing: 5000 + 50 = 5050.
        balloon.ClickHandler.OnClick(null);
        balloon.ClickHandler.OnClick(null);
        Assert.Equal(5050m, Cash);
        Assert.Equal("+50", GameObject.Find("/UI3D/Pling(Clone)/Value").GetComponent<UILabel>().text);
        Frames(20);
        // The conditional turns a destroyed object into a real null, which Assert.Null can see.
        Assert.Null(balloon ? balloon : null);

        // With a 2 s duration, 90 frames (3 s) outlast the balloon, which then vanishes untouched
        // and pays nothing.
        missions.missions[0].duration = 2f;
        balloon = NextBalloon();
        Frames(30 * 3);
        Assert.False(balloon);
        Assert.Equal(5050m, Cash);
    }

    [Fact]
    public void MissingRailsBalloonShowsTheInfoAndStays() {
        Scene();
        Click("/Island/Grid/House/MissingRails");
        Assert.Equal(Localization.Get("building_needs_railway"), Run.Text(Popups + "GenericPopup/Body"));
        Click(Popups + "GenericPopup/GreenButton");
        // After the info popup is closed and a second has passed, the balloon is still there and
        // opens the same popup again.
        Frames(30);
        Click("/Island/Grid/House/MissingRails");
        Assert.IsType<GenericPopupState>(Run.Current);
    }

    [Fact]
    public void PlingsRiseAndFadeWithTheXpPlingBelow() {
        Scene();
        // A cash pling with "+50" and an XP pling with "+5" are shown at the origin; the XP sprite
        // is 50 by 40.
        IconManager.Instance.Show(CIGEnums.PlingType.Cash, "+50", "+5", new Vector3(0f, 0f, 0f));
        Pling[] plings = GameObject.Find("/UI3D").GetComponentsInChildren<Pling>();
        Assert.Equal(new[] { "pling_cash", "pling_xp" }, plings.Select(p => p.Sprite.spriteName));
        Assert.Equal((50, 40), (plings[1].Sprite.width, plings[1].Sprite.height));
        // After 44 frames (about 1.47 s) the cash pling has risen to y 50, the XP pling sits at
        // −10 with alpha 0.5, and the 50 more frames remove both.
        Frames(44);
        Assert.Equal(50f, plings[0].transform.position.y, 1);
        Assert.Equal(-10f, plings[1].transform.position.y, 1);
        Assert.Equal(0.5f, plings[1].Value.alpha, 1);
        Frames(50);
        Assert.Empty(GameObject.Find("/UI3D").GetComponentsInChildren<Pling>());
    }
}
