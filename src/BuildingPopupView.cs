using LanvoRix;
using LanvoRix.Ads;
using UnityEngine;

/// <summary>
/// A placed building's name, picture and info; its speed-up buttons while something is in progress,
/// and the upgrade button when the building can be upgraded. The buttons call BuildingPopupState.
/// </summary>
public class BuildingPopupView : PopupBaseView
{
	public UILabel TitleLabel;
	public UILabel InfoLabel;
	public UI2DSprite Picture;
	public GameObject SpeedupGoldButton;
	public GameObject SpeedupCashButton;
	public GameObject SpeedupVideoButton;
	public GameObject UpgradeButton;

	public void UpdateInfo(CIGBuilding building)
	{
		TitleLabel.text = building.LocalName;
		NGUITools.SetActive(UpgradeButton, building.GetComponent<UpgradableBuilding>() != null);
	}

	public void SetSprite(Sprite sprite)
	{
		Picture.sprite2D = sprite;
	}

	/// <summary>
	/// Shows the speed-up buttons (the video one only with a video to show) and asks for the speed-up
	/// below the info.
	/// </summary>
	public void SetSpeedupState(bool canSpeedup, ref string info)
	{
		NGUITools.SetActive(SpeedupGoldButton, canSpeedup);
		NGUITools.SetActive(SpeedupCashButton, canSpeedup);
		NGUITools.SetActive(SpeedupVideoButton, canSpeedup && Singleton<CrashWatchingVideoManager>.Instance.VideoAvailable);
		if (canSpeedup)
		{
			info += Localization.Get("speedup_question");
		}
	}

	public void SetInfo(string info)
	{
		InfoLabel.text = info;
	}
}
