// The achievement screens under /UI/Popups/Achievements (states under /UI/Popups/States), wired before they
// wake as a loaded prefab is: the achievement popup and the achievements list with its row prefab. No route in
// the game's code opens them, so `open` learns them.
using System;
using UnityEngine;

/// <summary>
/// Registers a show-command printer for the achievement manager and builds the achievement popup
/// and the achievements list popup under an Achievements container that stays inactive until all
/// their widgets, row prefab and close buttons are wired. The Item helper is shared by the single
/// popup and the list's row prefab, so both carry the same icon, title, progress, reward and
/// currency widgets. The open command is then wrapped: the two achievement state names are handled
/// here, and any other argument goes on to the handler that was registered before.
/// </summary>
public static class AchievementScene {
    public static void Build(GameObject ui) {
        Show.Printers[typeof(CIGAchievementManager)] = c => {
            CIGAchievementManager m = (CIGAchievementManager)c;
            return "expansions " + m.Expansions.Value;
        };
        // The container is created inactive so every component added below is in place before any
        // of them wakes; it is switched on only after both popups are wired.
        GameObject popups = Scenes.Inactive("Achievements", GameObject.Find("/UI/Popups")), states = GameObject.Find("/UI/Popups/States");

        AchievementPopupView popup = UIScene.Popup<AchievementPopupState, AchievementPopupView>(states, popups, "AchievementPopup");
        popup.Item = Item(popup.gameObject);
        UIScene.Button(popup.gameObject, "CloseButton", popup, "OnCloseClicked");

        AchievementsListPopupView list = UIScene.Popup<AchievementsListPopupState, AchievementsListPopupView>(states, popups, "AchievementsListPopup");
        GameObject scroll = Scenes.Child(list.gameObject, "Scroll");
        scroll.AddComponent<UIPanel>().depth = 11;
        scroll.AddComponent<UIScrollView>();
        // Rows of the list are placed under the scroll object, which gets its own panel and scroll
        // view just above.
        list.Container = scroll.transform;
        list.ItemPrefab = Item(EngineLoop.CreatePrefab("AchievementRow"));
        UIScene.Button(list.gameObject, "CloseButton", list, "OnCloseClicked");
        popups.SetActive(true);

        // The previous handler is captured before it is replaced, so other popup names still reach
        // it.
        Action<string> open = Program.Commands["open"];
        Program.Commands["open"] = args => {
            // Splits at the first space only, so "AchievementPopupState X" gives the state name
            // and "X"; the achievement popup needs that second word, and Enum.Parse needs it to
            // name an AchievementType member.
            string[] words = args.Split(new[] { ' ' }, 2);
            PopupManager popupManager = PopupManager.Instance;
            if (words[0] == "AchievementPopupState") {
                CIGEnums.AchievementType type = (CIGEnums.AchievementType)Enum.Parse(typeof(CIGEnums.AchievementType), words[1]);
                // The lambda gets the requested state and sets its Achievement to the parsed type.
                popupManager.RequestPopup<AchievementPopupState>(state => ((AchievementPopupState)state).Achievement = type);
            } else if (words[0] == "AchievementsListPopupState") {
                popupManager.RequestPopup<AchievementsListPopupState>(null);
            } else {
                open(args);
            }
        };
    }

    /// <summary>
    /// Adds AchievementItem to the object and creates its Icon, Title, Progress and Reward
    /// children, with a cash/gold Currency toggle nested under the reward label.
    /// </summary>
    private static AchievementItem Item(GameObject go) {
        AchievementItem item = go.AddComponent<AchievementItem>();
        item.IconSprite = UIScene.Sprite(go, "Icon");
        item.TitleLabel = UIScene.Label(go, "Title");
        item.ProgressLabel = UIScene.Label(go, "Progress");
        item.RewardLabel = UIScene.Label(go, "Reward");
        item.CurrencyToggle = UIScene.Toggle(item.RewardLabel.gameObject, "Currency", "cash", "gold");
        return item;
    }
}
