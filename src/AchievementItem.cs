using LanvoRix;
using UnityEngine;

/// <summary>
/// One achievement as the achievement popup and the achievements list show it: its icon, the title with
/// the target of the level being worked on, the progress towards it (or completed) and that level's reward.
/// </summary>
public class AchievementItem : MonoBehaviour
{
	public UISprite IconSprite;
	public UILabel TitleLabel;
	public UILabel ProgressLabel;
	public UILabel RewardLabel;
	public UIToggleImages CurrencyToggle;

	public void SetAchievement(AchievementDefinition achievement)
	{
		// A completed achievement shows its last level, with nothing left to earn.
		int level = achievement.Active ? achievement.Level : achievement.Levels.Length - 1;
		float target = achievement.ScaledTarget(level);

		IconSprite.spriteName = achievement.SpriteName;
		TitleLabel.text = string.Format(Localization.Get(CIGUtilities.IsSingular(target) ? achievement.TitleSingular : achievement.TitlePlural, true), target);
		ProgressLabel.text = achievement.Active ? Localization.Format("achievement_progress", achievement.Count, target) : Localization.Get("achievement_completed");

		Currencies reward = achievement.GetLevel(level).Reward;
		bool hasCash = CIGUtilities.HasCash(reward);
		RewardLabel.text = Formatter.GameCurrency(reward.GetValue(hasCash ? "Cash" : "Gold"));
		CurrencyToggle.Toggle(!hasCash);
		RewardLabel.enabled = CurrencyToggle.enabled = achievement.Active;
	}
}
