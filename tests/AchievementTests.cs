/*
 * Tests of the example island's achievement flow, run through the real main scene. Each test
 * resets the engine, builds the scene with Scene, then raises the Expansions counter, either by
 * buying an expansion block or by calling Add directly. The asserts read the counter, the level,
 * the game state's balance, the popup that PopupManager has brought up and the rows of the list
 * popup. Run.Seconds advances frames so that queued popups get to open. The last test restarts the
 * engine to check what survives a restart. The "Engine" collection keeps these tests from running
 * in parallel with other engine tests, which share static engine state.
 */
using System.Collections.Generic;
using System.Linq;
using LanvoRix;
using UnityEngine;
using Xunit;

/// <summary>The example's achievement (see AchievementScene): Expansions (targets 1, 3, 6).</summary>
[Collection("Engine")]
public class AchievementTests {
    /// <summary>
    /// Path prefix of the reward popup; Run.Text appends child names such as Title to it.
    /// </summary>
    private const string Reward = "/UI/Popups/ReceiveRewardPopup/";
    private PopupManager _popups;
    private CIGAchievementManager _achievements;

    /// <summary>
    /// Callers reset the engine first. The tenth of a second of frames gives the fresh scene its
    /// first updates before a test acts.
    /// </summary>
    private void Scene() {
        Scenes.BuildMain();
        _popups = PopupManager.Instance;
        _achievements = GameObject.Find("/Island").GetComponent<CIGAchievementManager>();
        Run.Seconds(0.1f);
    }

    /// <summary>
    /// This is looked up on each use rather than cached, so after a rebuild it reads the new
    /// scene's island.
    /// </summary>
    private CIGGameState GameState { get { return IsometricIsland.Current(_popups).gameState; } }

    /// <summary>Title and progress of each row of the list, top down.</summary>
    private static string Rows(AchievementsListPopupView list) {
        // Passing true also collects inactive rows. A single row reads, for example, "Buy 3
        // expansions 2/3".
        return string.Join("; ", list.GetComponentsInChildren<AchievementItem>(true).Select(i => i.TitleLabel.text + " " + i.ProgressLabel.text));
    }

    /// <summary>
    /// Starting at 5000 cash, the block costs 1000 cash and the first level pays 500, giving 5000 −
    /// 1000 + 500 = 4500 cash while gold stays at 20.
    /// </summary>
    [Fact]
    public void BuyingAnExpansionUnlocksTheFirstLevelPaysPlaysTheSoundAndShowsTheRewardPopup() {
        Engine.Reset();
        Scene();
        // Sound effects are switched on so that the completion sound's AudioSource actually plays
        // and can be asserted.
        CIGAudioManager.Instance.EnableSFX(true);
        GameObject.Find("/Island/Expansions/Block0").SendMessage("OnClick", null);
        Run.Seconds(0.1f);
        GameObject.Find("/UI/Popups/BuyExpansionPopup/Cash").SendMessage("OnClick", null);

        Assert.Equal(1, _achievements.Expansions.Value);
        Assert.Equal(new Currencies("Cash", 4500m, "Gold", 20m), GameState.Balance);
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), a => a.clip == _achievements.completedSound && a.isPlaying);
        // The reward popup opens only after further frames, so the current state is checked half a
        // second later.
        Run.Seconds(0.5f);
        ReceiveRewardPopupState reward = Assert.IsType<ReceiveRewardPopupState>(Run.Current);
        Assert.Same(_achievements.AchievementsByKey["Expansions"], reward.Achievement.Definition);
        Assert.Equal("Buy 1 expansion", Run.Text(Reward + "Title"));
        Assert.Equal("500", Run.Text(Reward + "RewardRow/Reward1"));
    }

    /// <summary>
    /// With the counter at 1, the first target is met, so the popup shows the next level: target 3,
    /// progress "1/3", a reward of 5 gold.
    /// </summary>
    [Fact]
    public void AchievementPopupShowsTheAchievementMarksItShownAndFailsOnAnUnknownKey() {
        Engine.Reset();
        Scene();
        _achievements.Expansions.Add(1);
        AchievementDefinition expansions = _achievements.AchievementsByKey["Expansions"];
        Assert.False(expansions.Shown);

        // Opening the popup marks the definition Shown; the callback sets which achievement the
        // state displays.
        _popups.RequestFirstPopup<AchievementPopupState>(s => ((AchievementPopupState)s).Achievement = CIGEnums.AchievementType.Expansions);
        Assert.True(expansions.Shown);
        AchievementItem item = Run.Current.View.GetComponent<AchievementItem>();
        Assert.Equal(("Buy 3 expansions", "1/3", "5", "gold"), (item.TitleLabel.text, item.ProgressLabel.text, item.RewardLabel.text, item.CurrencyToggle.target.spriteName));
        AchievementPopupState popup = (AchievementPopupState)Run.Current;
        // 99 matches no defined achievement, so the setter's dictionary lookup throws.
        Assert.Throws<KeyNotFoundException>(() => popup.Achievement = (CIGEnums.AchievementType)99);
    }

    /// <summary>
    /// A count change alone does not refresh an open list. It is refreshed when the popup is
    /// entered and when an achievement ends.
    /// </summary>
    [Fact]
    public void ListIsRefreshedOnEnterAndWhenAnAchievementEndsWhileOpen() {
        Engine.Reset();
        Scene();
        _popups.RequestPopup<AchievementsListPopupState>(null);
        AchievementsListPopupView list = (AchievementsListPopupView)Run.Current.View;
        Assert.Equal("Buy 1 expansion 0/1", Rows(list));
        _achievements.Expansions.Add(1);
        Assert.Equal("Buy 1 expansion 0/1", Rows(list));

        // Closing lets the next request enter the popup again, which refreshes it to count 2:
        // level 1 done, "2/3" toward target 3.
        _popups.CloseRecursive(false);
        _achievements.Expansions.Add(1);
        _popups.RequestPopup<AchievementsListPopupState>(null);
        Assert.Equal("Buy 3 expansions 2/3", Rows(list));
        // The counter reaches 6, the last target, so the achievement ends and the open list
        // redraws as "Completed!".
        _achievements.Expansions.Add(4);
        Assert.Equal("Buy 6 expansions Completed!", Rows(list));
        // Even with rewards pending, the list stays the current state.
        Run.Seconds(0.2f);
        Assert.IsType<AchievementsListPopupState>(Run.Current);
    }

    /// <summary>
    /// Adding 3 meets targets 1 and 3 together. Both are paid: 5000 + 500 = 5500 cash and 20 + 5 =
    /// 25 gold. The achievement has not ended yet.
    /// </summary>
    [Fact]
    public void LevelsReachedTogetherArePaidAndShownInTurnAndTheLastEndsTheAchievement() {
        Engine.Reset();
        Scene();
        List<string> ended = new List<string>();
        _achievements.AchievementsActiveChanged += changed => ended.AddRange(changed.Select(d => d.Key));

        _achievements.Expansions.Add(3);
        Assert.Equal(new Currencies("Cash", 5500m, "Gold", 25m), GameState.Balance);
        Assert.Empty(ended);
        // At 6 the last target is met and the end is raised once; the later Add of 10 raises no
        // second end. The third level pays 10 gold, giving 35.
        _achievements.Expansions.Add(3);
        _achievements.Expansions.Add(10);
        Assert.Equal(new[] { "Expansions" }, ended);
        Assert.Equal(new Currencies("Cash", 5500m, "Gold", 35m), GameState.Balance);
        Assert.Equal("Expansions", _achievements.SortedAchievements.Last().Key);

        // The three reward popups come one after the other in level order, each after the previous
        // one is closed.
        foreach (string title in new[] { "Buy 1 expansion", "Buy 3 expansions", "Buy 6 expansions" }) {
            Run.Seconds(0.1f);
            Assert.Equal(title, Run.Text(Reward + "Title"));
            _popups.CloseRecursive(false);
        }
        Run.Seconds(0.1f);
        Assert.IsType<HUDState>(Run.Current);
    }

    /// <summary>
    /// After Add(2), level 1 is done with count 2. The loop is paused before Engine.Restart, and
    /// the rebuilt scene must restore both the counter and the level.
    /// </summary>
    [Fact]
    public void CounterAndLevelPersistAcrossARestart() {
        Engine.Reset();
        Scene();
        _achievements.Expansions.Add(2);
        EngineLoop.Pause(true);

        Engine.Restart();
        Scene();
        Assert.Equal(2, _achievements.Expansions.Value);
        AchievementDefinition expansions = _achievements.AchievementsByKey["Expansions"];
        Assert.Equal((1, 2), (expansions.Level, expansions.Count));
        // Reaching 3 completes level 2 and pays 5 gold on top of the 500 cash already paid before
        // the restart.
        _achievements.Expansions.Add(1);
        Assert.Equal((2, new Currencies("Cash", 5500m, "Gold", 25m)), (expansions.Level, GameState.Balance));
    }
}
