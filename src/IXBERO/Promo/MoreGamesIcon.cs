/*
 * Shows one promoted game's icon, with a badge for whether it is installed, and opens that game's
 * store page when clicked.
 */
namespace IXBERO.Promo
{
    using UnityEngine;
    using UnityEngine.UI;

    public class MoreGamesIcon : MonoBehaviour
    {
        [SerializeField]
        private RawImage icon;

        [SerializeField]
        private Image badge;

        [SerializeField]
        private Sprite NotInstalledBadge;

        [SerializeField]
        private Sprite InstalledBadge;

        private QuanoTroGame item;

        public void Init(QuanoTroGame item)
        {
            this.item = item;
            icon.texture = item.AppIcon;
            // Installed games are tinted grey; games not installed keep full colour.
            icon.color = item.IsInstalled ? Color.gray : Color.white;
            badge.sprite = item.IsInstalled ? this.InstalledBadge : this.NotInstalledBadge;
        }

        public void OnIconClicked()
        {
            // Init must run first, because item is only assigned there.
            this.item.OpenInAppStore();
        }
    }
}
