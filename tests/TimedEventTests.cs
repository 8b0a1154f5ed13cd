/*
 * Checks the timed event in the example scene. It covers the sleigh's announcement, crossing,
 * drops and return; the currency and building rewards unlocked by the total collected and kept in
 * storage; the progress popup's countdown, bar and steps; the event date rules; and claiming and
 * placing the building reward. Scene seeds Unity's random generator with 3 and can preset
 * TotalCollected in the event's storage dictionary before the scene is built. Until runs
 * 1/30-second frames until a condition holds and fails once a real-time limit passes. Dispose
 * closes any popup a test left open.
 */
using System;
using System.Linq;
using IXBERO.Storage;
using UnityEngine;
using Xunit;

/// <summary>The example's timed event (see TimedEventScene): the WinterFestival event, its sleigh and snowflakes.</summary>
[Collection("Engine")]
public class TimedEventTests : IDisposable {
    private const float Frame = 1f / 30f;

    /// <summary>Closes the popup a test left open: the progress popup's own OnDestroy hides the base's count keeping.</summary>
    public void Dispose() {
        // IsAvailable is checked first because a test may end without a popup manager.
        PopupBaseState open = PopupManager.IsAvailable ? PopupManager.Instance.Fsm.CurrentState as PopupBaseState : null;
        if (open != null) open.ClosePopup(null, false, true);
    }

    private static TimedEventCollectableItemManager Items {
        get { return TimedEventCollectableItemManager.Instance; }
    }

    /// <summary>The example scene after two frames (the sleigh comes in Start); stored progress of the event first when given.</summary>
    private static TimedEventMovingObject Scene(int totalCollected = 0) {
        Engine.Reset();
        // Seeding before the scene is built makes the scene's random choices repeat from run to
        // run.
        UnityEngine.Random.InitState(3);
        // Progress is written after Reset and before BuildMain so that the managers find it when
        // the scene starts.
        if (totalCollected > 0) Progress()["TotalCollected"] = totalCollected;
        Scenes.BuildMain();
        EngineLoop.Frame(Frame);
        EngineLoop.Frame(Frame);
        return UnityEngine.Object.FindObjectOfType<TimedEventMovingObject>();
    }

    private static TimedEventProgressPopupView OpenPopup() {
        PopupManager.Instance.RequestPopup<TimedEventProgressPopupState>(null);
        EngineLoop.Frame(Frame);
        return UnityEngine.Object.FindObjectOfType<TimedEventProgressPopupView>();
    }

    private static T Part<T>(string path) {
        return GameObject.Find("/UI/Popups/TimedEventProgressPopup/Window/" + path).GetComponent<T>();
    }

    private static System.Collections.Generic.Dictionary<string, object> Progress() {
        // The key joins "TimedEvent." with the example's event name.
        return Storage.Get(StorageLifecycle.Game).GetDictionary("TimedEvent." + TimedEventScene.RunEventName);
    }

    private static bool Visible(TimedEventMovingObject sleigh) {
        // The first child SpriteRenderer being enabled is taken to mean that the sleigh is shown.
        return sleigh.GetComponentsInChildren<SpriteRenderer>()[0].enabled;
    }

    private static TimedEventCollectableItem[] Falling() {
        return UnityEngine.Object.FindObjectsOfType<TimedEventCollectableItem>();
    }

    /// <summary>Runs frames until the condition holds (at most limit seconds); returns the real time then.</summary>
    private static float Until(Func<bool> condition, float limit = 200f) {
        float end = Time.realtimeSinceStartup + limit;
        while (!condition()) {
            Assert.True(Time.realtimeSinceStartup < end, "timed out");
            EngineLoop.Frame(Frame);
        }
        return Time.realtimeSinceStartup;
    }

    [Fact]
    public void SleighIsAnnouncedCrossesFromASideDropsItemsFadesAndComesBack() {
        TimedEventMovingObject sleigh = Scene();
        AudioSource bells = sleigh.GetComponent<AudioSource>();
        LanvoRix.IsometricIsland island = LanvoRix.IsometricIsland.Current(sleigh);
        Camera camera = island.islandCamera;
        float announced = 0f, appeared = 0f;
        string log = Run.Logged(sounds => {
            // Inside Run.Logged, sounds holds the log so far, and announced is the time of the
            // first "Sound: " line.
            announced = Until(() => sounds.ToString().Contains("Sound: "));
            Assert.Empty(Falling());
            appeared = Until(() => Visible(sleigh));
        });
        Assert.Matches("Sound: (ho_ho_ho|jingle)", log);
        // The announcement comes 17 to 27.1 seconds in, and the sleigh appears about 3 seconds
        // after it.
        Assert.InRange(announced, 17f, 27.1f);
        Assert.InRange(appeared - announced, 2.9f, 3.1f);
        // A negative x scale means the sleigh enters from the left, starting just outside the
        // camera's view on that side.
        bool fromLeft = sleigh.transform.localScale.x < 0f;
        float x = sleigh.transform.position.x;
        Assert.True(fromLeft ? x < camera.ViewportToWorldPoint(Vector3.zero).x : x > camera.ViewportToWorldPoint(Vector3.one).x);
        Assert.True(sleigh.GetComponentInChildren<ParticleSystem>().isPlaying);

        int dropped = 0;
        float left = Until(() => {
            // Keeps the most items seen falling at once until the sleigh is hidden.
            dropped = Math.Max(dropped, Falling().Length);
            return !Visible(sleigh);
        });
        Assert.True(dropped >= 2);
        x = sleigh.transform.position.x;
        // It ends beyond the island's bounds on the far side.
        Assert.True(fromLeft ? x > island.islandWorldBounds.max.x : x < island.islandWorldBounds.min.x);
        Assert.False(sleigh.GetComponentInChildren<ParticleSystem>().isPlaying);
        // The bells keep playing after the sleigh vanishes. Since nothing was tapped, the total
        // stays 0.
        Assert.True(bells.isPlaying && bells.volume > 0f);
        Until(() => !bells.isPlaying && Falling().Length == 0);
        Assert.Equal(0, Items.TotalCollected);
        // The next arrival comes 20 to 30.1 seconds after the sleigh left.
        Assert.InRange(Until(() => Visible(sleigh)) - left, 20f, 30.1f);
    }

    [Fact]
    public void SoundsSwitchedOffMidCrossingStopTheBells() {
        TimedEventMovingObject sleigh = Scene();
        AudioSource bells = sleigh.GetComponent<AudioSource>();
        Until(() => Visible(sleigh));
        Assert.True(bells.isPlaying);
        GameObject.Find("/Island").SendMessage("Sounds", "off");
        // The bells must stop within the same call, without waiting for a frame.
        Assert.False(bells.isPlaying);
    }

    [Fact]
    public void OnceTheBuildingRewardIsUnlockedTheSleighComesLessOftenAndDropsNothing() {
        TimedEventMovingObject sleigh = Scene(15);
        Assert.True(Items.ProgressMaximumLevelReached);
        // With 15 collected the maximum level is reached, and the sleigh first appears 60 to 90.1
        // seconds in.
        Assert.InRange(Until(() => Visible(sleigh)), 60f, 90.1f);
        // Waits until an item falls or the sleigh leaves; finding no items then shows that nothing
        // was dropped.
        Until(() => Falling().Length > 0 || !Visible(sleigh));
        Assert.Empty(Falling());
    }

    private static void TapUntil(int total) {
        Until(() => {
            // Clicks every falling item on each frame; if too few fall, Until's time limit fails
            // the test.
            foreach (TimedEventCollectableItem item in Falling()) item.SendMessage("OnClick");
            return Items.TotalCollected >= total;
        });
    }

    [Fact]
    public void TappedItemsCountUnlockTheStepsAndACollectedStepStaysCollectedAcrossARestart() {
        Scene();
        TapUntil(5);
        TimedEventCurrencyCollectableReward first = Items.CurrencyCollectableRewards[0], second = Items.CurrencyCollectableRewards[1];
        // Five collected unlock only the first currency step.
        Assert.True(first.Unlocked && !second.Unlocked && !Items.BuildingCollectableReward.Unlocked);
        // Collecting the locked second step has no effect, while the unlocked first is collected.
        second.Collect();
        first.Collect();
        Assert.True(first.Collected && !second.Collected);

        Run.Restart();
        EngineLoop.Frame(Frame);
        // The total and the first step's collected flag are read back from storage after the
        // restart.
        Assert.Equal(5, Items.TotalCollected);
        Assert.True(Items.CurrencyCollectableRewards[0].Collected);
    }

    [Fact]
    public void ProgressPopupCountsDownFillsTheBarPlacesTheStepsAndPaysAStepOnce() {
        Scene(7);
        TimedEventProgressPopupView view = OpenPopup();
        // The countdown shows 13 or 14 days plus hours.
        Assert.Matches(@"^Ends in 1[34]d \d+h$", Part<UILabel>("TimeLeft").text);
        Assert.Equal("Winter Festival", Part<UILabel>("Title").text);
        Assert.Equal("Collect snowflakes to win the Snowman!", Part<UILabel>("Description").text);
        // With 7 collected, the fill is 186 wide and the two steps sit at x 133 and 267, with only
        // the first enabled.
        Assert.Equal(186, Part<UISprite>("Progress/Fill").width);
        TimedEventRewardStep[] steps = view.GetComponentsInChildren<TimedEventRewardStep>();
        Assert.Equal(new[] { 133, 267 }, steps.Select(s => Mathf.RoundToInt(s.transform.localPosition.x)));
        Assert.Equal(new[] { true, false }, steps.Select(s => s.GetComponentInChildren<UIButton>().isEnabled));
        Assert.False(Part<UIButton>("SpecialBuilding/Claim").isEnabled);
        Assert.False(GameObject.Find("/UI/Popups/TimedEventProgressPopup/Window/SpecialBuilding/Collected"));

        decimal cash = CIGGameState.Instance.Balance.GetValue("Cash");
        steps[0].GetComponentInChildren<UIButton>().SendMessage("OnClick");
        // The second click finds the step already paid, so the cash rises by 500 only once.
        steps[0].GetComponentInChildren<UIButton>().SendMessage("OnClick");
        Assert.Equal(cash + 500m, CIGGameState.Instance.Balance.GetValue("Cash"));
        Assert.False(steps[0].GetComponentInChildren<UIButton>().isEnabled);
        Assert.False(steps[0].GetComponentInChildren<UILabel>().enabled);
        // A Collected marker appears under the cloned step.
        Assert.NotNull(GameObject.Find("/UI/Popups/TimedEventProgressPopup/Window/Progress/Bar/RewardStep(Clone)/Collected"));
    }

    [Fact]
    public void StepsAreBuiltWhenTheRewardsArriveAfterThePopupsInit() {
        Engine.Reset();
        Scenes.BuildMain();
        // The item manager is disabled, so no rewards exist when the popup initializes.
        Items.enabled = false;
        EngineLoop.Frame(Frame);
        Assert.Empty(Items.CurrencyCollectableRewards);
        TimedEventProgressPopupView view = OpenPopup();
        Items.enabled = true;
        // Enabling it creates the rewards, and one frame later the open popup has built both
        // steps.
        EngineLoop.Frame(Frame);
        Assert.Equal(2, view.GetComponentsInChildren<TimedEventRewardStep>().Length);
    }

    [Fact]
    public void TheCountdownStopsAtZeroOnceTheEventsEndHasPassed() {
        Scene();
        OpenPopup();
        // An end a minute ago, written to minute precision, leaves the event active overall but
        // not at this moment, and the countdown stops at 0s.
        Scenes.Set(TimedEventManager.Instance.ActiveEvent, "_endDate", DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm"));
        EngineLoop.Frame(Frame);
        Assert.True(TimedEventManager.Instance.EventIsActive);
        Assert.False(TimedEventManager.Instance.EventIsActiveAtThisMoment);
        Assert.Equal("Ends in 0s", Part<UILabel>("TimeLeft").text);
    }

    [Fact]
    public void WithoutAnEventHoldingTodayNothingFliesAndNoRewardsAreMade() {
        Engine.Reset();
        Scenes.BuildMain();
        TimedEvent ended = new TimedEvent();
        Scenes.Set(ended, "_startDate", DateTime.Today.AddDays(-7).ToString("yyyy-MM-dd"));
        // The only event ran for the week that ends today, and the test expects it to count as
        // over.
        Scenes.Set(ended, "_endDate", DateTime.Today.ToString("yyyy-MM-dd"));
        Scenes.Set(UnityEngine.Object.FindObjectOfType<TimedEventManager>(), "_timedEvents", new[] { ended });
        // Time.realtimeSinceStartup counts from startup, not from this test, so the wait is
        // shorter when earlier tests have already run.
        Until(() => Time.realtimeSinceStartup > 100f);
        Assert.Null(UnityEngine.Object.FindObjectOfType<TimedEventMovingObject>());
        Assert.Empty(Items.CurrencyCollectableRewards);
        Assert.Null(Items.BuildingCollectableReward);
    }

    [Fact]
    public void ChristmasRunsFromTheEighteenthOfDecemberUntilNewYear() {
        ChristmasEvent christmas = new ChristmasEvent();
        int year = DateTime.Now.Year;
        // The event is active from December 18 at midnight through December 31 23:59:59, and
        // January 1 of either year is outside it.
        Assert.False(christmas.ActiveAtDateTime(new DateTime(year, 12, 17, 23, 59, 59)));
        Assert.True(christmas.ActiveAtDateTime(new DateTime(year, 12, 18)));
        Assert.True(christmas.ActiveAtDateTime(new DateTime(year, 12, 31, 23, 59, 59)));
        Assert.False(christmas.ActiveAtDateTime(new DateTime(year + 1, 1, 1)));
        Assert.False(christmas.ActiveAtDateTime(new DateTime(year, 1, 1)));
    }

    [Fact]
    public void TheBuildingRewardIsClaimedOnceThenPlacedOnTheIsland() {
        Scene(15);
        decimal cash = CIGGameState.Instance.Balance.GetValue("Cash");
        OpenPopup();
        UIButton claim = Part<UIButton>("SpecialBuilding/Claim");
        // With 15 collected, Claim is enabled and its tweener is playing.
        Assert.True(claim.isEnabled && claim.GetComponent<Tweening.Tweener>().IsPlaying);
        claim.SendMessage("OnClick");
        Assert.Equal("Congratulations!\nYou unlocked: Snowman", Part<UILabel>("Description").text);
        Part<UIButton>("BuildButton").SendMessage("OnClick");
        Until(() => Items.BuildingCollectableReward.Collected);
        LanvoRix.Builder builder = GameObject.Find("/Island").GetComponent<LanvoRix.Builder>();
        Assert.True(builder.isBuilding);
        Assert.Equal("Snowman", builder.currentTile.name);
        // Places the snowman at grid cell 5,3 and confirms the placement.
        builder.UpdateBuild(new LanvoRix.GridIndex(5, 3));
        GameObject.Find("/UI/HUDConfirm/OKButton").SendMessage("OnClick");
        Assert.False(builder.isBuilding);
        Assert.Equal("Snowman", LanvoRix.IsometricIsland.Current(builder).grid[5, 3].Tile.name);
        // Free to place.
        Assert.Equal(cash, CIGGameState.Instance.Balance.GetValue("Cash"));

        OpenPopup();
        // Reopening shows Claim disabled and the Collected marker, so the reward can be claimed
        // only once.
        Assert.False(Part<UIButton>("SpecialBuilding/Claim").isEnabled);
        Assert.NotNull(GameObject.Find("/UI/Popups/TimedEventProgressPopup/Window/SpecialBuilding/Collected"));
    }
}
