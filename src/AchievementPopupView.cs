using LanvoRix;

/// <summary>
/// The achievement popup: one achievement with its progress and the reward of its next level.
/// </summary>
public class AchievementPopupView : PopupBaseView
{
	public AchievementItem Item;

	public void UpdateValues(AchievementDefinition achievement)
	{
		Item.SetAchievement(achievement);
	}
}
