using LanvoRix;
using UnityEngine;

/// <summary>
/// Picks a road type, then builds roads of it on the island until HUDConfirmState's OK keeps them or
/// Cancel removes them.
/// </summary>
public class RoadSelectionPopupState : PopupBaseState
{
	[SerializeField] private GameObject _roadPrefab;
	[SerializeField] private GameObject _walkwayPrefab;
	[SerializeField] private GameObject _riverPrefab;
	[SerializeField] private GameObject _railPrefab;

	public void RoadClicked()
	{
		StartRoadMode(_roadPrefab);
	}

	public void WalkwayClicked()
	{
		StartRoadMode(_walkwayPrefab);
	}

	public void RiverClicked()
	{
		StartRoadMode(_riverPrefab);
	}

	public void RailClicked()
	{
		StartRoadMode(_railPrefab);
	}

	private void StartRoadMode(GameObject prefab)
	{
		ClosePopup(() =>
		{
			Builder builder = IsometricIsland.Current(this).GetComponent<Builder>();
			builder.BeginRoad(prefab);
			HUDConfirmState confirm = _fsm.SwitchState<HUDConfirmState>();
			confirm.OKEvent += () =>
			{
				builder.FinishRoad();
				return true;
			};
			confirm.CancelEvent += () =>
			{
				builder.CancelRoad();
				return true;
			};
		});
	}
}
