// The device area's part of the scenes: the loading screen's panel that promotes another game, the other-games
// popup under /UI/Popups with its cell prefab, FPSLimiter with the managers, and the cross-promotion list that the
// game server stand-in holds.
using System.Text;
using IXBERO.Promo;
using LanvoRix;
using UnityEngine;
using UnityEngine.UI;

public static class DeviceScene {
    /// <summary>This game's id on the cross-promotion server (its store id).</summary>
    public const string GameId = "com.example.island";

    private static bool _gamesListed;

    /// <summary>The game server stand-in's address, its cross-promotion list filled once: this game and three others.</summary>
    public static string ServerUrl {
        get {
            if (!_gamesListed) {
                _gamesListed = true;
                foreach (string[] game in new[] { new[] { GameId, "Island City" }, new[] { "com.example.farm", "Farm Valley" },
                    new[] { "com.example.castle", "Castle Builder" }, new[] { "com.example.harbor", "Harbor Town" } }) {
                    StoreScene.Server.AddGame(game[0], game[1], Encoding.UTF8.GetBytes("icon of " + game[1]));
                }
            }
            return StoreScene.Server.Url;
        }
    }

    /// <summary>The host's device has the first other game installed.</summary>
    public static void StartHost() {
        MultiplatformManager.Instance.NativeBindings.InstalledApps.Add("com.example.farm");
    }

    public static void AddManagers(GameObject managers) {
        AddPrinters();
        Scenes.Child(managers, "FPSLimiter").AddComponent<FPSLimiter>();
    }

    /// <summary>
    /// The loading screen's "OtherGame" (SingleItemLoadingScreenController, QuanoTroGames), its hidden "Panel" with
    /// the "Caption" and the game's "Icon" (MoreGamesIcon, RawImage, its "Badge" Image).
    /// </summary>
    public static CIGLoadingScreen AddOtherGamePanel(CIGLoadingScreen screen) {
        GameObject go = Scenes.Child(screen.gameObject, "OtherGame");
        GameObject panel = Scenes.Child(go, "Panel");
        GameObject icon = Scenes.Child(panel, "Icon");
        MoreGamesIcon moreGamesIcon = icon.AddComponent<MoreGamesIcon>();
        Scenes.Set(moreGamesIcon, "icon", icon.AddComponent<RawImage>());
        Scenes.Set(moreGamesIcon, "badge", Scenes.Child(icon, "Badge").AddComponent<Image>());
        Scenes.Set(moreGamesIcon, "NotInstalledBadge", new Sprite { name = "badge_get" });
        Scenes.Set(moreGamesIcon, "InstalledBadge", new Sprite { name = "badge_installed" });
        SingleItemLoadingScreenController controller = go.AddComponent<SingleItemLoadingScreenController>();
        Scenes.Set(controller, "root", panel);
        Scenes.Set(controller, "MoreGamesText", Scenes.Child(panel, "Caption").AddComponent<Text>());
        Scenes.Set(controller, "anotherGame", moreGamesIcon);
        Scenes.Set(controller, "thisGroup", panel.AddComponent<VerticalLayoutGroup>());
        Scenes.Set(controller, "moreGames", Games(go));
        Scenes.Set(screen, "_otherGame", controller);
        Scenes.Set(screen, "_quanotroGameId", GameId);
        return screen;
    }

    /// <summary>The other-games popup: its scroll view, and the state with the cell prefab (icon, title, download button).</summary>
    public static void AddToUI(GameObject states, GameObject popups) {
        OtherGamesPopupView view = UIScene.Popup<OtherGamesPopupState, OtherGamesPopupView>(states, popups, "OtherGamesPopup");
        GameObject scroll = Scenes.Child(view.gameObject, "Scroll");
        scroll.AddComponent<UIPanel>().depth = 11;
        view.Scrollview = scroll.AddComponent<UIScrollView>();
        UIScene.Button(view.gameObject, "CloseButton", view, "OnCloseClicked");

        GameObject cell = EngineLoop.CreatePrefab("OtherGameItem");
        OtherGameItem item = cell.AddComponent<OtherGameItem>();
        Scenes.Set(item, "icon", Scenes.Child(cell, "Icon").AddComponent<UITexture>());
        Scenes.Set(item, "titleLabel", Scenes.Child(cell, "Title").AddComponent<UILabel>());
        UIScene.Button(cell, "DownloadButton", item, "OnDownloadButtonClick", "Get");
        Scenes.Set(view.State, "_quanotroGameId", GameId);
        Scenes.Set(view.State, "_moreGames", Games(view.gameObject));
        Scenes.Set(view.State, "_itemPrefab", item);
    }

    private static QuanoTroGames Games(GameObject go) {
        QuanoTroGames games = go.AddComponent<QuanoTroGames>();
        Scenes.Set(games, "serverUrl", ServerUrl);
        return games;
    }

    private static void AddPrinters() {
        Show.Printers[typeof(FPSLimiter)] = c => "target " + Application.targetFrameRate + " fps";
        Show.Printers[typeof(Text)] = c => "\"" + ((Text)c).text + "\"";
        Show.Printers[typeof(RawImage)] = c => (((RawImage)c).texture != null ? "icon" : "no icon") + (((RawImage)c).color.Equals(Color.gray) ? " greyed" : "");
        Show.Printers[typeof(Image)] = c => ((Image)c).sprite != null ? ((Image)c).sprite.name : "no sprite";
        Show.Printers[typeof(UITexture)] = c => ((UITexture)c).mainTexture != null ? "icon" : "no icon";
    }
}
