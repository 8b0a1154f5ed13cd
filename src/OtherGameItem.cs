/*
 * Shows one promoted game's name and icon; Init must run before the download button is clicked,
 * because the click uses the stored game.
 */
using IXBERO.Promo;
using UnityEngine;
 
public class OtherGameItem : MonoBehaviour
{
    [SerializeField]
    private UITexture icon;
    [SerializeField]
    private UILabel titleLabel;
 
    private QuanoTroGame game;
 
    public void OnDownloadButtonClick()
    {
        game.OpenInAppStore();
    }
 
    public void Init(QuanoTroGame item)
    {
        game = item;
        titleLabel.text = item.DisplayName;
        icon.mainTexture = item.AppIcon;
    }
}
