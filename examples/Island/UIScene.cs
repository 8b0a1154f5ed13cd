// The /UI part of the main scene, built as Unity would load its prefabs: the NGUI camera, InputManager, the HUD in
// the safe area, and PopupManager with its FSM (the states under /UI/Popups/States), the overlay and every popup
// view with its labels, sprites, buttons (wired to their handlers) and tweens.
using System;
using System.Collections.Generic;
using LanvoRix;
using UnityEngine;

#pragma warning disable 612 // the ad info popup is marked obsolete in the game, and still opens

public static class UIScene {
    private static UIAtlas _atlas;

    public static GameObject Build() {
        AddPrinters();
        GameObject ui = Scenes.Inactive("UI");
        Scenes.Child(ui, "Camera").AddComponent<UICamera>();
        Scenes.Child(ui, "InputManager").AddComponent<InputManager>();
        _atlas = Scenes.Child(ui, "Atlas").AddComponent<UIAtlas>();
        // Widths: names starting "icon" are 80, the rest 120. Heights: names starting "cash" are
        // 90, the rest 80. For example, cash_pack1 is 120x90 and gold_pack1 is 120x80.
        foreach (string s in "cash_pack1 cash_pack2 cash_pack3 cash_pack4 cash_pack5 gold_pack1 gold_pack2 gold_pack3 gold_pack4 gold_pack5 icon reward_smiles".Split(' ')) {
            _atlas.spriteList.Add(new UISpriteData { name = s, width = s.StartsWith("icon") ? 80 : 120, height = s.StartsWith("cash") ? 90 : 80 });
        }

        // 88200 samples at 44100 Hz is a 2 s clip. The CIGAudioManager instance comes from the
        // Audio object IslandScene.Build creates, so that build must come first.
        CIGAudioManager.Instance.applause = AudioClip.Create("applause", 88200, 1, 44100, false);
        GameObject popups = Scenes.Child(ui, "Popups");
        PopupManager manager = popups.AddComponent<PopupManager>();
        FiniteStateMachine fsm = popups.AddComponent<FiniteStateMachine>();
        GameObject overlay = Scenes.Child(popups, "Overlay");
        // The overlay covers 1280x720 and fades from 0 to 0.6 alpha over 0.25 s. It starts
        // inactive until a popup shows.
        Sprite(overlay, "black", 1280, 720);
        TweenAlpha fade = overlay.AddComponent<TweenAlpha>();
        fade.from = 0f;
        fade.to = 0.6f;
        fade.duration = 0.25f;
        overlay.SetActive(false);
        // Sets PopupManager's private fields directly.
        Scenes.Set(manager, "_fsm", fsm);
        Scenes.Set(manager, "_overlay", overlay);
        GameObject states = Scenes.Child(popups, "States");

        // The HUD in the safe area, its notch adjuster, and the road button that opens the road menu.
        GameObject safeArea = Scenes.Child(ui, "SafeArea");
        UIWidget area = safeArea.AddComponent<UIWidget>();
        // The safe area is anchored on all four sides to the UI root; the HUD below is anchored to
        // the safe area.
        area.leftAnchor.target = area.rightAnchor.target = area.bottomAnchor.target = area.topAnchor.target = ui.transform;
        Scenes.Set(safeArea.AddComponent<CIG.NGUISafeArea>(), "_container", area);
        GameObject hud = Scenes.Child(safeArea, "HUD");
        UIWidget hudArea = hud.AddComponent<UIWidget>();
        hudArea.leftAnchor.target = hudArea.rightAnchor.target = hudArea.bottomAnchor.target = hudArea.topAnchor.target = safeArea.transform;
        NGUINotchAdjuster notch = hud.AddComponent<NGUINotchAdjuster>();
        Scenes.Set(notch, "_container", hudArea);
        Scenes.Set(notch, "_notchSize", 40);
        Pair<HUDState>(states, hud, hud.AddComponent<GUIView>());
        Button(hud, "RoadButton", manager, "OpenRoadMenu", "Roads");

        GameObject confirm = Scenes.Child(ui, "HUDConfirm");
        HUDConfirmView confirmView = confirm.AddComponent<HUDConfirmView>();
        HUDConfirmState confirmState = Pair<HUDConfirmState>(states, confirm, confirmView);
        Button(confirm, "OKButton", confirmState, "OKClicked", "OK");
        Button(confirm, "CancelButton", confirmState, "CancelClicked", "Cancel");
        // Button returns the label; FlipButton needs the button object itself, which is the
        // label's parent.
        confirmView.FlipButton = Button(confirm, "FlipButton", confirmState, "FlipClicked", "Flip").transform.parent.gameObject;
        confirmView.HintLabel = Label(confirm, "Hint");

        GenericPopupView generic = Popup<GenericPopupState, GenericPopupView>(states, popups, "GenericPopup");
        generic.TitleLabel = Label(generic.gameObject, "Title");
        generic.BodyLabel = Label(generic.gameObject, "Body");
        generic.IconSprite = Sprite(generic.gameObject, "Icon");
        generic.Icon2D = Scenes.Child(generic.gameObject, "Icon2D").AddComponent<UI2DSprite>();
        // An empty text, not null, still creates the label for the state to fill.
        generic.GreenLabel = Button(generic.gameObject, "GreenButton", generic.State, "GreenButton", "");
        generic.RedLabel = Button(generic.gameObject, "RedButton", generic.State, "RedButton", "");
        // Without text, no label is made and Button returns null.
        Button(generic.gameObject, "CloseButton", generic.State, "CloseButton");

        AdInfoPopupView adInfo = Popup<AdInfoPopupState, AdInfoPopupView>(states, popups, "AdInfoPopup");
        adInfo.SecondsLabel = Label(adInfo.gameObject, "Seconds");
        adInfo.CloseButton = Button(adInfo.gameObject, "CloseButton", adInfo.State, "OnButtonClick", "Close").transform.parent.gameObject;

        CurrencyExchangeOfficePopupView exchange = Popup<CurrencyExchangeOfficePopupState, CurrencyExchangeOfficePopupView>(states, popups, "CurrencyExchangeOfficePopup");
        exchange.CashLabels = new UILabel[3];
        exchange.GoldLabels = new UILabel[3];
        for (int i = 0; i < 3; i++) {
            GameObject deal = Sprite(exchange.gameObject, "Deal" + i, 200, 120).gameObject;
            exchange.CashLabels[i] = Label(deal, "Cash");
            exchange.GoldLabels[i] = Label(deal, "Gold");
        }
        Button(exchange.gameObject, "CloseButton", exchange, "OnCloseClicked");

        ReceiveRewardPopupView reward = Popup<ReceiveRewardPopupState, ReceiveRewardPopupView>(states, popups, "ReceiveRewardPopup");
        reward.TitleLabel = Label(reward.gameObject, "Title");
        reward.IconSprite = Sprite(reward.gameObject, "Icon");
        GameObject row = Scenes.Child(reward.gameObject, "RewardRow");
        UICenteredContainer centered = row.AddComponent<UICenteredContainer>();
        centered.padding = new Vector2(20f, 0f);
        UIEncapsulate encapsulate = row.AddComponent<UIEncapsulate>();
        encapsulate.EncapsulatedContainer = centered;
        encapsulate.SpriteToStretch = Sprite(reward.gameObject, "RewardBackground");
        encapsulate.padding = new Vector2(10f, 10f);
        reward.Reward1 = Label(row, "Reward1");
        reward.Currency1Toggle = Toggle(reward.Reward1.gameObject, "Currency1", "cash", "gold");
        reward.Reward2 = Label(row, "Reward2");
        reward.Currency2Toggle = Toggle(reward.Reward2.gameObject, "Currency2", "cash", "gold");
        GameObject glow = Scenes.Child(reward.gameObject, "Glow");
        glow.AddComponent<SpriteRenderer>().sprite = IslandScene.Placeholder("glow", 300, 300);
        SpriteTweenAlpha glowFade = glow.AddComponent<SpriteTweenAlpha>();
        glowFade.sprite = glow.GetComponent<SpriteRenderer>();
        glowFade.to = 1f;
        glowFade.delay = 0.25f;
        glowFade.duration = 0.5f;
        // Keeps the window fade that Popup set as the first tween. The glow waits 0.25 s, the
        // length of that fade, then takes 0.5 s.
        reward.Tweens = new UITweener[] { reward.Tweens[0], glowFade };
        Button(reward.gameObject, "CollectButton", reward, "OnCloseClicked", "Collect");

        RoadSelectionPopupView roads = Popup<RoadSelectionPopupState, RoadSelectionPopupView>(states, popups, "RoadSelectionPopup");
        foreach (string road in new[] { "Road", "Walkway", "River", "Rail" }) {
            // Builds field names such as "_roadPrefab" and handlers such as "OnRoadClicked". The
            // road prefabs come from the BuildingManager that IslandScene.Build filled.
            Scenes.Set(roads.State, "_" + road.ToLowerInvariant() + "Prefab", BuildingManager.Instance.GetBuilding(road));
            Button(roads.gameObject, road + "Button", roads, "On" + road + "Clicked", road);
        }
        Button(roads.gameObject, "CloseButton", roads, "OnCloseClicked");

        ShopItemsPopupView shop = Popup<ShopItemsPopupState, ShopItemsPopupView>(states, popups, "ShopItemsPopup");
        shop.TitleLabel = Label(shop.gameObject, "Title");
        GameObject scroll = Scenes.Child(shop.gameObject, "Scroll");
        scroll.AddComponent<UIPanel>().depth = 11;
        scroll.AddComponent<UIScrollView>();
        List<ShopItem> cells = new List<ShopItem>();
        for (int i = 0; i < 3; i++) cells.Add(Cell(scroll, "Item" + i));
        shop.GetComponent<ShopItems>().items = cells.ToArray();
        Scenes.Set(shop.State, "_lists", new[] { List(CIGEnums.ShopType.residential, "House"), List(CIGEnums.ShopType.commercial, "Shop"), List(CIGEnums.ShopType.decorations, "Pier") });
        Scenes.Set(shop.State, "_cashDeals", Deals);
        Button(shop.gameObject, "CloseButton", shop, "OnCloseClicked");

        MoreCashGoldPopupView more = Popup<MoreCashGoldPopupState, MoreCashGoldPopupView>(states, popups, "MoreCashGoldPopup");
        more.MissingLabel = Label(more.gameObject, "Missing");
        more.MissingCurrencyToggle = Toggle(more.gameObject, "MissingCurrency", "cash", "gold");
        more.ButtonLabel = Button(more.gameObject, "GreenButton", more.State, "BuyClicked", "");
        // Both images are gold, so the button shows gold in either toggle state.
        more.ButtonCurrencyToggle = Toggle(more.ButtonLabel.transform.parent.gameObject, "Currency", "gold", "gold");
        Button(more.gameObject, "CloseButton", more, "OnCloseClicked");
        StoreScene.AddPopups(states, popups, shop);

        DeviceScene.AddToUI(states, popups);
        ui.SetActive(true);
        // This replaces any earlier "open". Scenes that wrap it must be built after this one, or
        // their wrapper is lost.
        Program.Commands["open"] = Open;
        Program.Commands["type"] = Type;
        return ui;
    }

    /// <summary>The gold-for-cash deals of the exchange office and the cash bank.</summary>
    public static CIGCurrencyExchangeOffice.ExchangeDeal[] Deals {
        get { return new[] { new CIGCurrencyExchangeOffice.ExchangeDeal(10m, 10000m), new CIGCurrencyExchangeOffice.ExchangeDeal(50m, 60000m) }; }
    }

    /// <summary>
    /// open STATE [ARG]: asks PopupManager for a screen that no route in the game's code opens (the road menu has
    /// the HUD's button, the "you need more" popup opens when the island's spending falls short).
    /// </summary>
    private static void Open(string args) {
        string[] words = args.Split(new[] { ' ' }, 2);
        // The argument is empty when only a state name is given.
        string arg = words.Length > 1 ? words[1] : "";
        PopupManager popups = PopupManager.Instance;
        switch (words[0]) {
            case "GenericPopupState":
                popups.ShowOkCancelPopup("icon", "Question", arg, () => Debug.Log("OK chosen"), () => Debug.Log("Cancel chosen"));
                break;
            case "RatingPopup":
                popups.ShowRatingPopup();
                break;
            case "AdInfoPopupState":
                popups.ShowAdInfoPopup();
                break;
            case "CurrencyExchangeOfficePopupState":
                popups.OpenExchangeOffice(Deals);
                break;
            case "ReceiveRewardPopupState":
                popups.ShowReceiveRewardPopup(new Currencies("Cash", 1000m, "Gold", 5m));
                break;
            case "ShopItemsPopupState":
                if (arg == "custom") popups.OpenShopWithBuildings("shop_custom_list", new List<string> { "Shop", "House" });
                else popups.OpenShopMenu((CIGEnums.ShopType)Enum.Parse(typeof(CIGEnums.ShopType), arg));
                break;
            case "MoreCashGoldPopupState":
                // The argument must be a decimal number. Spending more cash than the island holds
                // is what brings up this popup.
                IsometricIsland.Current(popups).gameState.SpendCurrencies(new Currencies("Cash", decimal.Parse(arg)), true, CIGEnums.CurrenciesSpentReason.Speedup,
                    (paid, spent) => Debug.Log("Spent: " + paid + " " + spent));
                break;
            case "OtherGamesPopupState":
                popups.RequestPopup<OtherGamesPopupState>(null);
                break;
            default:
                // Screens not listed here are tried in StoreScene. A false result means no screen
                // of that name exists.
                if (!StoreScene.Open(popups, words[0])) Console.WriteLine("open: no screen " + words[0]);
                break;
        }
    }

    /// <summary>type PATH TEXT: the player types TEXT into the UIInput at PATH.</summary>
    private static void Type(string args) {
        string[] words = args.Split(new[] { ' ' }, 2);
        GameObject go = GameObject.Find(words[0]);
        UIInput input = go != null ? go.GetComponent<UIInput>() : null;
        // A missing object and an object without a UIInput get the same message.
        if (input == null) Console.WriteLine("No text input at " + words[0]);
        else input.value = words.Length > 1 ? words[1] : "";
    }

    public static void AddPrinters() {
        // Newlines are escaped so each label prints on one line.
        Show.Printers[typeof(UILabel)] = c => "\"" + ((UILabel)c).text.Replace("\n", "\\n") + "\"";
        Show.Printers[typeof(UISprite)] = c => ((UISprite)c).spriteName + " " + ((UIWidget)c).width + "x" + ((UIWidget)c).height;
        Show.Printers[typeof(UI2DSprite)] = c => (((UI2DSprite)c).sprite2D != null ? ((UI2DSprite)c).sprite2D.name : "none") + " " + ((UIWidget)c).width + "x" + ((UIWidget)c).height;
        Show.Printers[typeof(UIWidget)] = c => {
            Rect r = ((UIWidget)c).WorldRect;
            return string.Format("{0}x{1} at ({2:0},{3:0})", r.width, r.height, r.x, r.y);
        };
        Show.Printers[typeof(UIButton)] = c => ((UIButton)c).isEnabled ? "enabled" : "not enabled";
        Show.Printers[typeof(UIPanel)] = c => "depth " + ((UIPanel)c).depth;
        Show.Printers[typeof(UIInput)] = c => "\"" + ((UIInput)c).value + "\"";
        Show.Printers[typeof(UITweener)] = c => ((UITweener)c).tweenFactor.ToString("0.00");
        Show.Printers[typeof(InputManager)] = c => ((InputManager)c).IsGameInput ? "game input" : "no game input";
        Show.Printers[typeof(FiniteStateMachine)] = c => "current " + ((FiniteStateMachine)c).CurrentState.GetType().Name;
    }

    private static S Pair<S>(GameObject states, GameObject viewObject, GUIView view) where S : State {
        // The state object is named after its view, so /UI/Popups/States mirrors the views one to
        // one.
        S state = Scenes.Child(states, viewObject.name).AddComponent<S>();
        state.View = view;
        view.State = state;
        return state;
    }

    /// <summary>A popup view (panel, window fading in, overlay tap catcher) and its state.</summary>
    public static V Popup<S, V>(GameObject states, GameObject popups, string name) where S : PopupBaseState where V : PopupBaseView {
        GameObject go = Scenes.Child(popups, name);
        // Popups draw at panel depth 10; the scroll panels set to 11 draw above their popup.
        go.AddComponent<UIPanel>().depth = 10;
        V view = go.AddComponent<V>();
        Pair<S>(states, go, view);
        // A tap outside the window goes to the view's OnBlackOverlayClicked.
        Button(go, "BlackOverlay", view, "OnBlackOverlayClicked");
        TweenAlpha fade = Sprite(go, "Window", 600, 400).gameObject.AddComponent<TweenAlpha>();
        fade.from = 0f;
        fade.duration = 0.25f;
        // Tweens holds only the window fade; callers may append more, as the reward popup does.
        view.Tweens = new UITweener[] { fade };
        return view;
    }

    public static UILabel Label(GameObject parent, string name, string text = "") {
        UILabel label = Scenes.Child(parent, name).AddComponent<UILabel>();
        label.text = text;
        return label;
    }

    public static UISprite Sprite(GameObject parent, string name, int width = 100, int height = 100) {
        UISprite sprite = Scenes.Child(parent, name).AddComponent<UISprite>();
        sprite.atlas = _atlas;
        // The sprite name is the lower-cased object name, so atlas entries must be lower-case. For
        // example, "Icon" uses "icon".
        sprite.spriteName = name.ToLowerInvariant();
        sprite.width = width;
        sprite.height = height;
        return sprite;
    }

    /// <summary>A button whose On Click calls method on target; its label when text is given.</summary>
    public static UILabel Button(GameObject parent, string name, MonoBehaviour target, string method, string text = null) {
        UIButton button = Sprite(parent, name, 120, 50).gameObject.AddComponent<UIButton>();
        button.onClick.Add(new EventDelegate(target, method));
        return text != null ? Label(button.gameObject, "Label", text) : null;
    }

    public static UIToggleImages Toggle(GameObject parent, string name, string normal, string toggled) {
        UIToggleImages toggle = Sprite(parent, name, 40, 40).gameObject.AddComponent<UIToggleImages>();
        toggle.target = toggle.GetComponent<UISprite>();
        // The toggle starts out showing the normal image.
        toggle.normalSprite = toggle.target.spriteName = normal;
        toggle.toggledSprite = toggled;
        return toggle;
    }

    private static ShopItemsPopupState.ShopList List(CIGEnums.ShopType type, params string[] buildings) {
        return new ShopItemsPopupState.ShopList { Type = type, Buildings = buildings };
    }

    /// <summary>A shop cell as its prefab holds it, dragging the scroll view it sits in.</summary>
    private static ShopItem Cell(GameObject parent, string name) {
        GameObject go = Sprite(parent, name, 180, 240).gameObject;
        // Links a UIDragScrollView, so dragging a cell scrolls the list it sits in.
        go.AddComponent<LinkDragScrollView>().dragScrollView = go.AddComponent<UIDragScrollView>();
        ShopItem item = go.AddComponent<ShopItem>();
        item.Title = Label(go, "Title");
        item._iapPrice = Label(go, "IAPPrice");
        item.Price = Label(go, "Price");
        item.Icon2D = Scenes.Child(go, "Icon2D").AddComponent<UI2DSprite>();
        item.Icon2D.width = 100;
        item.Icon2D.height = 80;
        item.Icon = Sprite(go, "Icon");
        item.CashGoldToggle = Toggle(go, "CashGold", "gold", "cash");
        item.Lock = Sprite(go, "Lock", 40, 40);
        item.Button = Sprite(go, "Button", 120, 50).gameObject.AddComponent<UIButton>();
        item.Button.onClick.Add(new EventDelegate(item, "OnClicked"));
        item.SaleBanner = Sprite(go, "SaleBanner");
        item.OldPriceLabel = Label(go, "OldPrice");
        item.StrikeSprite = Sprite(go, "Strike");
        // A scene leaves the sale banner and old price off; a sale switches them on.
        item.SaleBanner.enabled = item.OldPriceLabel.enabled = item.StrikeSprite.enabled = false;
        // The icon is a second button calling the same OnClicked.
        item.ImgButton = item.Icon2D.gameObject.AddComponent<UIButton>();
        item.ImgButton.onClick.Add(new EventDelegate(item, "OnClicked"));
        return item;
    }
}
