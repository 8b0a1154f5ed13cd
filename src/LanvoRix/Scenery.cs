using UnityEngine;
using LanvoRix;

namespace LanvoRix {
// Scenery is a building with no requirements and no production or storage

public class Scenery: Building {
	
	// =====
	// Setup
	// =====
	
	protected override void Awake () {
		base.Awake();
		// Set after base.Awake so this state overrides whatever the base setup assigned.
		state = BuildingState.Normal;
	}
	
}

}
