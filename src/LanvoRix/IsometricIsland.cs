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
        /// The island on the component's object or above it; null when there is none.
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
            return null;
        }

        /// <summary>
        /// The world-space box around the grid's four corners.
        /// </summary>
        public Bounds islandWorldBounds
        {
            get
            {
                Bounds bounds = new Bounds(grid.transform.position, Vector3.zero);
                GridSize size = grid.Size;
                bounds.Encapsulate(grid.transform.position + grid.GetPositionForGridPoint(new GridPoint(size.u, 0)));
                bounds.Encapsulate(grid.transform.position + grid.GetPositionForGridPoint(new GridPoint(0, size.v)));
                bounds.Encapsulate(grid.transform.position + grid.GetPositionForGridPoint(new GridPoint(size.u, size.v)));
                return bounds;
            }
        }
    }
}
