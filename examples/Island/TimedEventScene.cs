// The timed event's part of the main scene, as Unity would load it: the event assets (Christmas, and an event whose
// dates hold the run's date, since today lies outside Christmas), the settings, TimedEventManager, and on /Island the
// collectable item manager and the moving object manager with the sleigh prefab and its snowflake items; the progress
// popup under /UI/Popups with its reward step prefab; the Snowman reward building.
using System;
using System.Globalization;
using System.Linq;
using LanvoRix;
using UnityEngine;
using static Scenes;

public static class TimedEventScene {
    public const string RunEventName = "WinterFestival";

    private static UIAtlas _atlas;

    public static void Build(GameObject island) {
        AddPrinters();
        _atlas = EngineLoop.CreatePrefab("EventAtlas").AddComponent<UIAtlas>();
        _atlas.spriteList.Add(new UISpriteData { name = "gift", width = 40, height = 40 });
        GameObject settings = Inactive("Settings");
        settings.AddComponent<CIGSettings>();
        settings.SetActive(true);

        TimedEventMovingObject sleigh = Sleigh();
        BuildingManager buildings = BuildingManager.Instance;
        buildings.buildings = buildings.buildings.Concat(new[] { RewardBuilding() }).ToArray();
        GameObject events = Inactive("TimedEvents");
        Set(events.AddComponent<TimedEventManager>(), "_timedEvents", new[] {
            Event(new TimedEvent(), RunEventName, "Winter Festival", sleigh, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(14)),
            Event(new ChristmasEvent(), "ChristmasEvent", "Christmas", sleigh, null, null),
        });
        events.SetActive(true);

        GameObject onIsland = Inactive("TimedEvent", island);
        TimedEventCollectableItemManager items = onIsland.AddComponent<TimedEventCollectableItemManager>();
        Set(items, "_currencyRewardClicks", new[] { 5, 10 });
        Set(items, "_currencyRewardValues", new[] { 500, 1000 });
        Set(items, "_buildingRewardClicks", 15);
        Set(onIsland.AddComponent<TimedEventMovingObjectManager>(), "_island", island.GetComponent<IsometricIsland>());
        onIsland.SetActive(true);
        BuildPopup(onIsland);
    }

    /// <summary>The event asset; null dates leave them to the event's class (ChristmasEvent's own window).</summary>
    private static TimedEvent Event(TimedEvent e, string name, string title, TimedEventMovingObject sleigh, DateTime? start, DateTime? end) {
        e.name = name;
        if (start.HasValue) Set(e, "_startDate", start.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        if (end.HasValue) Set(e, "_endDate", end.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        Set(e, "_eventName", title);
        Set(e, "_collectableName", "snowflakes");
        Set(e, "_movingObject", sleigh);
        Set(e, "_movingObjectMinSpawnTimeSeconds", 20f);
        Set(e, "_movingObjectMaxSpawnTimeSeconds", 30f);
        Set(e, "_movingObjectMaxLevelReachedMinSpawnTimeInSeconds", 60f);
        Set(e, "_movingObjectMaxLevelReachedMaxSpawnTimeInSeconds", 90f);
        Set(e, "_rewardsBuilding", "Snowman");
        Set(e, "_giftIconSprite", "gift");
        Set(e, "_uiAtlas", _atlas);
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
        Set(sleigh, "_animatedObjectSpriteRenderer", Renderer(prefab, "Sprite", 200, 100));
        Set(sleigh, "_shadowSpriteRenderer", Renderer(prefab, "Shadow", 200, 30));
        Set(sleigh, "_collectableItemsSpawnPoint", Child(prefab, "SpawnPoint").transform);
        Set(sleigh, "_trailingParticles", Child(prefab, "Trail").AddComponent<ParticleSystem>());
        AudioSource bells = prefab.AddComponent<AudioSource>();
        bells.clip = Clip("sleigh_bells", 4f);
        bells.loop = true;
        bells.volume = 0f;
        Set(sleigh, "_objectAudioSource", bells);
        Set(sleigh, "_randomAudioClips", new[] { Clip("ho_ho_ho", 2f), Clip("jingle", 2f) });
        Set(sleigh, "_clickSound", Clip("sleigh_click", 1f));
        Set(sleigh, "_clickHandler", prefab.AddComponent<Clickable>());

        GameObject item = EngineLoop.CreatePrefab("Snowflake");
        item.SetActive(false);
        item.AddComponent<SpriteRenderer>().sprite = IslandScene.Placeholder("snowflake", 30, 30);
        Set(sleigh, "_collectableItemPrefab", item.AddComponent<TimedEventCollectableItem>());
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
        Set(view.State, "_movingObjectManager", onIsland.GetComponent<TimedEventMovingObjectManager>());
        Set(view, "_popupBackgroundObject", window);
        Set(view, "_titleLabel", UIScene.Label(window, "Title"));
        Set(view, "_timeLeftLabel", UIScene.Label(window, "TimeLeft"));
        Set(view, "_descriptionLabel", UIScene.Label(window, "Description"));
        GameObject progress = Child(window, "Progress");
        Set(view, "_progressContainerObject", progress);
        Set(view, "_progressBarBackground", UIScene.Sprite(progress, "Bar", 400, 20));
        Set(view, "_progressBarForeground", UIScene.Sprite(progress, "Fill", 0, 20));
        Set(view, "_giftIcon", UIScene.Sprite(progress, "Gift", 40, 40));
        Set(view, "_rewardStep", RewardStep());
        GameObject building = Child(window, "SpecialBuilding");
        UI2DSprite icon = building.AddComponent<UI2DSprite>();
        icon.width = icon.height = 160;
        Set(view, "_specialBuildingIcon2d", icon);
        Set(view, "_specialBuildingSpriteAnchor", building.AddComponent<UIAnchor>());
        GameObject claim = UIScene.Button(building, "Claim", view, "OnSpecialBuildingClicked", "Claim").transform.parent.gameObject;
        Set(view, "_collectSpecialBuildingButton", claim.GetComponent<UIButton>());
        Set(view, "_collectSpecialBuildingTweener", claim.AddComponent<Tweening.Tweener>());
        Set(view, "_specialBuildingCollectedSprite", UIScene.Sprite(building, "Collected", 40, 40).gameObject);
        Set(view, "_buildSpecialBuildingButtonObject", UIScene.Button(window, "BuildButton", view, "OnBuildSpecialBuildingClicked", "Build").transform.parent.gameObject);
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
        Set(step, "_rewardText", UIScene.Label(prefab, "Reward"));
        GameObject collect = UIScene.Button(prefab, "CollectButton", step, "OnCollectCurrencyClicked", "Collect").transform.parent.gameObject;
        Set(step, "_collectButton", collect.GetComponent<UIButton>());
        Set(step, "_tweener", collect.AddComponent<Tweening.Tweener>());
        Set(step, "_rewardCollectedSprite", UIScene.Sprite(prefab, "Collected", 30, 30).gameObject);
        return step;
    }

    private static SpriteRenderer Renderer(GameObject parent, string name, int width, int height) {
        SpriteRenderer renderer = Child(parent, name).AddComponent<SpriteRenderer>();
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
