// The timed event's part of the main scene, as Unity would load it: the event assets (Christmas, and an event whose
// dates hold the run's date, since today lies outside Christmas), the settings, TimedEventManager, and on /Island the
// collectable item manager and the moving object manager with the sleigh prefab and its snowflake items; the progress
// popup under /UI/Popups with its reward step prefab; the Snowman reward building.
using System;
using System.Globalization;
using System.Linq;
using LanvoRix;
using UnityEngine;

public static class TimedEventScene {
    public const string RunEventName = "WinterFestival";

    private static UIAtlas _atlas;

    public static void Build(GameObject island) {
        AddPrinters();
        _atlas = EngineLoop.CreatePrefab("EventAtlas").AddComponent<UIAtlas>();
        _atlas.spriteList.Add(new UISpriteData { name = "gift", width = 40, height = 40 });
        GameObject settings = Scenes.Inactive("Settings");
        settings.AddComponent<CIGSettings>();
        settings.SetActive(true);

        TimedEventMovingObject sleigh = Sleigh();
        BuildingManager buildings = BuildingManager.Instance;
        buildings.buildings = buildings.buildings.Concat(new[] { RewardBuilding() }).ToArray();
        GameObject events = Scenes.Inactive("TimedEvents");
        Scenes.Set(events.AddComponent<TimedEventManager>(), "_timedEvents", new[] {
            Event(new TimedEvent(), RunEventName, "Winter Festival", sleigh, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(14)),
            Event(new ChristmasEvent(), "ChristmasEvent", "Christmas", sleigh, null, null),
        });
        events.SetActive(true);

        GameObject onIsland = Scenes.Inactive("TimedEvent", island);
        TimedEventCollectableItemManager items = onIsland.AddComponent<TimedEventCollectableItemManager>();
        Scenes.Set(items, "_currencyRewardClicks", new[] { 5, 10 });
        Scenes.Set(items, "_currencyRewardValues", new[] { 500, 1000 });
        Scenes.Set(items, "_buildingRewardClicks", 15);
        Scenes.Set(onIsland.AddComponent<TimedEventMovingObjectManager>(), "_island", island.GetComponent<IsometricIsland>());
        onIsland.SetActive(true);
        BuildPopup(onIsland);
    }

    /// <summary>The event asset; null dates leave them to the event's class (ChristmasEvent's own window).</summary>
    private static TimedEvent Event(TimedEvent e, string name, string title, TimedEventMovingObject sleigh, DateTime? start, DateTime? end) {
        e.name = name;
        if (start.HasValue) Scenes.Set(e, "_startDate", start.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        if (end.HasValue) Scenes.Set(e, "_endDate", end.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        Scenes.Set(e, "_eventName", title);
        Scenes.Set(e, "_collectableName", "snowflakes");
        Scenes.Set(e, "_movingObject", sleigh);
        Scenes.Set(e, "_movingObjectMinSpawnTimeSeconds", 20f);
        Scenes.Set(e, "_movingObjectMaxSpawnTimeSeconds", 30f);
        Scenes.Set(e, "_movingObjectMaxLevelReachedMinSpawnTimeInSeconds", 60f);
        Scenes.Set(e, "_movingObjectMaxLevelReachedMaxSpawnTimeInSeconds", 90f);
        Scenes.Set(e, "_rewardsBuilding", "Snowman");
        Scenes.Set(e, "_giftIconSprite", "gift");
        Scenes.Set(e, "_uiAtlas", _atlas);
        return e;
    }

    /// <summary>The event's reward building: a 1x1 snowman, not sold in the shop, so free to place.</summary>
    private static GameObject RewardBuilding() {
        GameObject prefab = EngineLoop.CreatePrefab("Snowman");
        prefab.AddComponent<SpriteRenderer>().sprite = IslandScene.Placeholder("snowman", 100, 150);
        prefab.AddComponent<CIGBuilding>().constructionTime = 5f;
        return prefab;
    }

    /// <summary>The flying sleigh: sprite, shadow, item spawn point, trail, looping bells, click and announcement clips.</summary>
    private static TimedEventMovingObject Sleigh() {
        GameObject prefab = EngineLoop.CreatePrefab("Sleigh");
        TimedEventMovingObject sleigh = prefab.AddComponent<TimedEventMovingObject>();
        Scenes.Set(sleigh, "_animatedObjectSpriteRenderer", Renderer(prefab, "Sprite", 200, 100));
        Scenes.Set(sleigh, "_shadowSpriteRenderer", Renderer(prefab, "Shadow", 200, 30));
        Scenes.Set(sleigh, "_collectableItemsSpawnPoint", Scenes.Child(prefab, "SpawnPoint").transform);
        Scenes.Set(sleigh, "_trailingParticles", Scenes.Child(prefab, "Trail").AddComponent<ParticleSystem>());
        AudioSource bells = prefab.AddComponent<AudioSource>();
        bells.clip = Scenes.Clip("sleigh_bells", 4f);
        bells.loop = true;
        bells.volume = 0f;
        Scenes.Set(sleigh, "_objectAudioSource", bells);
        Scenes.Set(sleigh, "_randomAudioClips", new[] { Scenes.Clip("ho_ho_ho", 2f), Scenes.Clip("jingle", 2f) });
        Scenes.Set(sleigh, "_clickSound", Scenes.Clip("sleigh_click", 1f));
        Scenes.Set(sleigh, "_clickHandler", prefab.AddComponent<Clickable>());

        GameObject item = EngineLoop.CreatePrefab("Snowflake");
        item.SetActive(false);
        item.AddComponent<SpriteRenderer>().sprite = IslandScene.Placeholder("snowflake", 30, 30);
        Scenes.Set(sleigh, "_collectableItemPrefab", item.AddComponent<TimedEventCollectableItem>());
        return sleigh;
    }

    /// <summary>
    /// The progress popup with its state under /UI/Popups/States and its view under /UI/Popups: title, countdown,
    /// description, the progress bar with the gift icon and the reward steps, the special building with its claim
    /// button and collected mark, the build button; and the reward step prefab.
    /// </summary>
    private static void BuildPopup(GameObject onIsland) {
        GameObject popups = GameObject.Find("/UI/Popups");
        TimedEventProgressPopupView view = UIScene.Popup<TimedEventProgressPopupState, TimedEventProgressPopupView>(GameObject.Find("/UI/Popups/States"), popups, "TimedEventProgressPopup");
        GameObject window = view.Tweens[0].gameObject;
        Scenes.Set(view.State, "_movingObjectManager", onIsland.GetComponent<TimedEventMovingObjectManager>());
        Scenes.Set(view, "_popupBackgroundObject", window);
        Scenes.Set(view, "_titleLabel", UIScene.Label(window, "Title"));
        Scenes.Set(view, "_timeLeftLabel", UIScene.Label(window, "TimeLeft"));
        Scenes.Set(view, "_descriptionLabel", UIScene.Label(window, "Description"));
        GameObject progress = Scenes.Child(window, "Progress");
        Scenes.Set(view, "_progressContainerObject", progress);
        Scenes.Set(view, "_progressBarBackground", UIScene.Sprite(progress, "Bar", 400, 20));
        Scenes.Set(view, "_progressBarForeground", UIScene.Sprite(progress, "Fill", 0, 20));
        Scenes.Set(view, "_giftIcon", UIScene.Sprite(progress, "Gift", 40, 40));
        Scenes.Set(view, "_rewardStep", RewardStep());
        GameObject building = Scenes.Child(window, "SpecialBuilding");
        UI2DSprite icon = building.AddComponent<UI2DSprite>();
        icon.width = icon.height = 160;
        Scenes.Set(view, "_specialBuildingIcon2d", icon);
        Scenes.Set(view, "_specialBuildingSpriteAnchor", building.AddComponent<UIAnchor>());
        GameObject claim = UIScene.Button(building, "Claim", view, "OnSpecialBuildingClicked", "Claim").transform.parent.gameObject;
        Scenes.Set(view, "_collectSpecialBuildingButton", claim.GetComponent<UIButton>());
        Scenes.Set(view, "_collectSpecialBuildingTweener", claim.AddComponent<Tweening.Tweener>());
        Scenes.Set(view, "_specialBuildingCollectedSprite", UIScene.Sprite(building, "Collected", 40, 40).gameObject);
        Scenes.Set(view, "_buildSpecialBuildingButtonObject", UIScene.Button(window, "BuildButton", view, "OnBuildSpecialBuildingClicked", "Build").transform.parent.gameObject);
        UIScene.Button(window, "CloseButton", view, "OnCloseClicked");

        Action<string> open = Program.Commands["open"];
        Program.Commands["open"] = args => {
            if (args == "TimedEventProgressPopupState") PopupManager.Instance.RequestPopup<TimedEventProgressPopupState>(null);
            else open(args);
        };
    }

    /// <summary>A step along the bar: its cash label, collect button with its highlight tween, collected mark.</summary>
    private static TimedEventRewardStep RewardStep() {
        GameObject prefab = EngineLoop.CreatePrefab("RewardStep");
        TimedEventRewardStep step = prefab.AddComponent<TimedEventRewardStep>();
        Scenes.Set(step, "_rewardText", UIScene.Label(prefab, "Reward"));
        GameObject collect = UIScene.Button(prefab, "CollectButton", step, "OnCollectCurrencyClicked", "Collect").transform.parent.gameObject;
        Scenes.Set(step, "_collectButton", collect.GetComponent<UIButton>());
        Scenes.Set(step, "_tweener", collect.AddComponent<Tweening.Tweener>());
        Scenes.Set(step, "_rewardCollectedSprite", UIScene.Sprite(prefab, "Collected", 30, 30).gameObject);
        return step;
    }

    private static SpriteRenderer Renderer(GameObject parent, string name, int width, int height) {
        SpriteRenderer renderer = Scenes.Child(parent, name).AddComponent<SpriteRenderer>();
        renderer.sprite = IslandScene.Placeholder(name.ToLowerInvariant(), width, height);
        return renderer;
    }

    private static void AddPrinters() {
        Show.Printers[typeof(ParticleSystem)] = c => ((ParticleSystem)c).isPlaying ? "playing" : "stopped";
        Show.Printers[typeof(Tweening.Tweener)] = c => ((Tweening.Tweener)c).IsPlaying ? "playing" : "stopped";
        Show.Printers[typeof(TimedEventCollectableItemManager)] = c => {
            TimedEventCollectableItemManager m = (TimedEventCollectableItemManager)c;
            string line = "collected " + m.TotalCollected + (m.ProgressMaximumLevelReached ? ", max level" : "");
            foreach (TimedEventCurrencyCollectableReward r in m.CurrencyCollectableRewards) line += Reward(r, r.RewardValue + " cash");
            return m.BuildingCollectableReward == null ? line : line + Reward(m.BuildingCollectableReward, "building");
        };
    }

    private static string Reward(TimedEventCollectableReward r, string what) {
        return "; " + what + " at " + r.Clicks + (r.Collected ? " collected" : r.Unlocked ? " unlocked" : "");
    }
}
