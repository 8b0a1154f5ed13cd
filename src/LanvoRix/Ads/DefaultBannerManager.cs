/*
 * Shows a banner through the first provider that reports one available, skipping paying users and
 * players below a minutes threshold. The caller's callback is stored and invoked at most once,
 * through OnBannerShown or OnBannerFailed, then cleared. HideBanner hides whichever provider was
 * last shown.
 */
using System;
using UnityEngine;

namespace LanvoRix.Ads {
	public sealed class DefaultBannerManager : AbstractAdManager<IBannerProvider, DefaultBannerManager>, IBannerManager {

		public const string	LoadingScreenMinutesKey = "loadingscreen_minutes";

		public	static	int	SmartBannerHeight {
			get {
				return SharedAdState.gameInterface.GetDeviceFormFactor() == DeviceFormFactor.Phone ? 50 : 90;
			}
		}

		private	IBannerProvider	_currentShowingProvider;
		private Action<bool> 	_resultAction;

		/// <summary>
		/// Runs after the base constructor's Collect, so every collected provider is handed this
		/// manager.
		/// </summary>
		public	DefaultBannerManager () {
			foreach (var provider in _providers) {
				provider.SetBannerManager(this);
			}
		}

		protected override void Collect () {
			foreach (var provider in SharedAdState.gameInterface.GetProviders<IBannerProvider>()) {
				_providers.Add (provider);
			}
		}

		#region IBannerManager implementation

		public	bool	ShowBanner (int bottomMargin, Action<bool> resultAction) {
			if ( Singleton<SharedAdState>.Instance.IsPayingUser ) {
				return false;
			}

			long	totalMinutesPlayed = SharedAdState.gameInterface.GetTotalMinutesPlayed();
			// The threshold is read from shared state and defaults to 1000. With the default, a
			// player at 999 minutes gets no banner.
			if ( totalMinutesPlayed < Singleton<SharedAdState>.Instance.GetInt( LoadingScreenMinutesKey, 1000 ) ) {
				return false;
			}

			// Only a warning is logged. If a provider is available, the earlier one is replaced
			// below without being hidden.
			if (_currentShowingProvider != null) {
				Debug.LogWarning (string.Format ("ShowBanner(int bottomMargin = {0}) _currentShowingProvider != null", bottomMargin));
			}

			foreach ( var provider in _providers ) {
				if ( provider.IsBannerAvailable () ) {
					// The callback is stored before ShowBanner so that a shown or failed event
					// raised during that call finds it.
					_resultAction = resultAction;

					provider.ShowBanner (bottomMargin);
                    _currentShowingProvider = provider;
					return true;
				}
			}

			// When no provider has a banner, the callback is never invoked.
			return false;
		}

		public	void	HideBanner () {
			if (_currentShowingProvider == null) {
				Debug.LogWarning (string.Format ("HideBanner() _currentShowingProvider == null"));
				return;
			}

			_currentShowingProvider.HideBanner();
			_currentShowingProvider = null;
		}

		#endregion

		public void UnregisterBannerEvent () {
			_resultAction = null;
		}

		/// <summary>
		/// The provider argument is ignored. A repeated event finds the callback already cleared
		/// and does nothing.
		/// </summary>
		public void OnBannerShown (IBannerProvider provider) {
			if ( _resultAction != null ) {
				_resultAction (true);
				_resultAction = null;
			}
		}

		public void OnBannerFailed (IBannerProvider provider) {
			if ( _resultAction != null ) {
				_resultAction (false);
				_resultAction = null;
			}
		}
	}
}
