using UnityEngine;

/// <summary>
/// The building on offer: name, info and picture. Its buy button calls BuyBuildingPopupState.BuyBuilding.
/// </summary>
public class BuyBuildingPopupView : PopupBaseView
{
	public UILabel TitleLabel;
	public UILabel InfoLabel;
	public UI2DSprite Picture;

	public void SetInfo(string title, string info, Sprite sprite)
	{
		TitleLabel.text = title;
		InfoLabel.text = info;
		Picture.sprite2D = sprite;
	}
}
