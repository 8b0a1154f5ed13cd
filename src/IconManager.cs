/*
 * Spawns floating icons under the UI3D transform. Each pling is a new PlingPrefab instance whose
 * Pling component gets a sprite name looked up in the Plings table. Each mission icon is a
 * MissionPrefab instance given the vehicle's transform and the mission's EndTime minus StartTime.
 * The static LastPlingTime is set at Start and again on every pling, so other code can tell how
 * long ago one last appeared.
 */
using System;
using UnityEngine;
using IXBERO.Core;
 
/// <summary>
/// Manages the behaviour of the icons
/// and keeps track of the time of the last Pling appearance
/// </summary>
public class IconManager : SingletonMonobehaviour<IconManager> {
 
	#region member datatypes
	[Serializable]
	public class PlingSpriteIcon {
		public CIGEnums.PlingType Type;
		public string SpriteName;
	}
 
	[Serializable]
	public class SpeechSpriteIcon {
		public CIGEnums.SpeechBaloonType Type;
		public Sprite SpriteName;
	}
	#endregion
 
	#region public fields
	/// <summary>
	/// The transform for where the icons will be placed
	/// </summary>
	public Transform UI3D;
	public static DateTime LastPlingTime;
 
	public GameObject PlingPrefab;
	public GameObject MissionPrefab;
	#endregion
 
	public PlingSpriteIcon[] Plings;
	public SpeechSpriteIcon[] Speeches;
 
	#region member functions
	void Start() {
		LastPlingTime = DateTime.UtcNow;
	}
 
	void Update() {
 
	}
 
	public void Show(CIGEnums.PlingType icon, string value, Vector3 position) {
		Show(icon, value, position, true);
	}
 
	public void Show(CIGEnums.PlingType icon, string value, Vector3 position, bool playSound) {
		GameObject clone = Instantiate(PlingPrefab) as GameObject;
		// The screen position is not set here; it goes to Pling.Show together with the sprite and
		// value.
		clone.transform.parent=UI3D;
		var iconScript = clone.GetComponent<Pling>();
		if(playSound) {
			CIGAudioManager.Instance.PlayPling(iconScript);
		}
		iconScript.Show(GetSprite(icon), value, position, 3f);
		LastPlingTime = DateTime.UtcNow;
	}
 
	public void Show(CIGEnums.PlingType icon, string value, string xp, Vector3 position) {
		Show(icon, value, position, true);
		// The XP pling goes 60 units below the main one and plays no sound, so each call plays at
		// most one sound.
		Show(CIGEnums.PlingType.XP, xp, position + Vector3.down * 60, false);
	}
 
	public void ShowMission(CIGFeedbackManager.VehicleWithMission mission) {
		GameObject clone = Instantiate(MissionPrefab) as GameObject;
		clone.transform.parent = UI3D;
		var iconScript = clone.GetComponent<Icon>();
		iconScript.Show(GetSprite(mission.Mission.MissionType), mission.Vehicle.transform, (mission.EndTime - mission.StartTime), mission);
	}
 
	/// <summary>
	/// Scans the table and returns the first entry whose Type matches, or null if none does; the
	/// speech overload below works the same way.
	/// </summary>
	string GetSprite(CIGEnums.PlingType forIcon) {
		for (int i=0; i<Plings.Length; i++) {
			if(Plings[i].Type == forIcon) {
				return Plings[i].SpriteName;
			}
		}
 
		return null;
	}
 
	Sprite GetSprite(CIGEnums.SpeechBaloonType forIcon) {
		for (int i=0; i<Speeches.Length; i++) {
			if(Speeches[i].Type == forIcon) {
				return Speeches[i].SpriteName;
			}
		}
 
		return null;
	}
	#endregion
}
