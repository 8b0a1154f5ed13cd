/*
 * Drives a popup that shows a timed event's progress: a title, a live countdown, a progress bar
 * with reward step markers, and a special building reward. Open starts a coroutine that refreshes
 * the countdown every frame, refreshes the markers, caches the building's localized name and
 * resets to the progress view; Close stops that coroutine. Clicking the building icon switches to
 * a build view that hides the progress and centres the icon, and the build button closes the popup
 * and then collects the building reward. The remaining public setters are driven from outside to
 * update the bar, icons and buttons.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LanvoRix;

public class TimedEventProgressPopupView : PopupBaseView
{
	[SerializeField]
	private UILabel _titleLabel;
	[SerializeField]
	private UILabel _timeLeftLabel;
	[SerializeField]
	private UILabel _descriptionLabel;
	
	[SerializeField]
	private UISprite _progressBarBackground;
	[SerializeField]
	private UISprite _progressBarForeground;
	[SerializeField]
	private UISprite _giftIcon;
	[SerializeField]
	private TimedEventRewardStep _rewardStep;
	
	[SerializeField]
	private GameObject _popupBackgroundObject;
	[SerializeField]
	private GameObject _progressContainerObject;
	[SerializeField]
	private UIButton _collectSpecialBuildingButton;
	[SerializeField]
	private GameObject _specialBuildingCollectedSprite;
	[SerializeField]
	private UIAnchor _specialBuildingSpriteAnchor;
	[SerializeField]
	private UI2DSprite _specialBuildingIcon2d;
	[SerializeField]
	private GameObject _buildSpecialBuildingButtonObject;
	[SerializeField]
	private Tweening.Tweener _collectSpecialBuildingTweener;
	
	/// <summary>
	/// Handle of the running countdown coroutine, or null when none was started.
	/// </summary>
	private Coroutine _timerTextLoop;

	/// <summary>
	/// Cached in Open and used by both views' description text, so the views read it only after
	/// Open has run.
	/// </summary>
	private string _specialBuildingLocalizedName;
	
	/// <summary>
	/// Filled only by CreateRewardStep and never cleared here.
	/// </summary>
	private List<TimedEventRewardStep> _rewardStepList = new List<TimedEventRewardStep>();
	
	public override void Open()
	{
		base.Open();
		
		// With no active event, only the base popup opens: no countdown, no marker refresh and no
		// view reset.
		if (!TimedEventManager.Instance.EventIsActive)
		{
			return;
		}
		
		_timerTextLoop = StartCoroutine(TimedEventTimerUpdate());
		
		for (int i = 0, count = this._rewardStepList.Count; i < count; i++)
		{
			this._rewardStepList[i].UpdateStepObject();
		}
		
		_specialBuildingLocalizedName = BuildingManager.Instance.GetBuilding(TimedEventManager.Instance.ActiveEvent.RewardsBuilding, false).GetComponent<CIGBuilding>().LocalName;

		// Resetting here means a build view left from an earlier opening does not persist.
		SetOriginalView();
	}
	
	public override void Close()
	{
		if (!TimedEventManager.Instance.EventIsActive)
		{
			base.Close();
			return;
		}
		// Clearing the handle after stopping prevents a second stop on an already stopped
		// coroutine.
		if (_timerTextLoop != null)
		{
			StopCoroutine(this._timerTextLoop);
			_timerTextLoop = null;
		}
		base.Close();
	}

	public void CreateRewardStep(float percentage, TimedEventCurrencyCollectableReward reward)
	{
		// Parented to the bar background so its local x offset is measured along the bar; for
		// example, 0.5 on a 400-wide bar gives an offset of 200.
		TimedEventRewardStep rewardStep = Instantiate(this._rewardStep, this._progressBarBackground.transform);
		rewardStep.transform.localPosition = new Vector3(percentage * _progressBarBackground.width, 0, 0);
		rewardStep.Init(reward);
		this._rewardStepList.Add(rewardStep);
	}
	
	#region Views
	
	public void SetOriginalView()
	{
		_titleLabel.text = string.Format(Localization.Get("event_progress_popup_title", true), TimedEventManager.Instance.ActiveEvent.EventName);
		_descriptionLabel.text = string.Format(Localization.Get("event_progress_popup_description", true), TimedEventManager.Instance.ActiveEvent.CollectableName, _specialBuildingLocalizedName);
		
		_progressContainerObject.SetActive(true);
		_buildSpecialBuildingButtonObject.SetActive(false);
		// The anchor is disabled while its container, side and offset change, then re-enabled so
		// it applies the new settings together.
		_specialBuildingSpriteAnchor.enabled = false;
		_specialBuildingSpriteAnchor.container = _progressBarBackground.gameObject;
		_specialBuildingSpriteAnchor.side = UIAnchor.Side.TopRight;
		_specialBuildingSpriteAnchor.pixelOffset = new Vector2(54.2f, 80);
		_specialBuildingSpriteAnchor.enabled = true;

		StopSpecialBuildingTweener();
	}
	
	public void SetBuildSpecialBuildingView()
	{
		_descriptionLabel.text = String.Format("{0}\n{1} {2}", Localization.Get("reward_congratulations", true), Localization.Get("LEVEL_UP_REWARD_UNLOCKED_BUILDINGS", true), _specialBuildingLocalizedName);
		
		_progressContainerObject.SetActive(false);
		_buildSpecialBuildingButtonObject.SetActive(true);
		_specialBuildingSpriteAnchor.enabled = false;
		_specialBuildingSpriteAnchor.container = _popupBackgroundObject;
		_specialBuildingSpriteAnchor.side = UIAnchor.Side.Center;
		_specialBuildingSpriteAnchor.pixelOffset = new Vector2(0, -127);
		_specialBuildingSpriteAnchor.enabled = true;

		StopSpecialBuildingTweener();
	}

	public void UpdateProgressBar(float percentage)
	{
		// The fill width is truncated and clamped between the foreground's minimum width and the
		// full bar; on a 400-wide bar, 0.25 gives 100, 1.3 is capped at 400, and 0 gives the
		// minimum width.
		this._progressBarForeground.width = Mathf.Clamp((int)(percentage * this._progressBarBackground.width), this._progressBarForeground.minWidth, this._progressBarBackground.width);
	}
	
	public void SetGiftIconSprite(UIAtlas atlas, string spriteName)
	{
		_giftIcon.atlas = atlas;
		_giftIcon.spriteName = spriteName;
	}
	
	public void SetSpecialBuildingSprite(Sprite specialBuildingSprite)
	{
		// The icon is hidden while its sprite and size change and shown again once they are set.
		_specialBuildingIcon2d.gameObject.SetActive(false);
		
		// The widget's current size is passed with the new sprite to ScaleSprite, and the returned
		// rectangle's truncated width and height become the icon's size.
		Rect r = new Rect(0.0f, 0f, this._specialBuildingIcon2d.width, this._specialBuildingIcon2d.height);
		_specialBuildingIcon2d.material = null;
		_specialBuildingIcon2d.sprite2D = specialBuildingSprite;
		Rect scaleSprite = CIGUtilities.ScaleSprite(r, this._specialBuildingIcon2d.sprite2D);
		this._specialBuildingIcon2d.width = (int)scaleSprite.width;
		this._specialBuildingIcon2d.height = (int)scaleSprite.height;
		this._specialBuildingIcon2d.depth = 22;
		
		_specialBuildingIcon2d.gameObject.SetActive(true);
	}
	
	public void DisableCollectSpecialBuildingButton()
	{
		this._collectSpecialBuildingButton.enabled = false;
	}

	public void OnSpecialBuildingClicked()
	{
		SetBuildSpecialBuildingView();
	}

	public void OnBuildSpecialBuildingClicked()
	{
		// Collection runs in the close callback, so it happens only once the popup has closed.
		PopupState.ClosePopup(() =>
		{
			TimedEventCollectableItemManager.Instance.BuildingCollectableReward.Collect();
		});
	}
	
	public void SetBuildingRewardButtonActive(bool enabled)
	{
		this._collectSpecialBuildingButton.enabled = enabled;
		
		// Enabling starts the tween only if it is not already playing, so repeated calls do not
		// restart it; disabling leaves a running tween alone until a view switch stops it.
		if (enabled && !_collectSpecialBuildingTweener.IsPlaying)
		{
			_collectSpecialBuildingTweener.Play();
		}
	}
	
	public void DisableBuildingCollectedSprite()
	{
		this._specialBuildingCollectedSprite.SetActive(false);
	}

	public void SetBuildingCollectedSpriteActive(bool enabled)
	{
		this._specialBuildingCollectedSprite.SetActive(enabled);
	}
	
	private void StopSpecialBuildingTweener()
	{
		if (_collectSpecialBuildingTweener.IsPlaying)
		{
			_collectSpecialBuildingTweener.Stop();
			_collectSpecialBuildingTweener.Reset(false);
		}
	}
	
	#endregion
	
	private IEnumerator TimedEventTimerUpdate()
	{
		TimedEventManager eventManager = TimedEventManager.Instance;
		
		while (eventManager.EventIsActiveAtThisMoment)
		{
			// Remaining time is truncated toward zero, so 90.7 seconds displays as 90; it is
			// measured against the local clock.
			int seconds = (int)(eventManager.ActiveEvent.DateTimeRange.EndDateTime - DateTime.Now).TotalSeconds;
			_timeLeftLabel.text = Formatter.EndsInRemainingTimeShortString(seconds);
			
			yield return null;
		}
		
		// After the event stops being active, the label shows zero once and the coroutine ends,
		// while its handle stays set until Close.
		_timeLeftLabel.text = Formatter.EndsInRemainingTimeShortString(0);
	}
}
