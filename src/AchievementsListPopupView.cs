using System.Collections.Generic;
using LanvoRix;
using UnityEngine;

/// <summary>
/// The achievements list: Populate builds one row per achievement from the row prefab; UpdateValues fills
/// the rows from the top in the order given.
/// </summary>
public class AchievementsListPopupView : PopupBaseView
{
	public AchievementItem ItemPrefab;
	public Transform Container;
	public float RowHeight = 120f;

	private readonly List<AchievementItem> _items = new List<AchievementItem>();

	public void Populate(IEnumerable<AchievementDefinition> achievements)
	{
		foreach (AchievementDefinition achievement in achievements)
		{
			AchievementItem item = Instantiate(ItemPrefab, Container);
			item.name = "Row" + _items.Count;
			item.transform.localPosition = new Vector3(0f, -_items.Count * RowHeight, 0f);
			_items.Add(item);
		}
		UpdateValues(achievements);
	}

	public void UpdateValues(IEnumerable<AchievementDefinition> achievements)
	{
		int i = 0;
		foreach (AchievementDefinition achievement in achievements)
		{
			_items[i++].SetAchievement(achievement);
		}
	}
}
