/// <summary>
/// Counts down before an ad; the close button appears when the count reaches zero.
/// </summary>
[System.Obsolete]
public class AdInfoPopupView : PopupBaseView
{
	public UILabel SecondsLabel;
	public UnityEngine.GameObject CloseButton;

	public void DidEnterState()
	{
		SecondsLabel.enabled = true;
		NGUITools.SetActive(CloseButton, false);
	}

	public void UpdateSeconds(int seconds)
	{
		SecondsLabel.text = seconds.ToString();
		if (seconds <= 0)
		{
			SecondsLabel.enabled = false;
			NGUITools.SetActive(CloseButton, true);
		}
	}
}
