// The store area's part of the scenes: the game server stand-in and the store plug-in's catalogue, the web service,
// store, purchase verification and session restart managers, the island's tutorial and sale manager, the loading screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CIG;
using LanvoRix;
using UnityEngine;
using static Scenes;

public static class StoreScene {
    private static GameServer.Server _server;

    /// <summary>The game server stand-in, started once per process with the example's catalogue.</summary>
    public static GameServer.Server Server {
        get {
            if (_server == null) {
                _server = new GameServer.Server();
                Product("cash_pack_1", 1.99m, "€ 1,99", "shop", "cash_value", "1000000");
                Product("cash_pack_2", 4.99m, "€ 4,99", "shop", "cash_value", "3000000");
                Product("cash_pack_2_sale", 4.99m, "€ 4,99", "shopSale", "cash_value", "6000000");
                Product("gold_pack_1", 1.99m, "€ 1,99", "shop", "diamonds_value", "40");
                Product("gold_pack_1_sale", 1.99m, "€ 1,99", "shopSale", "diamonds_value", "80");
                Product("gold_pack_2", 9.99m, "€ 9,99", "shop", "diamonds_value", "200");
                Product("gold_pack_2_sale", 9.99m, "€ 9,99", "shopSale", "diamonds_value", "400");
                Product("starter_pack", 2.99m, "€ 2,99", "pack", "cash_value", "2000000", "diamonds_value", "50", "experience_value", "100");
            }
            return _server;
        }
    }

    // A product on the server's list and in the store plug-in's console.
    private static void Product(string id, decimal price, string formattedPrice, string category, params string[] values) {
        Dictionary<string, string> custom = new Dictionary<string, string> { { "category", category } };
        for (int i = 0; i < values.Length; i += 2) custom[values[i]] = values[i + 1];
        _server.AddProduct(id, price, custom);
        IAP.AddProduct(id, formattedPrice);
    }

    /// <summary>
    /// The host's own setup: the island is a save with the tutorial finished, the server runs a gift code and a
    /// gold sale; `pause S` leaves the game for S seconds, as the player switching apps.
    /// </summary>
    public static void StartHost() {
        CIGTutorialManager.State[CIGTutorialManager.FinishedKey] = true;
        Server.AddGiftCode("WELCOME", "Gold:10,Cash:5000", DateTime.UtcNow.AddDays(30));
        Server.SetSale("gold", DateTime.UtcNow.AddHours(2));
        Program.Commands["pause"] = a => {
            EngineLoop.Pause(true);
            Program.Clock.Stop(); // no frames while the game is away
            Thread.Sleep(TimeSpan.FromSeconds(double.Parse(a, System.Globalization.CultureInfo.InvariantCulture)));
            Program.Clock.Start();
            EngineLoop.Pause(false);
            Program.Frames(1);
        };
    }

    public static void AddManagers(GameObject managers) {
        AddPrinters();
        Set(Child(managers, "WebService").AddComponent<CIGWebService>(), "_serverUrl", Server.Url);
        GameObject store = Child(managers, "Store");
        PurchaseHandler handler = store.AddComponent<PurchaseHandler>();
        Set(handler, "_androidPublicKey", "example-public-key");
        Set(store.AddComponent<CIGStoreManager>(), "_purchaseHandler", handler);
        GameObject verification = Child(managers, "PurchaseVerification");
        Serializing serializing = verification.AddComponent<Serializing>();
        serializing.StorageKey = "PurchaseVerification";
        verification.AddComponent<CIGPurchaseVerificationManager>().serializing = serializing;
        Child(managers, "SessionRestarter").AddComponent<CIGSessionRestarter>();
    }

    public static void AddToIsland(GameObject island) {
        island.AddComponent<CIGTutorialManager>();
        Child(island, "SaleManager").AddComponent<CIGSaleManager>();
    }

    /// <summary>The "LoadingScreen" scene: the Bootstrap and the loading screen, which then loads "Island".</summary>
    public static void BuildLoadingScreen() {
        Scenes.Bootstrap();
        DeviceScene.AddOtherGamePanel(Inactive("LoadingScreen").AddComponent<CIGLoadingScreen>()).gameObject.SetActive(true);
    }

    /// <summary>The newsletter and social popups, and the starter package offer in the shop list.</summary>
    public static void AddPopups(GameObject states, GameObject popups, ShopItemsPopupView shop) {
        NewsletterPopupView newsletter = UIScene.Popup<NewsletterPopupState, NewsletterPopupView>(states, popups, "NewsletterPopup");
        Set(newsletter, "_newsletterDescription", UIScene.Label(newsletter.gameObject, "Description"));
        Set(newsletter, "_nameInputbox", Input(newsletter.gameObject, "Name"));
        Set(newsletter, "_emailaddressInputbox", Input(newsletter.gameObject, "Email"));
        Set(newsletter, "_submitButton", UIScene.Button(newsletter.gameObject, "SubmitButton", newsletter, "OnSubmitClicked", "Submit").transform.parent.GetComponent<UIButton>());
        UIScene.Button(newsletter.gameObject, "CloseButton", newsletter, "OnCloseClicked");

        SocialPopupView social = UIScene.Popup<SocialPopupState, SocialPopupView>(states, popups, "SocialPopup");
        Set(social, "_friendCodeLabel", UIScene.Label(social.gameObject, "FriendCode"));
        Set(social, "_redeemInputbox", Input(social.gameObject, "Code"));
        Set(social, "_redeemButton", UIScene.Button(social.gameObject, "RedeemButton", social, "OnRedeemClicked", "Redeem").transform.parent.GetComponent<UIButton>());
        UIScene.Button(social.gameObject, "FacebookButton", social.State, "OpenFacebook", "Facebook");
        UIScene.Button(social.gameObject, "TwitterButton", social.State, "OpenTwitter", "Twitter");
        UIScene.Button(social.gameObject, "CloseButton", social, "OnCloseClicked");

        GameObject pack = Child(shop.gameObject, "StarterPackage");
        shop.StarterPackage = pack.AddComponent<StarterPackageButton>();
        Set(shop.StarterPackage, "_priceLabel", UIScene.Label(pack, "Price"));
        Set(shop.StarterPackage, "_valueLabel", UIScene.Label(pack, "Value"));
        Set(shop.StarterPackage, "_xpLabel", UIScene.Label(pack, "XP"));
    }

    private static UIInput Input(GameObject parent, string name) {
        return Child(parent, name).AddComponent<UIInput>();
    }

    /// <summary>open NewsletterPopupState / SocialPopupState: no route in the game opens them.</summary>
    public static bool Open(PopupManager popups, string state) {
        if (state == "NewsletterPopupState") {
            popups.RequestPopup<NewsletterPopupState>(s => ((NewsletterPopupState)s).SetCallbacks(() => Debug.Log("Newsletter: registered"), () => Debug.Log("Newsletter: closed")));
        } else if (state == "SocialPopupState") {
            popups.RequestPopup<SocialPopupState>(null);
        } else {
            return false;
        }
        return true;
    }


    private static void AddPrinters() {
        Show.Printers[typeof(CIGWebService)] = c => string.Format("key {0}, sale '{1}'", ((CIGWebService)c).UserKey ?? "(none)", ((CIGWebService)c).Sale);
        Show.Printers[typeof(CIGSaleManager)] = c => ((CIGSaleManager)c).CurrentSale.ToString();
        Show.Printers[typeof(CIGStoreManager)] = c => {
            IAPStore<VCISStoreProduct> s = ((CIGStoreManager)c).Store;
            return s == null ? "no store" : string.Join(", ", s.Products.Select(p => p.Identifier + " " + (p.FormattedPrice ?? "(no price)")));
        };
    }
}
