/*
 * A balloon whose tap opens an info popup with the localized railway message, without hiding
 * itself.
 */
using UnityEngine;
using IXBERO.Core;
using LanvoRix;

class MissingRailsIcon : Icon
{
    public override void OnIconClicked(GameObject go)
    {
        Debug.Log("Clicked rails balloon");
        SingletonMonobehaviour<PopupManager>.Instance.ShowInfoPopup(string.Empty, Localization.Get("building_needs_railway", true));
    }
}
