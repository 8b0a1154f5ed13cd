/*
 * Shows a timed event's progress popup, which marks currency reward steps along a progress bar
 * that ends at a special building reward. Init runs only while the event is active: it builds the
 * step markers at once if the collectable data is loaded, or subscribes to Deserialized so they
 * are built later, then sets the gift and building sprites and resets the view. Enter fills the
 * bar and toggles the collect button and collected sprite from the building reward's state.
 * OnDestroy removes the Deserialized handler.
 */
using IXBERO.Core;
using UnityEngine;

public class TimedEventProgressPopupState : PopupBaseState
{
	[SerializeField]
	private TimedEventMovingObjectManager _movingObjectManager;

	private TimedEventProgressPopupView _popupView;

	private GameObject _specialBuildingReward;

	private void OnDestroy()
	{
		// The handler is removed only when the manager is available, so teardown does not touch a
		// missing instance.
		if (SingletonMonobehaviour<TimedEventCollectableItemManager>.IsAvailable)
		{
			SingletonMonobehaviour<TimedEventCollectableItemManager>.Instance.Deserialized -= CreateRewardSteps;
		}
	}

	public override void Init()
	{
		base.Init();
		if (SingletonMonobehaviour<TimedEventManager>.Instance.EventIsActive)
		{
			// An empty currency list or a missing building reward means the data is not ready, so
			// step creation waits for Deserialized, which supplies both.
			if (SingletonMonobehaviour<TimedEventCollectableItemManager>.Instance.CurrencyCollectableRewards.Count == 0 || SingletonMonobehaviour<TimedEventCollectableItemManager>.Instance.BuildingCollectableReward == null)
			{
				SingletonMonobehaviour<TimedEventCollectableItemManager>.Instance.Deserialized += CreateRewardSteps;
			}
			else
			{
				CreateRewardSteps(SingletonMonobehaviour<TimedEventCollectableItemManager>.Instance.CurrencyCollectableRewards, SingletonMonobehaviour<TimedEventCollectableItemManager>.Instance.BuildingCollectableReward);
			}
			_popupView = (TimedEventProgressPopupView)View;
			_specialBuildingReward = SingletonMonobehaviour<BuildingManager>.Instance.GetBuilding(SingletonMonobehaviour<TimedEventManager>.Instance.ActiveEvent.RewardsBuilding, playFxTakeItem: false);
			_popupView.SetGiftIconSprite(SingletonMonobehaviour<TimedEventManager>.Instance.ActiveEvent.UIAtlas, SingletonMonobehaviour<TimedEventManager>.Instance.ActiveEvent.GiftIconSprite);
			// The building must carry a SpriteRenderer, since its sprite is read directly.
			_popupView.SetSpecialBuildingSprite(_specialBuildingReward.GetComponent<SpriteRenderer>().sprite);
			_popupView.DisableCollectSpecialBuildingButton();
			_popupView.DisableBuildingCollectedSprite();
			_popupView.SetOriginalView();
		}
	}

	public override void Enter(State oldState, bool openView)
	{
		base.Enter(oldState, openView);
		TimedEventBuildingCollectableReward buildingCollectableReward = SingletonMonobehaviour<TimedEventCollectableItemManager>.Instance.BuildingCollectableReward;
		// Not loaded yet: the view keeps its original state, and the steps come with Deserialized.
		if (buildingCollectableReward == null)
		{
			return;
		}
		// Fraction of the building's clicks reached: 30 collected of 120 clicks gives 0.25.
		float percentage = (float)SingletonMonobehaviour<TimedEventCollectableItemManager>.Instance.TotalCollected / buildingCollectableReward.Clicks;
		SingletonMonobehaviour<TimedEventCollectableItemManager>.Instance.ProgressMaximumLevelReached = buildingCollectableReward.Unlocked;
		_popupView.UpdateProgressBar(percentage);
		// The collect button shows only once unlocked and before collection.
		_popupView.SetBuildingRewardButtonActive(buildingCollectableReward.Unlocked && !buildingCollectableReward.Collected);
		_popupView.SetBuildingCollectedSpriteActive(buildingCollectableReward.Collected);
	}

	private void CreateRewardSteps(System.Collections.Generic.List<TimedEventCurrencyCollectableReward> currencyRewards, TimedEventBuildingCollectableReward buildingReward)
	{
		foreach (TimedEventCurrencyCollectableReward currencyReward in currencyRewards)
		{
			// Each step sits at its own clicks over the building's: 40 of 160 places it at 0.25
			// along the bar.
			float stepPosition = (float)currencyReward.Clicks / buildingReward.Clicks;
			((TimedEventProgressPopupView)View).CreateRewardStep(stepPosition, currencyReward);
		}
	}
}
