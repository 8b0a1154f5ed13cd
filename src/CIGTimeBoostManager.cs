using IXBERO.Core;
using LanvoRix;
using LanvoRix.Ads;

/// <summary>
/// Offers the player a video; a fully watched one makes the island's time run faster for a while.
/// </summary>
public class CIGTimeBoostManager : SingletonMonobehaviour<CIGTimeBoostManager>
{
	public double boostScale = 2.0;
	/// <summary>
	/// How long the boost lasts, in real seconds.
	/// </summary>
	public float boostSeconds = 300f;

	private CrashWatchingVideoManager Videos
	{
		get { return Singleton<CrashWatchingVideoManager>.Instance; }
	}

	public void AskPlayerToWatchVideo()
	{
		PopupManager popups = SingletonMonobehaviour<PopupManager>.Instance;
		if (!Videos.VideoAvailable)
		{
			popups.ShowInfoPopup(Localization.Get("time_boost"), Localization.Get("no_video_available"));
			return;
		}
		popups.ShowOkCancelPopup(string.Empty, Localization.Get("time_boost"), Localization.Format("time_boost_offer", boostScale, boostSeconds / 60f), WatchVideo, null);
	}

	private void WatchVideo()
	{
		Videos.VideoWatchedEvent += OnVideoWatched;
		Videos.VideoFailedEvent += OnVideoFailed;
		Videos.ShowVideo();
	}

	private void OnVideoWatched(bool fullWatch, string reward)
	{
		OnVideoFailed();
		if (fullWatch)
		{
			CityIsland.Current(this).Timewarp(boostScale, boostSeconds);
		}
	}

	private void OnVideoFailed()
	{
		Videos.VideoWatchedEvent -= OnVideoWatched;
		Videos.VideoFailedEvent -= OnVideoFailed;
	}
}
