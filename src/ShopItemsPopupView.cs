using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A titled list of ShopItem cells; cells are added as copies of the first, as it was before use, when the list is longer.
/// </summary>
[RequireComponent(typeof(ShopItems))]
public class ShopItemsPopupView : PopupBaseView
{
	public UILabel TitleLabel;

	/// <summary>The starter package offer, shown in the cash and gold lists.</summary>
	public StarterPackageButton StarterPackage;

	// An untouched copy of the first cell, taken before any Init resizes its icon.
	private GameObject _cellTemplate;

	public void Fill(string title, List<object> items, Action<ShopItem> clickCallback)
	{
		SetTitle(title);
		ShopItems cells = GetComponent<ShopItems>();
		var all = new List<ShopItem>(cells.items);
		if (_cellTemplate == null)
		{
			_cellTemplate = Instantiate(all[0].gameObject, transform);
			_cellTemplate.SetActive(false);
		}
		while (all.Count < items.Count)
		{
			GameObject copy = Instantiate(_cellTemplate, all[0].transform.parent);
			copy.SetActive(true);
			copy.name = "Item" + all.Count;
			all.Add(copy.GetComponent<ShopItem>());
		}
		cells.items = all.ToArray();
		for (int i = 0; i < all.Count; i++)
		{
			all[i].Init(i < items.Count ? items[i] : null, clickCallback);
		}
	}

	public void SetTitle(string title)
	{
		TitleLabel.text = title;
	}
}
