/*
 * Drives the achievements list popup: Init finds the CIGAchievementManager on the /Island object
 * and fills the view with its sorted achievements. Each Enter refreshes the values and subscribes
 * to order and active-state changes, both of which re-render the same sorted list. Leave removes
 * those handlers before the base leave runs, so a closed popup no longer reacts.
 */
using IXBERO.Core;
using System;
using System.Collections.Generic;
using LanvoRix;
using CIG;
using UnityEngine;

using Object = UnityEngine.Object;

public class AchievementsListPopupState : PopupBaseState {
	private CIGAchievementManager achievementManager;

	public override void Init()
	{
		base.Init();
        this.achievementManager = GameObject.Find("/Island").GetComponent<CIGAchievementManager>();
	    ((AchievementsListPopupView) View).Populate(this.achievementManager.SortedAchievements);
	}

	public override void Enter(State oldState)
	{
		base.Enter(oldState);
	    ((AchievementsListPopupView) View).UpdateValues (this.achievementManager.SortedAchievements);

        this.achievementManager.AchievementOrderChanged += AchievementOrderChanged;
        this.achievementManager.AchievementsActiveChanged += AchievementsActiveChanged;
  	}

	public override void Leave(State newState, bool closeView)
	{
        // Every Enter adds both handlers, so this removal must pair with it; otherwise each
        // reopening would stack another copy on the manager.
        this.achievementManager.AchievementOrderChanged -= AchievementOrderChanged;
        this.achievementManager.AchievementsActiveChanged -= AchievementsActiveChanged;
        base.Leave(newState, closeView);
	}

    private void AchievementOrderChanged()
    {
        ((AchievementsListPopupView)View).UpdateValues(this.achievementManager.SortedAchievements);
    }

    private void AchievementsActiveChanged(IEnumerable<AchievementDefinition> changedAchievements)
    {
        ((AchievementsListPopupView)View).UpdateValues(this.achievementManager.SortedAchievements);
    }
}
