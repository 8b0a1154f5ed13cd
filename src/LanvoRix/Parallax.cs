/*
 * Repositions this object each frame from the island camera's position so that it scrolls at a
 * fraction of the camera's motion. Its resting position is where it stood at Start, unless that
 * was set earlier.
 */
using UnityEngine;

namespace LanvoRix {
	// add this to any object (like a RectTransform) to parallax it based on camera pan speed.

	public class Parallax : MonoBehaviour {
		/// <summary>
		/// Per axis, 1 keeps the layer fixed in the world and 0 makes it follow the camera; 0.5
		/// moves it half the camera's shift.
		/// </summary>
		public Vector2							speed								= new Vector2(1, 1);
		public Vector2							pivot								= new Vector2(0.5f, 0.5f);
		/// <summary>
		/// Setting this before Start keeps Start from overwriting it.
		/// </summary>
		public Vector3							defaultPosition {
			get {
				return _defaultPosition;
			}
			set {
				_defaultPosition = value;
				defaultPositionSet = true;
			}
		}

		bool									defaultPositionSet;
		Vector3									_defaultPosition					= Vector3.zero;

		void Start() {
			if (!defaultPositionSet)
				defaultPosition = transform.position;
		}

		void LateUpdate() {
			var island = IsometricIsland.Current(this);
			var camera = island.islandCamera;
			var bounds = island.islandWorldBounds;
			var cameraHalfSize = new Vector2();
			cameraHalfSize.y = camera.orthographicSize;
			// Caps the view's half height at the island's; the half width then comes from the
			// aspect.
			if (cameraHalfSize.y > bounds.extents.y)
				cameraHalfSize.y = bounds.extents.y;
			cameraHalfSize.x = cameraHalfSize.y * camera.aspect;
			var position = camera.transform.position;
			// Moves the reference point from the view center to the pivot, e.g. a pivot x of 1
			// uses the right edge.
			position.x += (pivot.x - 0.5f) * 2 * cameraHalfSize.x;
			position.y += (pivot.y - 0.5f) * 2 * cameraHalfSize.y;
			var dp = new Vector2();
			dp.x = (_defaultPosition.x - pivot.x * bounds.extents.x * 2) * (1 - speed.x);
			dp.y = (_defaultPosition.y - pivot.y * bounds.extents.y * 2) * (1 - speed.y);
			Vector3 layerPosition;
			layerPosition.x = _defaultPosition.x + (position.x - _defaultPosition.x) * (1 - speed.x) + dp.x;
			layerPosition.y = _defaultPosition.y + (position.y - _defaultPosition.y) * (1 - speed.y) + dp.y;
			layerPosition.z = _defaultPosition.z;
			transform.position = layerPosition;
		} // LateUpdate

	} // class Parallax

} // LanvoRix
