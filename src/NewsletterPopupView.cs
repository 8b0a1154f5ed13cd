/*
 * Popup view that collects a name and an email address and passes them to its
 * NewsletterPopupState, which holds the submit and close logic. SetData lets a caller disable
 * submitting while a request is busy.
 */
using UnityEngine;

public class NewsletterPopupView : PopupBaseView
{
    [SerializeField]
    private UILabel _newsletterDescription;
    
    [SerializeField]
    private UIInput _nameInputbox;

    [SerializeField]
    private UIInput _emailaddressInputbox;

    [SerializeField]
    private UIButton _submitButton;

    public override void Open()
    {
        base.Open();
        
		// Both inputs are cleared on every open, so earlier entries never carry over.
		_nameInputbox.value = _emailaddressInputbox.value = string.Empty;
        _newsletterDescription.text = Localization.Format("register_description_format", "diamonds");
    }
    
    public void OnSubmitClicked()
    {
        NewsletterPopupState popupState = State as NewsletterPopupState;
        // State must be a NewsletterPopupState, or the cast gives null and this call throws.
        popupState.Submit(_nameInputbox.value, _emailaddressInputbox.value);
    }

    public override void OnCloseClicked()
    {
        NewsletterPopupState popupState = State as NewsletterPopupState;
        // The state is told first, before the base close asks it to close the popup.
        popupState.CloseClicked();

        base.OnCloseClicked();
    }

    public void SetData(bool isBusy)
    {
        // Disabling the button component stops clicks while isBusy is true.
        _submitButton.enabled = !isBusy;
    }
}
