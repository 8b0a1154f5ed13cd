// Stand-in for the video-ad network's plug-in: it plays one rewarded video at a time. Nothing is shown here;
// whoever plays the viewer's part (a test, or the example's "video" command) ends the video with Finish or Fail.
using System;
using UnityEngine;

public static class VideoAdNetwork {
    /// <summary>Whether the network has a video loaded; it does unless told otherwise.</summary>
    public static bool HasVideo = true;

    private static Action<bool, string> _watched;
    private static Action _failed;

    public static bool Playing {
        get { return _watched != null; }
    }

    /// <summary>Starts a video; false (and no callback) when none is loaded or one is already playing.</summary>
    public static bool Play(Action<bool, string> watched, Action failed) {
        if (!HasVideo || Playing) return false;
        _watched = watched;
        _failed = failed;
        Debug.Log("Video ad playing");
        return true;
    }

    /// <summary>The viewer closes the video, to its end (fullWatch) or before; reward names what the ad gives.</summary>
    public static void Finish(bool fullWatch, string reward) {
        Action<bool, string> watched = _watched;
        _watched = null;
        _failed = null;
        if (watched != null) watched(fullWatch, reward);
    }

    /// <summary>The video breaks off without being watched.</summary>
    public static void Fail() {
        Action failed = _failed;
        _watched = null;
        _failed = null;
        if (failed != null) failed();
    }
}
