namespace LanvoRix
{
    /// <summary>
    /// One cell of an IsometricGrid: its ground type and the tile covering it, if any.
    /// </summary>
    public class GridElement
    {
        public GridTile Tile;
        public int Type;

        public GridElement(IsometricGrid grid, GridIndex index, int type)
        {
            Grid = grid;
            Index = index;
            Type = type;
        }

        public IsometricGrid Grid { get; private set; }

        public GridIndex Index { get; private set; }
    }
}
