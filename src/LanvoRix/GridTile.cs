using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// Anything placed on an IsometricGrid. Its index is the footprint's far corner (largest u and
    /// v); the footprint runs back toward lower u and v.
    /// </summary>
    public class GridTile : MonoBehaviour
    {
        public enum Status
        {
            Preview,
            Moving,
            Created,
            Destroyed
        }

        public GridSize size = new GridSize(1, 1);
        public bool canMirror = true;
        public int requiredGridType;

        private GridIndex _index = GridIndex.invalid;
        private bool _mirrored;
        private bool _hidden;
        private Status _status = Status.Preview;

        public GridIndex index
        {
            get { return _index; }
            set { _index = value; }
        }

        public bool mirrored
        {
            get { return _mirrored; }
            set { _mirrored = value; }
        }

        /// <summary>
        /// The footprint as placed: mirroring swaps its axes.
        /// </summary>
        public GridSize currentSize
        {
            get { return _mirrored ? new GridSize(size.v, size.u) : size; }
        }

        /// <summary>
        /// The grid cell recording this tile; null while the tile is not in a grid.
        /// </summary>
        public GridElement element { get; set; }

        /// <summary>
        /// The grid holding the tile, or the grid it is parented to while previewed.
        /// </summary>
        public IsometricGrid grid
        {
            get
            {
                if (element != null)
                {
                    return element.Grid;
                }
                return (transform.parent != null) ? transform.parent.GetComponent<IsometricGrid>() : null;
            }
        }

        public bool hidden
        {
            get { return _hidden; }
            set
            {
                _hidden = value;
                foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>())
                {
                    r.enabled = !value;
                }
            }
        }

        public Status status
        {
            get { return _status; }
            set
            {
                Status oldStatus = _status;
                _status = value;
                if (oldStatus != value)
                {
                    OnStatusChanged(oldStatus);
                }
            }
        }

        protected virtual void OnStatusChanged(Status oldStatus)
        {
        }

        /// <summary>
        /// Places the sprite at the footprint's front corner, depth-sorted by its front cell, and
        /// flips it horizontally when mirrored.
        /// </summary>
        public void UpdateTransform()
        {
            IsometricGrid tileGrid = grid;
            if (tileGrid == null)
            {
                return;
            }
            Vector3 position = tileGrid.GetPositionForGridPoint(new GridPoint(_index.u + 1, _index.v + 1));
            position.z = tileGrid.GetZForGridPoint(new GridPoint(_index.u + 0.5f, _index.v + 0.5f));
            transform.localPosition = position;
            Vector3 scale = transform.localScale;
            scale.x = _mirrored ? -Mathf.Abs(scale.x) : Mathf.Abs(scale.x);
            transform.localScale = scale;
        }
    }
}
