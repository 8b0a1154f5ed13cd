namespace IXBERO.Promo
{
    using System;
    using System.Collections;
    using IXBERO.Storage.Web;
    using UnityEngine;

    /// <summary>
    /// The other games that the cross-promotion server lists for this game. The list is kept in a WWWCache
    /// for the minutes given to Initialise; the icons are kept on the device by CachedWWW.
    /// </summary>
    public class QuanoTroGames : MonoBehaviour
    {
        private const string CacheName = "QuanoTro";

        /// <summary>
        /// Address of the cross-promotion server.
        /// </summary>
        [SerializeField]
        private string serverUrl;

        private string _gameId;
        private Action<string> _openInStore;
        private Func<string, bool> _isInstalled;
        private int _minutes;

        public void Initialise(string gameId, Action<string> openInStore, Func<string, bool> isInstalled, int minutes)
        {
            _gameId = gameId;
            _openInStore = openInStore;
            _isInstalled = isInstalled;
            _minutes = minutes;
        }

        /// <summary>
        /// Hands the list to loaded once it has arrived, or not at all when it cannot be had. With useCache a
        /// copy younger than the minutes is read from the device; with downloadIcons every icon is fetched first.
        /// </summary>
        public void GetMoreGamesList(bool useCache, Action<QuanoTroGame[]> loaded, bool downloadIcons)
        {
            StartCoroutine(LoadList(useCache, loaded, downloadIcons));
        }

        /// <summary>
        /// Sets the game's AppIcon and hands the game to downloaded; a failed download is logged and not handed on.
        /// </summary>
        public void DownloadGameIcon(QuanoTroGame game, Action<QuanoTroGame> downloaded)
        {
            StartCoroutine(DownloadIcon(game, downloaded));
        }

        private IEnumerator LoadList(bool useCache, Action<QuanoTroGame[]> loaded, bool downloadIcons)
        {
            string url = serverUrl.TrimEnd('/') + "/games?game=" + Uri.EscapeDataString(_gameId);
            WWWCache cache = WWWCache.Get(CacheName);
            WWW www = useCache ? cache.LoadFromCache(url) : null;
            if (www == null)
            {
                www = new WWW(url);
                yield return www;
                if (www.error != null)
                {
                    Debug.LogWarningFormat("[QuanoTroGames] Failed to load the games list: {0}", www.error);
                    yield break;
                }
                cache.StoreInCache(www, TimeSpan.FromMinutes(_minutes));
                cache.StoreIndex();
            }

            QuanoTroGame[] games;
            try
            {
                games = JsonHelper.getJsonArray<QuanoTroGame>(www.text);
            }
            catch (Exception ex)
            {
                Debug.LogWarningFormat("[QuanoTroGames] Cannot read the games list: {0}", ex.Message);
                yield break;
            }
            foreach (var game in games)
            {
                game.openInStore = _openInStore;
                game.isInstalled = _isInstalled;
                if (downloadIcons)
                {
                    yield return DownloadIcon(game, null);
                }
            }
            loaded(games);
        }

        private IEnumerator DownloadIcon(QuanoTroGame game, Action<QuanoTroGame> downloaded)
        {
            var download = new CachedWWW(game.icon);
            yield return download;
            if (download.Error != null)
            {
                Debug.LogWarningFormat("[QuanoTroGames] Failed to download the icon of {0}: {1}", game.DisplayName, download.Error);
                yield break;
            }
            game.AppIcon = download.Texture;
            if (downloaded != null)
            {
                downloaded(game);
            }
        }
    }
}
