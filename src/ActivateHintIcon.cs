/*
 * When clicked, finds the CIGBuilding on the icon's parent object and requests a
 * BuildingPopupState popup, setting its Building in the callback.
 */
using IXBERO.Core;
using UnityEngine;

public class ActivateHintIcon : Icon
{
    #region Methods

    protected override void Awake()
    {
        base.Awake();
    }

    public override void OnIconClicked(GameObject go)
	{
		var buildingObject = transform.parent.gameObject;
		var building = buildingObject.GetComponent<CIGBuilding>();

		// If the parent has no CIGBuilding, a click does nothing.
		if (building != null)
		{
            SingletonMonobehaviour<PopupManager>.Instance.RequestFirstPopup<BuildingPopupState>(delegate (State state)
            {
                var bpState = (BuildingPopupState)state;
                bpState.Building = building;
            }
            );
        }
	}

	#endregion /* @METHODS */
}
