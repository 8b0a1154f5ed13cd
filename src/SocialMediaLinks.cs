using UnityEngine;

/// <summary>
/// Opens the game's pages on the social networks in the device's browser.
/// </summary>
public static class SocialMediaLinks
{
    private const string GameFacebookUrl = "https://www.facebook.com/";
    private const string TwitterUrl = "https://twitter.com/";

    public static void OpenGameFacebook()
    {
        Application.OpenURL(GameFacebookUrl);
    }

    public static void OpenTwitter()
    {
        Application.OpenURL(TwitterUrl);
    }
}
