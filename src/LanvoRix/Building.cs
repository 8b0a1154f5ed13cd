using UnityEngine;
using IXBERO.Scheduling;

namespace LanvoRix
{
    public enum BuildingState
    {
        Normal,
        Constructing,
        Demolishing
    }

    /// <summary>
    /// A tile that is constructed once it is built and can be demolished. Times run on the game
    /// clock (Timing.time).
    /// </summary>
    public class Building : GridTile
    {
        public float constructionTime;
        public float demolishTime;
        public bool checkForRoad;
        public AudioClip constructionSound;
        public AudioClip demolishSound;
        public AudioClip speedUpSound;

        private double _constructionEnd;
        private double _demolishEnd;

        public BuildingState state { get; protected set; }

        /// <summary>
        /// Whether a road touches the building; kept up to date when checkForRoad is set.
        /// </summary>
        public bool hasRoad { get; private set; }

        public double ConstructionTimeLeft
        {
            get { return (state == BuildingState.Constructing) ? TimeLeft(_constructionEnd) : 0.0; }
        }

        public double DemolishTimeLeft
        {
            get { return (state == BuildingState.Demolishing) ? TimeLeft(_demolishEnd) : 0.0; }
        }

        protected static CIGAudioManager Audio
        {
            get { return CIGAudioManager.InstanceIfAvailable; }
        }

        /// <summary>
        /// A preview holds the whole duration in end; afterwards end is a time on the game clock.
        /// </summary>
        protected double TimeLeft(double end)
        {
            return (status == Status.Preview) ? end : System.Math.Max(0.0, end - Timing.time);
        }

        protected virtual void Awake()
        {
            state = BuildingState.Constructing;
            _constructionEnd = constructionTime;
        }

        protected virtual void Update()
        {
            if (status != Status.Created)
            {
                return;
            }
            if ((state == BuildingState.Constructing) && (ConstructionTimeLeft <= 0.0))
            {
                FinishConstruction();
            }
            else if ((state == BuildingState.Demolishing) && (DemolishTimeLeft <= 0.0))
            {
                FinishDemolishing();
            }
        }

        protected override void OnStatusChanged(Status oldStatus)
        {
            if ((status != Status.Created) || (oldStatus == Status.Destroyed))
            {
                return;
            }
            if (checkForRoad)
            {
                OnAdjacentRoadsChanged(null);
            }
            // A first placement starts construction; a move leaves it as it was.
            if ((oldStatus == Status.Preview) && (state == BuildingState.Constructing))
            {
                _constructionEnd = Timing.time + constructionTime;
                if (Audio != null)
                {
                    Audio.PlayConstruct(this);
                }
            }
        }

        /// <summary>
        /// Ends construction now; ending it early plays the speed-up sound.
        /// </summary>
        public void FinishConstruction()
        {
            if (state != BuildingState.Constructing)
            {
                return;
            }
            if ((ConstructionTimeLeft > 0.0) && (Audio != null))
            {
                Audio.PlaySpeedup(this);
            }
            state = BuildingState.Normal;
        }

        public void StartDemolishing()
        {
            if (state == BuildingState.Demolishing)
            {
                return;
            }
            state = BuildingState.Demolishing;
            _demolishEnd = Timing.time + demolishTime;
            if (Audio != null)
            {
                Audio.PlayDemolish(this);
            }
        }

        /// <summary>
        /// Ends demolishing now and takes the building off the island.
        /// </summary>
        public void FinishDemolishing()
        {
            if (state != BuildingState.Demolishing)
            {
                return;
            }
            if ((DemolishTimeLeft > 0.0) && (Audio != null))
            {
                Audio.PlaySpeedup(this);
            }
            state = BuildingState.Normal;
            IsometricIsland island = IsometricIsland.Current(this);
            Builder builder = (island != null) ? island.GetComponent<Builder>() : null;
            if (builder != null)
            {
                builder.DestroyTile(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public void OnAdjacentRoadsChanged(GridTile road)
        {
            hasRoad = false;
            if (grid != null)
            {
                foreach (GridTile tile in grid.GetNeighbourTiles(this))
                {
                    hasRoad |= tile.GetComponent<Road>() != null;
                }
            }
        }
    }
}
