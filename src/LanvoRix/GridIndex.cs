using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// A cell of the isometric grid. Negative coordinates mark an invalid index.
    /// </summary>
    public struct GridIndex
    {
        public int u;
        public int v;

        public static readonly GridIndex invalid = new GridIndex(-1, -1);

        public GridIndex(int u, int v)
        {
            this.u = u;
            this.v = v;
        }

        public bool isInvalid { get { return (u < 0) || (v < 0); } }

        public override string ToString()
        {
            return string.Format("({0},{1})", u, v);
        }
    }

    /// <summary>
    /// A footprint or grid size in cells along u and v.
    /// </summary>
    public struct GridSize
    {
        public int u;
        public int v;

        public GridSize(int u, int v)
        {
            this.u = u;
            this.v = v;
        }
    }

    /// <summary>
    /// A continuous point on the grid; cell (u, v) spans u..u+1 and v..v+1.
    /// </summary>
    public struct GridPoint
    {
        public float u;
        public float v;

        public GridPoint(float u, float v)
        {
            this.u = u;
            this.v = v;
        }

        public GridPoint(GridIndex index)
        {
            u = index.u;
            v = index.v;
        }

        public float DistanceTo(GridPoint other)
        {
            return Mathf.Sqrt((u - other.u) * (u - other.u) + (v - other.v) * (v - other.v));
        }
    }

    /// <summary>
    /// Grid directions in turning order: North is v - 1, East u + 1, South v + 1, West u - 1.
    /// </summary>
    public enum Direction
    {
        North,
        East,
        South,
        West
    }
}
