using System;
using UnityEngine;

/// <summary>
/// The shop menu: a button per shop type (a ButtonWithParameter named after the type) and the button
/// that offers a video for a time boost.
/// </summary>
public class ShopPopupView : PopupBaseView
{
	public GameObject VideoButton;

	public void SetVideoButtonVisibility(bool visible)
	{
		NGUITools.SetActive(VideoButton, visible);
	}

	private void OnShopClicked(GameObject button)
	{
		((ShopPopupState)State).OpenShop((CIGEnums.ShopType)Enum.Parse(typeof(CIGEnums.ShopType), button.name));
	}
}
