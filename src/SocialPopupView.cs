using UnityEngine;

/// <summary>
/// Social popup: shows the player's friend code and takes a friend or gift code to redeem through
/// its SocialPopupState.
/// </summary>
public class SocialPopupView : PopupBaseView
{
    [SerializeField]
    private UILabel _friendCodeLabel;

    [SerializeField]
    private UIInput _redeemInputbox;

    [SerializeField]
    private UIButton _redeemButton;

    public UIInput RedeemInputbox
    {
        get { return _redeemInputbox; }
    }

    public UIButton RedeemButton
    {
        get { return _redeemButton; }
    }

    public void SetFriendCode(string code)
    {
        _friendCodeLabel.text = code;
    }

    public void OnRedeemClicked()
    {
        ((SocialPopupState)State).RedeemCode(_redeemInputbox.value);
    }
}
