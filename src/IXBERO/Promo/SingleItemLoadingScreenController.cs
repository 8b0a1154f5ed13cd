/*
 * Shows a loading-screen promotion for a single other game. Initialise asks moreGames for the game
 * list, and LoadedGames picks one entry and requests its icon. The download callback stores the
 * game in _item. Show displays the panel once that icon exists, and otherwise polls through a
 * coroutine until it does. Start hides the panel, so nothing appears until Show is called.
 */
namespace IXBERO.Promo
{
    using System.Collections;
    using UnityEngine;

    public class SingleItemLoadingScreenController : MonoBehaviour
    {
        [SerializeField]
        protected GameObject root;
        [SerializeField]
        private RectTransform rootTransform;

        [SerializeField]
        private UnityEngine.UI.Text MoreGamesText;

        [SerializeField]
        private MoreGamesIcon anotherGame;

        [SerializeField]
        private UnityEngine.UI.VerticalLayoutGroup thisGroup;

        [SerializeField]
        protected QuanoTroGames moreGames;
        private QuanoTroGame _item;

        protected void Start()
        {
            Hide();
        }

        public void Initialise(string quanotroGameId, string localizedMoreGamesText)
        {
            var nativeBindings = LanvoRix.MultiplatformManager.Instance.NativeBindings;
            // The native bindings' store-opening and install-check methods are passed in as
            // callbacks.
            moreGames.Initialise(quanotroGameId, nativeBindings.OpenAppInStore, nativeBindings.IsAppInstalled, 720);
            moreGames.GetMoreGamesList(true, this.LoadedGames, false);
            MoreGamesText.text = localizedMoreGamesText;
        }

        public void Show()
        {  
            if(_item != null && _item.AppIcon != null) { 
                root.SetActive(true);
                InitAnotherGameIcon(_item);
                // The integer Range excludes its upper bound, so rnd is 0, 1 or 2, and one of the
                // three alignments below is always chosen.
                var rnd = UnityEngine.Random.Range(0, 3);
                if (rnd == 0)
                {
                    thisGroup.childAlignment = UnityEngine.TextAnchor.UpperLeft;
                }
                else if (rnd == 1)
                {
                    thisGroup.childAlignment = UnityEngine.TextAnchor.MiddleLeft;
                }
                else if (rnd == 2)
                {
                    thisGroup.childAlignment = UnityEngine.TextAnchor.LowerLeft;
                }


            }else
            {
                // Nothing is displayed yet; the coroutine retries Show until the icon has arrived.
                StartCoroutine(this.WaitForIconDownload());
            }
        }

        private void LoadedGames(QuanoTroGame[] items)
        {
            foreach(var item in items)
            {
                // Prefers the first game that is not installed; the return means at most one icon
                // download is started.
                if(!item.IsInstalled)
                {
                    this.moreGames.DownloadGameIcon(item, (i) => this._item = i);
                    return;
                }
            }
            // If every game is installed, the first one is used instead; an empty list leaves
            // _item null, so Show keeps waiting.
            if(items.Length > 0)
            {
                this.moreGames.DownloadGameIcon(items[0], (i) => this._item = i);
            }
        }

        private IEnumerator WaitForIconDownload()
        {
            
            // Unity treats a yielded bool as a one-frame wait whatever its value, so this checks
            // again once per frame by calling Show, which restarts the coroutine if the icon is
            // still missing.
            yield return _item != null && _item.AppIcon != null;
            Show();
        }

        private void Hide()
        {
            root.SetActive(false);
        }

        private void InitAnotherGameIcon(QuanoTroGame item)
        {
            this.anotherGame.Init(item);
        }
    }
}
