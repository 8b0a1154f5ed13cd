/*
 * Forwards each of the four road-type button clicks (road, walkway, river, rail) to the matching
 * method on the RoadSelectionPopupState.
 */
using UnityEngine;

public class RoadSelectionPopupView : PopupBaseView
{
	public void OnRoadClicked()
	{
		// State must be a RoadSelectionPopupState, or the cast gives null and the call throws. The
		// same holds for the other handlers.
		RoadSelectionPopupState roadSelectionState = this.State as RoadSelectionPopupState;
		roadSelectionState.RoadClicked();
	}
	
	public void OnWalkwayClicked()
	{
		RoadSelectionPopupState roadSelectionState = this.State as RoadSelectionPopupState;
		roadSelectionState.WalkwayClicked();
	}
	
	public void OnRiverClicked()
	{
		RoadSelectionPopupState roadSelectionState = this.State as RoadSelectionPopupState;
		roadSelectionState.RiverClicked();
	}
	
	public void OnRailClicked()
	{
		RoadSelectionPopupState roadSelectionState = this.State as RoadSelectionPopupState;
		roadSelectionState.RailClicked();
	}
}
