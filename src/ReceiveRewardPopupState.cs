/*
 * Keeps the unlocked achievement for a reward popup and forwards it and currency rewards to the
 * view.
 */
using IXBERO.Core;
using LanvoRix;
using UnityEngine;

public class ReceiveRewardPopupState : PopupBaseState
{
	private CIGAchievementManager.UnlockedAchievement achievement;

	public ReceiveRewardPopupState()
	{
	}

	public CIGAchievementManager.UnlockedAchievement Achievement
	{ 
		get
		{
			return achievement;
		} 
		set
		{
			// The field is stored even when null, but only a non-null value updates the view.
			achievement = value;

			if (value != null)
				((ReceiveRewardPopupView) View).UpdateValues(value);
			else
				Debug.LogWarning("AchievementDefinition is null");
		}
	}
	
	public void SetCurrencyReward(Currencies currencies)
	{
		((ReceiveRewardPopupView)View).SetCurrencyReward(currencies);
	}

}
