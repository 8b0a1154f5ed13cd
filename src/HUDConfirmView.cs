using UnityEngine;

/// <summary>
/// OK and Cancel over the island while an action awaits confirmation, with an optional flip button and hint.
/// </summary>
public class HUDConfirmView : GUIView
{
	public GameObject FlipButton;
	public UILabel HintLabel;

	public void SetFlipButtonVisible(bool visible)
	{
		NGUITools.SetActive(FlipButton, visible);
	}

	public void SetHintText(string text)
	{
		HintLabel.text = text;
		NGUITools.SetActive(HintLabel.gameObject, true);
	}

	public void HideHint()
	{
		NGUITools.SetActive(HintLabel.gameObject, false);
	}
}
