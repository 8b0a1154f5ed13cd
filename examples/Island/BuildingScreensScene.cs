// The building screens' part of the main scene: the building, buy-building, buy-expansion and shop-menu popups under
// /UI/Popups, IconManager on /UI3D with its pling and mission balloon prefabs, the expansion blocks, feedback missions,
// time boost and tuning on /Island, and the activate-hint (Shop) and missing-rails (House) balloons over buildings.
using System;
using System.Globalization;
using LanvoRix;
using UnityEngine;

/// <summary>
/// Extends the island that the island scene built with the building screens: it adds CityIsland,
/// variables and the time boost manager, gives the placed Shop a profit, lays two locked expansion
/// blocks, creates the pling and balloon prefabs with IconManager and feedback missions, and puts
/// two hint balloons over tiles. It then builds the building, buy-building, buy-expansion and shop
/// popups, whose buttons call handlers on the popup state or view by name. Printers are registered
/// first, and the shop popup needs the CityIsland added at the start. The open command is wrapped
/// for the shop popup, and a video command is added.
/// </summary>
public static class BuildingScreensScene {
    public static void Build() {
        AddPrinters();
        GameObject island = GameObject.Find("/Island");
        island.AddComponent<CityIsland>();
        island.AddComponent<CIGVariables>();
        // 22050 samples at 44100 Hz in one channel make a half-second clip.
        BuildingManager.Instance.takeItemSound = AudioClip.Create("take_item", 22050, 1, 44100, false);
        // The profit is set on the Shop instance already placed under the grid, not on the prefab,
        // so the object must exist when this runs.
        GameObject.Find("/Island/Grid/Shop").GetComponent<CIGBuilding>().profitPerHour = new Currencies("Cash", 1200m);
        island.AddComponent<CIGTimeBoostManager>();
        Expansions(island);
        Icons(island);
        Popups(island.GetComponent<CityIsland>());
        Program.Commands["video"] = Video;
        // The earlier open handler is kept so every name but ShopPopupState still reaches it.
        Action<string> open = Program.Commands["open"];
        Program.Commands["open"] = a => {
            if (a == "ShopPopupState") PopupManager.Instance.RequestPopup<ShopPopupState>(null);
            else open(a);
        };
    }

    /// <summary>Two locked blocks: (10,1)-(10,4) and (6,8)-(8,8), each with a sign to tap.</summary>
    private static void Expansions(GameObject island) {
        GameObject signs = Scenes.Child(island, "Expansions");
        // Block 0 covers u 10, v 1 to 4; block 1 covers u 6 to 8 on v 8.
        island.AddComponent<CIGExpansions>().blocks = new[] { Block(signs, 0, new GridIndex(10, 1), new GridSize(1, 4)), Block(signs, 1, new GridIndex(6, 8), new GridSize(3, 1)) };
    }

    private static CIGExpansions.ExpansionBlock Block(GameObject parent, int number, GridIndex origin, GridSize size) {
        GameObject sign = Scenes.Child(parent, "Block" + number);
        sign.AddComponent<SpriteRenderer>().sprite = IslandScene.Placeholder("for_sale", 80, 80);
        // The sign stands at the block's centre: block 0 gives (10 + 1/2, 1 + 4/2) = (10.5, 3),
        // block 1 gives (7.5, 8.5); dividing by 2f keeps the half cell.
        sign.transform.position = IsometricIsland.Current(parent.transform).grid.GetPositionForGridPoint(new GridPoint(origin.u + size.u / 2f, origin.v + size.v / 2f));
        return new CIGExpansions.ExpansionBlock { origin = origin, size = size, sign = sign };
    }

    private static void Icons(GameObject island) {
        UIAtlas atlas = GameObject.Find("/UI/Atlas").GetComponent<UIAtlas>();
        // These atlas entries carry the sprite names that the Plings table below maps each pling
        // type to.
        atlas.spriteList.Add(new UISpriteData { name = "pling_cash", width = 60, height = 60 });
        atlas.spriteList.Add(new UISpriteData { name = "pling_xp", width = 50, height = 40 });

        GameObject pling = EngineLoop.CreatePrefab("Pling");
        Pling script = pling.AddComponent<Pling>();
        // Both widgets get a disabled fade-out tween.
        script.Sprite = Fading(UIScene.Sprite(pling, "Sprite"));
        script.Value = Fading(UIScene.Label(pling, "Value"));
        script.PlingSound = AudioClip.Create("pling", 22050, 1, 44100, false);

        GameObject balloon = EngineLoop.CreatePrefab("Balloon");
        Icon icon = Balloon<Icon>(balloon);
        // The Animation on the balloon prefab was added by Balloon; it gets a 0.3 s pop-in and a
        // 0.5 s pop-out clip.
        icon.GetComponent<Animation>().clips = new[] { Clip("BalloonPopIn", 0.3f), Clip("BalloonPopOut", 0.5f) };

        // UI3D stays inactive until IconManager has its transform, prefabs and sprite tables.
        GameObject ui3d = Scenes.Inactive("UI3D");
        IconManager manager = ui3d.AddComponent<IconManager>();
        manager.UI3D = ui3d.transform;
        manager.PlingPrefab = pling;
        manager.MissionPrefab = balloon;
        manager.Plings = new[] { new IconManager.PlingSpriteIcon { Type = CIGEnums.PlingType.Cash, SpriteName = "pling_cash" }, new IconManager.PlingSpriteIcon { Type = CIGEnums.PlingType.XP, SpriteName = "pling_xp" } };
        manager.Speeches = new[] { new IconManager.SpeechSpriteIcon { Type = CIGEnums.SpeechBaloonType.Cash, SpriteName = IslandScene.Placeholder("balloon_cash", 60, 60) } };
        ui3d.SetActive(true);

        GameObject feedback = Scenes.Inactive("Feedback", island);
        CIGFeedbackManager missions = feedback.AddComponent<CIGFeedbackManager>();
        // One cash mission lasting 10 with a reward of 50 cash, with interval bounds of 5 and 10;
        // the Feedback object is activated only after these are set.
        missions.missions = new[] { new CIGFeedbackManager.Mission { MissionType = CIGEnums.SpeechBaloonType.Cash, duration = 10f, cashReward = 50m } };
        missions.minInterval = 5f;
        missions.maxInterval = 10f;
        feedback.SetActive(true);

        IsometricGrid grid = IsometricIsland.Current(island.transform).grid;
        // The balloons hang under the tiles at (6,4) and (4,4), where the island scene placed the
        // Shop and the House; each is set up while inactive and then switched on, and both cells
        // must hold a tile.
        Balloon<ActivateHintIcon>(Scenes.Inactive("ActivateHint", grid[6, 4].Tile.gameObject)).gameObject.SetActive(true);
        Balloon<MissingRailsIcon>(Scenes.Inactive("MissingRails", grid[4, 4].Tile.gameObject)).gameObject.SetActive(true);
    }

    /// <summary>
    /// The tween's target alpha is 0, but it starts disabled, so nothing fades until it is enabled.
    /// </summary>
    private static T Fading<T>(T widget) where T : UIWidget {
        TweenAlpha fade = widget.gameObject.AddComponent<TweenAlpha>();
        fade.to = 0f;
        fade.enabled = false;
        return widget;
    }

    private static AnimationClip Clip(string name, float length) {
        return new AnimationClip { name = name, length = length };
    }

    /// <summary>
    /// Sets the balloon at local (0, 120, -10) above its parent, gives it a placeholder sprite
    /// named after the icon type (for example "MissingRailsIcon"), adds Clickable and Animation,
    /// and hands the renderer and click handler to the icon it adds last.
    /// </summary>
    private static T Balloon<T>(GameObject go) where T : Icon {
        go.transform.localPosition = new Vector3(0f, 120f, -10f);
        SpriteRenderer sprite = go.AddComponent<SpriteRenderer>();
        sprite.sprite = IslandScene.Placeholder(typeof(T).Name, 60, 60);
        Clickable click = go.AddComponent<Clickable>();
        go.AddComponent<Animation>();
        T icon = go.AddComponent<T>();
        icon.SpriteRenderer = sprite;
        icon.ClickHandler = click;
        return icon;
    }

    private static void Popups(CityIsland cityIsland) {
        GameObject popups = GameObject.Find("/UI/Popups");
        GameObject states = GameObject.Find("/UI/Popups/States");

        BuildingPopupView building = UIScene.Popup<BuildingPopupState, BuildingPopupView>(states, popups, "BuildingPopup");
        building.TitleLabel = UIScene.Label(building.gameObject, "Title");
        building.InfoLabel = UIScene.Label(building.gameObject, "Info");
        building.Picture = Scenes.Child(building.gameObject, "Picture").AddComponent<UI2DSprite>();
        // The view keeps the four speed-up and upgrade buttons; Move and Demolish are only wired
        // to their handlers.
        building.SpeedupGoldButton = Button(building, "SpeedupGold", "Speed up (gold)");
        building.SpeedupCashButton = Button(building, "SpeedupCash", "Speed up (cash)");
        building.SpeedupVideoButton = Button(building, "SpeedupVideo", "Speed up (video)");
        building.UpgradeButton = Button(building, "UpgradeBuilding", "Upgrade");
        Button(building, "RelocateBuilding", "Move");
        Button(building, "DestroyBuilding", "Demolish");
        UIScene.Button(building.gameObject, "CloseButton", building, "OnCloseClicked");

        BuyBuildingPopupView buy = UIScene.Popup<BuyBuildingPopupState, BuyBuildingPopupView>(states, popups, "BuyBuildingPopup");
        buy.TitleLabel = UIScene.Label(buy.gameObject, "Title");
        buy.InfoLabel = UIScene.Label(buy.gameObject, "Info");
        buy.Picture = Scenes.Child(buy.gameObject, "Picture").AddComponent<UI2DSprite>();
        Button(buy, "BuyBuilding", "Buy");
        UIScene.Button(buy.gameObject, "CloseButton", buy, "OnCloseClicked");

        BuyExpansionPopupView expansion = UIScene.Popup<BuyExpansionPopupState, BuyExpansionPopupView>(states, popups, "BuyExpansionPopup");
        // The Cash and Gold buttons each pass their own object to OnBuyWithClicked, and each one's
        // Price child becomes the matching price label.
        expansion.CashPriceLabel = UIScene.Label(WithParameter(expansion, "Cash", "OnBuyWithClicked"), "Price");
        expansion.GoldPriceLabel = UIScene.Label(WithParameter(expansion, "Gold", "OnBuyWithClicked"), "Price");
        UIScene.Button(expansion.gameObject, "CloseButton", expansion, "OnCloseClicked");

        ShopPopupView shop = UIScene.Popup<ShopPopupState, ShopPopupView>(states, popups, "ShopPopup");
        // The shop state's private _cityIsland field is filled with the island's CityIsland.
        Scenes.Set(shop.State, "_cityIsland", cityIsland);
        // One button per shop type, named after the enum value, with its label text from the
        // localization key such as "shop_residential".
        foreach (CIGEnums.ShopType type in new[] { CIGEnums.ShopType.residential, CIGEnums.ShopType.commercial, CIGEnums.ShopType.decorations, CIGEnums.ShopType.cash, CIGEnums.ShopType.gold }) {
            UIScene.Label(WithParameter(shop, type.ToString(), "OnShopClicked"), "Label", Localization.Get("shop_" + type));
        }
        shop.VideoButton = Button(shop, "AskToWatchVideo", "Watch a video");
        UIScene.Button(shop.gameObject, "CloseButton", shop, "OnCloseClicked");
    }

    /// <summary>A button named after the state's handler it calls.</summary>
    private static GameObject Button(PopupBaseView view, string handler, string text) {
        // For handler "SpeedupGold" the button is named "SpeedupGoldButton" and calls SpeedupGold
        // on the view's state, not on the view; the parent of the object that UIScene.Button
        // returns is given back.
        return UIScene.Button(view.gameObject, handler + "Button", view.State, handler, text).transform.parent.gameObject;
    }

    /// <summary>A button that hands itself (its name says the currency or shop type) to the view's method.</summary>
    private static GameObject WithParameter(PopupBaseView view, string name, string method) {
        // A 120 x 50 sprite is the button, and its name is the value handed to the method.
        GameObject go = UIScene.Sprite(view.gameObject, name, 120, 50).gameObject;
        ButtonWithParameter button = go.AddComponent<ButtonWithParameter>();
        button.Target = view.gameObject;
        button.Method = method;
        return go;
    }

    /// <summary>video watched|skipped|failed: the player watches the playing video ad to its end, closes it early, or it breaks off.</summary>
    private static void Video(string outcome) {
        // With no video playing, only a message is printed; "failed" breaks the video off, and any
        // other word finishes it, counting it as watched only for "watched", so "skipped" counts
        // as closed early.
        if (!VideoAdNetwork.Playing) Console.WriteLine("video: no video is playing");
        else if (outcome == "failed") VideoAdNetwork.Fail();
        else VideoAdNetwork.Finish(outcome == "watched", "speedup");
    }

    private static void AddPrinters() {
        Show.Printers[typeof(Animation)] = c => ((Animation)c).playing != null ? "playing " + ((Animation)c).playing.name : "still";
        Show.Printers[typeof(CIGExpansions)] = c => {
            CIGExpansions e = (CIGExpansions)c;
            // Lists each block's origin followed by bought or locked.
            string blocks = string.Join(", ", Array.ConvertAll(e.blocks, b => b.origin + (b.unlocked ? " bought" : " locked")));
            // The price needs the owner that CIGExpansions.Start sets.
            return e.blocks[0].owner == null ? blocks : blocks + "; next price " + e.blocks[0].CalculatePrice();
        };
        // The position is rounded to whole units with the invariant culture, so the output does
        // not depend on the machine's locale.
        Show.Printers[typeof(Pling)] = c => string.Format(CultureInfo.InvariantCulture, "at ({0:0},{1:0})", c.transform.position.x, c.transform.position.y);
        Show.Printers[typeof(CityIsland)] = c => ((CityIsland)c).IsTimeSpeedupActive ? "time boost" : "normal time";
    }
}
