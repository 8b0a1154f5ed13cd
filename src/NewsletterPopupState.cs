/*
 * Runs newsletter sign-up: Submit requires a non-empty name and an email containing '@', then
 * starts a coroutine that sends the address to the web service. While that request runs, a busy
 * flag blocks further submits and closing, and a spinner shows. A response of exactly "SUCCESS"
 * shows a thank-you popup whose confirm runs the green callback and closes this popup; any other
 * response shows an error and is logged. Callbacks come from SetCallbacks, and the close button
 * runs the red one.
 */
using System;
using System.Collections;
using IXBERO.Core;
using LanvoRix;
using UnityEngine;

public class NewsletterPopupState : PopupBaseState
{
	private bool _isBusy;
	private Action _greenAction;
	private Action _redAction;

	public NewsletterPopupState()
	{
	}

	public void Submit(string name, string emailaddress)
	{
		// Ignoring submits while busy keeps only one registration request in flight.
		if (_isBusy)
			return;

		// The name is checked before the email, so an empty name gets the name prompt even when
		// the email is also invalid.
		if (string.IsNullOrEmpty(name) == false)
		{
			if (IsValidEmail(emailaddress))
			{
				StartCoroutine(DoSubmitEmailaddress(emailaddress));
				return;
			}

			SingletonMonobehaviour<PopupManager>.Instance.ShowOrUpdateGenericPopup(string.Empty, Localization.Get("oops_something_went_wrong"), Localization.Get("register_enter_emailaddress"), Localization.Get("ok"), null, null, null, null);
			return;
		}

		SingletonMonobehaviour<PopupManager>.Instance.ShowOrUpdateGenericPopup(string.Empty, Localization.Get("oops_something_went_wrong"), Localization.Get("register_enter_name"), Localization.Get("ok"), null, null, null, null);
	}

	public override void ClosePopup(Action callback, bool animate, bool synchronous)
	{
		if (_isBusy)
			return;
		
		base.ClosePopup(callback, animate, synchronous);
	}

	public void CloseClicked()
	{
		if (_redAction != null)
			_redAction();
	}

	public void SetCallbacks(Action greenAction, Action redAction)
	{
		_greenAction = greenAction;
		_redAction = redAction;
	}

	private IEnumerator DoSubmitEmailaddress(string email)
	{
		_isBusy = true;
		((NewsletterPopupView)View).SetData(true);

		Singleton<MultiplatformManager>.Instance.NativeBindings.ShowSpinner();

		WWW www = SingletonMonobehaviour<CIGWebService>.Instance.RegisterNewsLetter(email);
		// Yielding the request suspends the coroutine until the web call completes.
		yield return www;

		Singleton<MultiplatformManager>.Instance.NativeBindings.HideSpinner();
		_isBusy = false;
		((NewsletterPopupView)View).SetData(false);

		// Empty text fails the first test, so only the exact text "SUCCESS" counts as success.
		if (string.IsNullOrEmpty(www.text) == false && www.text == "SUCCESS")
		{
			SingletonMonobehaviour<PopupManager>.Instance.ShowOrUpdateGenericPopup(string.Empty, Localization.Get("thank_you"), string.Format(Localization.Get("register_success_confirmation"), email), Localization.Get("ok"), null, () =>
			{
				_greenAction();
				ClosePopup();
			}, null, _greenAction);
		}
		else
		{
			SingletonMonobehaviour<PopupManager>.Instance.ShowOrUpdateGenericPopup(string.Empty, Localization.Get("oops_something_went_wrong"), Localization.Get("SSP_ERROR"), Localization.Get("ok"), null, null, null, null);
			Debug.LogError(www.text);
		}
	}

	private static bool IsValidEmail(string strIn)
	{
		// Any string containing '@' passes, for example "a@" is accepted.
		return strIn.Contains("@");
	}
}
