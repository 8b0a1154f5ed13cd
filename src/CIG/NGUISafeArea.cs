/*
 * Keeps a widget's anchors matched to the device safe area: Enable turns Screen.safeArea from
 * pixels into 0–1 screen fractions and writes them as relative anchor values, and while enabled
 * Update recomputes them whenever the orientation changes. Disable only stops that tracking, so
 * the anchors keep their last values.
 */
using UnityEngine;
 
/// <summary>
/// This class updates NGUI Anchors to the safeArea of the device
/// </summary>
 
namespace CIG {
	[RequireComponent(typeof(UIWidget))]
	public class NGUISafeArea : MonoBehaviour {
		public bool Enabled { get; private set; }
		[SerializeField]
		UIWidget _container;
		[SerializeField]
		bool _activateOnStart = true;
		ScreenOrientation _currentOrientation;
 
		void Start() {
			if(_activateOnStart)
			{
				// The orientation is recorded before Enable so the next Update sees no change and
				// does not recompute straight away.
				_currentOrientation = Screen.orientation;
				Enable();
			}
		}
 
		public void Enable() {
			if(!Enabled) {
				SetSafeAreaToUnitySafeArea();
				Enabled = true;
			}
		}
 
		public void Disable() {
			if(Enabled) {
				Enabled = false;
			}
		}
 
		void Update()
		{
			var orientation = Screen.orientation;
			// The safe area differs per orientation, so anchors are recomputed on rotation while
			// enabled.
			if (Enabled && _currentOrientation != orientation)
			{
			    _currentOrientation = orientation;
				SetSafeAreaToUnitySafeArea();
			}
		}
 
		void SetSafeAreaToUnitySafeArea() {
			// Pixels become fractions: on a 2436-pixel-high screen whose safe area starts at y 102
			// and is 2202 high, bottom is 0.042 and SetSafeArea makes top (102 + 2202) / 2436 =
			// 0.946.
			var position = new Vector2(Screen.safeArea.position.x / Screen.width, Screen.safeArea.position.y / Screen.height);
			var size = new Vector2(Screen.safeArea.size.x / Screen.width, Screen.safeArea.size.y / Screen.height);
			SetSafeArea(position, size);
		}
 
		void SetSafeArea(Vector2 position, Vector2 size) {
			_container.leftAnchor.relative = position.x;
			_container.rightAnchor.relative = position.x + size.x;
			_container.bottomAnchor.relative = position.y;
			_container.topAnchor.relative = position.y + size.y;
			_container.MarkAsChanged();
			_container.ResetAnchors();
			_container.UpdateAnchors();
		}
	}
}
