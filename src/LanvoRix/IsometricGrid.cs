using UnityEngine;
using System.Collections.Generic;

namespace LanvoRix
{
    /// <summary>
    /// The island's grid of cells. Cell (0,0) is the top corner; u runs down-right and v runs
    /// down-left on screen. Positions are local to the grid's transform.
    /// </summary>
    public class IsometricGrid : MonoBehaviour
    {
        public int sizeU = 10;
        public int sizeV = 10;
        /// <summary>
        /// Ground type of each cell, row by row (index v * sizeU + u); missing entries are 0.
        /// </summary>
        public int[] elementTypes;
        public float elementWidth = 200f;
        public float elementHeight = 100f;

        private GridElement[,] _elements;

        public GridSize Size { get { return new GridSize(sizeU, sizeV); } }

        public GridElement this[int u, int v]
        {
            get
            {
                if (_elements == null)
                {
                    _elements = new GridElement[sizeU, sizeV];
                    for (int j = 0; j < sizeV; j++)
                    {
                        for (int i = 0; i < sizeU; i++)
                        {
                            int k = j * sizeU + i;
                            int type = (elementTypes != null && k < elementTypes.Length) ? elementTypes[k] : 0;
                            _elements[i, j] = new GridElement(this, new GridIndex(i, j), type);
                        }
                    }
                }
                return _elements[u, v];
            }
        }

        public GridElement this[GridIndex index] { get { return this[index.u, index.v]; } }

        /// <summary>
        /// Depth in front of every tile, for previews.
        /// </summary>
        public float zNear { get { return GetZForGridPoint(new GridPoint(sizeU, sizeV)) - 1f; } }

        public bool Contains(GridIndex index)
        {
            return !index.isInvalid && (index.u < sizeU) && (index.v < sizeV);
        }

        /// <summary>
        /// Puts the tile in every cell of its footprint, which runs back from index toward lower u
        /// and v. With updateTile the tile also records its anchor element.
        /// </summary>
        public void AddTileAt(GridTile tile, GridIndex index, bool updateTile)
        {
            SetFootprint(index, tile.currentSize, tile);
            if (updateTile)
            {
                tile.element = this[index];
            }
        }

        /// <summary>
        /// Frees the footprint at index. Without updateTile the removed tile keeps its element,
        /// so it still knows where it was (a tile being moved).
        /// </summary>
        public void RemoveAtIndex(GridIndex index, GridSize size, bool updateTile)
        {
            if (!Contains(index))
            {
                return;
            }
            GridTile tile = this[index].Tile;
            SetFootprint(index, size, null);
            if (updateTile && (tile != null))
            {
                tile.element = null;
            }
        }

        private void SetFootprint(GridIndex index, GridSize size, GridTile tile)
        {
            for (int v = index.v; v > index.v - size.v; v--)
            {
                for (int u = index.u; u > index.u - size.u; u--)
                {
                    if (Contains(new GridIndex(u, v)))
                    {
                        this[u, v].Tile = tile;
                    }
                }
            }
        }

        /// <summary>
        /// Frees the cells near from that still hold the tile, then adds it at its own index.
        /// </summary>
        public void MoveTileFrom(GridTile tile, GridIndex from, bool updateTile)
        {
            int reach = Mathf.Max(tile.size.u, tile.size.v);
            for (int v = from.v; v > from.v - reach; v--)
            {
                for (int u = from.u; u > from.u - reach; u--)
                {
                    if (Contains(new GridIndex(u, v)) && (this[u, v].Tile == tile))
                    {
                        this[u, v].Tile = null;
                    }
                }
            }
            AddTileAt(tile, tile.index, updateTile);
        }

        /// <summary>
        /// The distinct tiles in cells sharing an edge with the tile's footprint.
        /// </summary>
        public List<GridTile> GetNeighbourTiles(GridTile tile)
        {
            List<GridTile> result = new List<GridTile>();
            GridIndex high = tile.index;
            GridSize size = tile.currentSize;
            for (int v = high.v - size.v; v <= high.v + 1; v++)
            {
                for (int u = high.u - size.u; u <= high.u + 1; u++)
                {
                    bool insideU = (u > high.u - size.u) && (u <= high.u);
                    bool insideV = (v > high.v - size.v) && (v <= high.v);
                    // Edge neighbours only: exactly one coordinate lies outside the footprint.
                    if ((insideU != insideV) && Contains(new GridIndex(u, v)))
                    {
                        GridTile other = this[u, v].Tile;
                        if ((other != null) && (other != tile) && !result.Contains(other))
                        {
                            result.Add(other);
                        }
                    }
                }
            }
            return result;
        }

        public GridIndex GetNeighbourGridIndexInDirection(Direction direction, GridIndex index)
        {
            switch (direction)
            {
                case Direction.North: index.v--; break;
                case Direction.East: index.u++; break;
                case Direction.South: index.v++; break;
                case Direction.West: index.u--; break;
            }
            return index;
        }

        /// <summary>
        /// The cell under a world position, or GridIndex.invalid outside the grid.
        /// </summary>
        public GridIndex ConvertIslandCoordinateToGridIndex(Vector3 position)
        {
            Vector3 local = position - transform.position;
            float a = local.x / elementWidth;
            float b = local.y / elementHeight;
            GridIndex index = new GridIndex(Mathf.FloorToInt(a - b), Mathf.FloorToInt(-a - b));
            return Contains(index) ? index : GridIndex.invalid;
        }

        public Vector3 GetPositionForGridPoint(GridPoint point)
        {
            return new Vector3((point.u - point.v) * elementWidth * 0.5f, -(point.u + point.v) * elementHeight * 0.5f, GetZForGridPoint(point));
        }

        /// <summary>
        /// Points lower on screen (larger u + v) are nearer the camera.
        /// </summary>
        public float GetZForGridPoint(GridPoint point)
        {
            return -(point.u + point.v);
        }
    }
}
