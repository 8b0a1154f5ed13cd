/*
 * Runs the social popup, which shows the player's friend code and redeems typed codes. Enter shows
 * the web service's user key, or a loading text plus a forced pull whose completion refills it.
 * Redeeming runs a coroutine that locks the input box and button and awaits the web request. It
 * then maps the reply to an info or reward popup shown after closing, and unlocks the input if the
 * state is still active.
 */
using System;
using System.Collections;
using UnityEngine;
using IXBERO.Core;
using LanvoRix;

public class SocialPopupState : PopupBaseState
{
	private CIGWebService webService = null;

	public SocialPopupState() : base() { }

	public override void Init()
	{
		base.Init();

		webService = SingletonMonobehaviour<CIGWebService>.Instance;
	}

	public override void Enter(State oldState)
	{
		base.Enter(oldState);

		// A null or empty key counts as not yet known, the same test UpdateView applies after the
		// pull.
		if (webService != null && webService.UserKey != null && webService.UserKey.Length > 0)
		{
			((SocialPopupView)View).SetFriendCode(webService.UserKey);
		}
		else
		{
			((SocialPopupView)View).SetFriendCode(Localization.Get("social_loading", true));

			if (webService != null)
			{
				// Taken off first, so repeated entries keep one handler.
				webService.PullRequestCompleted -= UpdateView;
				webService.PullRequestCompleted += UpdateView;
				webService.ForcePullRequest();
			}
		}
	}

	private void UpdateView()
	{
		if (webService != null && webService.UserKey != null && webService.UserKey.Length > 0)
		{
			((SocialPopupView)View).SetFriendCode(webService.UserKey);
		}
	}

	public void OpenFacebook()
	{
		SocialMediaLinks.OpenGameFacebook();
	}

	public void OpenTwitter()
	{
		SocialMediaLinks.OpenTwitter();
	}

	public void RedeemCode(string code)
	{
		if (webService == null)
		{
			UnityEngine.Debug.LogWarning("Cannot redeem code: null web service");
			return;
		}

		// A code that is blank after trimming starts no request.
		code = code.Trim();

		if (code.Length > 0)
		{
			StartCoroutine(RedeemRoutine(code));
		}
	}

	private void DisableInput()
	{
		((SocialPopupView)View).RedeemInputbox.enabled = false;
		((SocialPopupView)View).RedeemButton.enabled = false;
	}

	private void EnableInput()
	{
		// The redeem routine may end after the popup has closed, so the controls are only
		// re-enabled while this state is still entered.
		if (_isInState)
		{
			((SocialPopupView)View).RedeemInputbox.enabled = true;
			((SocialPopupView)View).RedeemButton.enabled = true;
		}
	}

	private void CloseWithPopup(string text)
	{
		ClosePopup(() =>
		{
			SingletonMonobehaviour<PopupManager>.Instance.ShowInfoPopup(null, text);
		});
	}

	private void CloseWithRewardPopup(Currencies reward)
	{
		ClosePopup(() =>
		{
			SingletonMonobehaviour<PopupManager>.Instance.ShowReceiveRewardPopup(reward);
		});
	}

	private IEnumerator RedeemRoutine(string code)
	{
		// Locking input first keeps a second redeem from starting while this request is pending.
		DisableInput();

		WWW request = webService.RedeemCode(code);
		yield return request;

		if (request.error != null && request.error.Length > 0)
		{
			UnityEngine.Debug.LogError("Redeem code error: " + request.error);
			CloseWithPopup(Localization.Get("social_code_error", true));
		}
		else
		{
			string result = request.text;
			// Known status strings get a matching localized message; any other reply is read as a
			// currency reward.
			switch (result)
			{
				case "FRIENDCODE_ALREADY_USED":
					CloseWithPopup(Localization.Get("social_code_already_used_friendcode", true));
					break;

				case "FRIENDCODE_LIMIT_REACHED":
					CloseWithPopup(Localization.Get("social_code_maximum_reached", true));
					break;

				case "GIFTCODE_ALREADY_USED":
					CloseWithPopup(Localization.Get("social_code_already_used_giftcode", true));
					break;

				case "GIFTCODE_EXPIRED":
					CloseWithPopup(Localization.Get("social_code_expired", true));
					break;

				case "UNKNOWN_CODE":
					CloseWithPopup(Localization.Get("social_code_unknown", true));
					break;

				default:
					{
						Currencies reward = CIGWebService.ParseCurrencies(result);
						// A reply with no currencies grants nothing and leaves the popup open,
						// with input unlocked below.
						if (reward.IsEmpty())
						{
							UnityEngine.Debug.LogWarningFormat("Result did not have currencies: '{0}'", result);
							break;
						}

						var gameState = SingletonMonobehaviour<CIGGameState>.Instance;
						gameState.EarnCurrencies(reward);

						CloseWithRewardPopup(reward);
					}
					break;
			}
		}

		EnableInput();
	}
}
