using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// The root of an island: it names the island's grid, camera, input, vehicles and game state.
    /// </summary>
    public class IsometricIsland : MonoBehaviour
    {
        public IsometricGrid grid;
        public Camera islandCamera;
        public IsometricIslandInput input;
        public VehicleManager vehicleManager;
        public CIGGameState gameState;
        public float pixelsPerUnit = 1f;

        /// <summary>
        /// The island on the component's object or above it, else the scene's island (the UI is beside
        /// it); null when there is none.
        /// </summary>
        public static IsometricIsland Current(Component component)
        {
            for (Transform t = component.transform; t != null; t = t.parent)
            {
                IsometricIsland island = t.GetComponent<IsometricIsland>();
                if (island != null)
                {
                    return island;
                }
            }
            return FindObjectOfType<IsometricIsland>();
        }

        /// <summary>
        /// The world-space box around the grid's four corners.
        /// </summary>
        public Bounds islandWorldBounds
        {
            get
            {
                // Corners: (0,0) at the top, (u,0) right, (u,v) bottom, (0,v) left.
                GridSize size = grid.Size;
                Vector3 top = grid.GetPositionForGridPoint(new GridPoint(0, 0));
                Vector3 right = grid.GetPositionForGridPoint(new GridPoint(size.u, 0));
                Vector3 bottom = grid.GetPositionForGridPoint(new GridPoint(size.u, size.v));
                Vector3 left = grid.GetPositionForGridPoint(new GridPoint(0, size.v));
                Vector3 center = grid.transform.position + new Vector3((left.x + right.x) * 0.5f, (top.y + bottom.y) * 0.5f, 0f);
                return new Bounds(center, new Vector3(right.x - left.x, top.y - bottom.y, 0f));
            }
        }
    }
}
