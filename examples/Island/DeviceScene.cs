// The device area's part of the scenes: the loading screen's panel that promotes another game, the other-games
// popup under /UI/Popups with its cell prefab, FPSLimiter with the managers, and the cross-promotion list that the
// game server stand-in holds.
using System.Text;
using IXBERO.Promo;
using LanvoRix;
using UnityEngine;
using UnityEngine.UI;
using static Scenes;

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
        Child(managers, "FPSLimiter").AddComponent<FPSLimiter>();
    }

    /// <summary>
    /// The loading screen's "OtherGame" (SingleItemLoadingScreenController, QuanoTroGames), its hidden "Panel" with
    /// the "Caption" and the game's "Icon" (MoreGamesIcon, RawImage, its "Badge" Image).
    /// </summary>
    public static CIGLoadingScreen AddOtherGamePanel(CIGLoadingScreen screen) {
        GameObject go = Child(screen.gameObject, "OtherGame");
        GameObject panel = Child(go, "Panel");
        GameObject icon = Child(panel, "Icon");
        MoreGamesIcon moreGamesIcon = icon.AddComponent<MoreGamesIcon>();
        Set(moreGamesIcon, "icon", icon.AddComponent<RawImage>());
        Set(moreGamesIcon, "badge", Child(icon, "Badge").AddComponent<Image>());
        Set(moreGamesIcon, "NotInstalledBadge", new Sprite { name = "badge_get" });
        Set(moreGamesIcon, "InstalledBadge", new Sprite { name = "badge_installed" });
        SingleItemLoadingScreenController controller = go.AddComponent<SingleItemLoadingScreenController>();
        Set(controller, "root", panel);
        Set(controller, "MoreGamesText", Child(panel, "Caption").AddComponent<Text>());
        Set(controller, "anotherGame", moreGamesIcon);
        Set(controller, "thisGroup", panel.AddComponent<VerticalLayoutGroup>());
        Set(controller, "moreGames", Games(go));
        Set(screen, "_otherGame", controller);
        Set(screen, "_quanotroGameId", GameId);
        return screen;
    }

    /// <summary>The other-games popup: its scroll view, and the state with the cell prefab (icon, title, download button).</summary>
    public static void AddToUI(GameObject states, GameObject popups) {
        OtherGamesPopupView view = UIScene.Popup<OtherGamesPopupState, OtherGamesPopupView>(states, popups, "OtherGamesPopup");
        GameObject scroll = Child(view.gameObject, "Scroll");
        scroll.AddComponent<UIPanel>().depth = 11;
        view.Scrollview = scroll.AddComponent<UIScrollView>();
        UIScene.Button(view.gameObject, "CloseButton", view, "OnCloseClicked");

        GameObject cell = EngineLoop.CreatePrefab("OtherGameItem");
        OtherGameItem item = cell.AddComponent<OtherGameItem>();
        Set(item, "icon", Child(cell, "Icon").AddComponent<UITexture>());
        Set(item, "titleLabel", Child(cell, "Title").AddComponent<UILabel>());
        UIScene.Button(cell, "DownloadButton", item, "OnDownloadButtonClick", "Get");
        Set(view.State, "_quanotroGameId", GameId);
        Set(view.State, "_moreGames", Games(view.gameObject));
        Set(view.State, "_itemPrefab", item);
    }

    private static QuanoTroGames Games(GameObject go) {
        QuanoTroGames games = go.AddComponent<QuanoTroGames>();
        Set(games, "serverUrl", ServerUrl);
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
