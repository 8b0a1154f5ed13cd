using UnityEngine;

/// <summary>
/// Icon, title, body and up to two buttons; a button without text is hidden.
/// </summary>
public class GenericPopupView : PopupBaseView
{
	public UILabel TitleLabel;
	public UILabel BodyLabel;
	public UISprite IconSprite;
	public UI2DSprite Icon2D;
	public UILabel GreenLabel;
	public UILabel RedLabel;

	public bool Dismissable { get; private set; }

	/// <summary>Exactly one of nguiSpriteName and icon is shown; an empty name and no icon show none.</summary>
	public void UpdateInfo(string nguiSpriteName, Sprite icon, string title, string bodytext, string greentext, string redtext, bool dismissable)
	{
		Dismissable = dismissable;
		IconSprite.spriteName = nguiSpriteName;
		IconSprite.enabled = !string.IsNullOrEmpty(nguiSpriteName);
		Icon2D.sprite2D = icon;
		Icon2D.enabled = icon != null;
		TitleLabel.text = title;
		BodyLabel.text = bodytext;
		SetButton(GreenLabel, greentext);
		SetButton(RedLabel, redtext);
	}

	/// <summary>A tap beside the popup closes it only when it is dismissable.</summary>
	public override void OnBlackOverlayClicked()
	{
		if (Dismissable)
		{
			base.OnBlackOverlayClicked();
		}
	}

	private static void SetButton(UILabel label, string text)
	{
		label.text = text;
		NGUITools.SetActive(label.transform.parent.gameObject, !string.IsNullOrEmpty(text));
	}
}
