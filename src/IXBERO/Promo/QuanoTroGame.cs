namespace IXBERO.Promo
{
    using System;
    using UnityEngine;

    /// <summary>
    /// One game of the cross-promotion list, with the fields the server sends (name, icon address, store id).
    /// Installed state and the store page come from the device through the functions QuanoTroGames was given.
    /// </summary>
    [Serializable]
    public class QuanoTroGame
    {
        public string name;
        public string icon;
        public string appId;

        internal Action<string> openInStore;
        internal Func<string, bool> isInstalled;

        public string DisplayName { get { return name; } }

        /// <summary>
        /// Null until the icon has been downloaded (QuanoTroGames.DownloadGameIcon).
        /// </summary>
        public Texture2D AppIcon { get; internal set; }

        public bool IsInstalled { get { return isInstalled(appId); } }

        public void OpenInAppStore()
        {
            openInStore(appId);
        }
    }
}
