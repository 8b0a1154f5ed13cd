namespace LanvoRix.Ads
{
	/// <summary>
	/// Plays rewarded videos from the ad network and tells listeners how each ended.
	/// </summary>
	public class CrashWatchingVideoManager
	{
		public delegate void VideoWatchedHandler(bool fullWatch, string reward);

		public delegate void VideoFailedHandler();

		public event VideoWatchedHandler VideoWatchedEvent;

		public event VideoFailedHandler VideoFailedEvent;

		public bool VideoAvailable
		{
			get { return VideoAdNetwork.HasVideo && !VideoAdNetwork.Playing; }
		}

		/// <summary>
		/// A video that cannot start counts as failed.
		/// </summary>
		public void ShowVideo()
		{
			if (!VideoAdNetwork.Play(OnWatched, OnFailed))
			{
				OnFailed();
			}
		}

		private void OnWatched(bool fullWatch, string reward)
		{
			if (VideoWatchedEvent != null)
			{
				VideoWatchedEvent(fullWatch, reward);
			}
		}

		private void OnFailed()
		{
			if (VideoFailedEvent != null)
			{
				VideoFailedEvent();
			}
		}
	}
}
