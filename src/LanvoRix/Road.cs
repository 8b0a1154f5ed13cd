using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// A road tile. Road types are bit flags (road 1, walkway 2, river 4, rail 8); a bridge
    /// carries the flags of both ways it joins, e.g. road over river is 5.
    /// </summary>
    public class Road : GridTile
    {
        [System.Serializable]
        public class Bridge
        {
            public int overType;
            public GameObject prefab;
        }

        public int type = 1;
        public Bridge[] bridges = new Bridge[0];
        /// <summary>
        /// Sprite per set of joined neighbours: North 1, East 2, South 4, West 8.
        /// </summary>
        public Sprite[] sprites = new Sprite[16];

        public bool canBuildBridgeOver(int otherType)
        {
            return getBridgePrefab(otherType) != null;
        }

        public GameObject getBridgePrefab(int otherType)
        {
            foreach (Bridge bridge in bridges)
            {
                if (bridge.overType == otherType)
                {
                    return bridge.prefab;
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the sprite that joins this road to the matching roads around index.
        /// </summary>
        public void UpdateSprite(IsometricGrid grid, GridIndex index)
        {
            int joins = 0;
            for (int i = 0; i < 4; i++)
            {
                Road other = GetRoadOfTypeAt(grid, grid.GetNeighbourGridIndexInDirection((Direction)i, index), type, true);
                if (other != null)
                {
                    joins |= 1 << i;
                }
            }
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            if ((spriteRenderer != null) && (joins < sprites.Length))
            {
                spriteRenderer.sprite = sprites[joins];
            }
        }

        /// <summary>
        /// Equal types match; with bridges, types sharing a flag match too.
        /// </summary>
        public static bool RoadsMatch(int type1, int type2, bool bridges)
        {
            return (type1 == type2) || (bridges && ((type1 & type2) != 0));
        }

        public static bool RoadExists(IsometricGrid grid, GridIndex index, int roadType, bool bridges)
        {
            return GetRoadOfTypeAt(grid, index, roadType, bridges) != null;
        }

        public static Road GetRoadOfTypeAt(IsometricGrid grid, GridIndex index, int roadType, bool bridges)
        {
            if ((grid == null) || !grid.Contains(index) || (grid[index].Tile == null))
            {
                return null;
            }
            Road road = grid[index].Tile.GetComponent<Road>();
            return ((road != null) && RoadsMatch(road.type, roadType, bridges)) ? road : null;
        }

        /// <summary>
        /// True when the cell next to this road in that direction carries roadType.
        /// </summary>
        public bool IsDirectionAccessable(Direction direction, int roadType, bool bridges)
        {
            IsometricGrid roadGrid = grid;
            return (roadGrid != null) && RoadExists(roadGrid, roadGrid.GetNeighbourGridIndexInDirection(direction, index), roadType, bridges);
        }
    }
}
