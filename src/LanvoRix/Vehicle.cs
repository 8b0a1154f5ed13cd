using UnityEngine;
using System.Collections.Generic;

namespace LanvoRix{
	public class Vehicle : MonoBehaviour {
		
		
		public bool canMoveOnBriges;
		
		//These can be set in mono inspector
		public float minSpeed = 0.5f; ///< Minimum speed in island grid coordinates per second(100px isometric == 58 in island grid)
		public float maxSpeed = 0.5f;///< Maximum speed in island grid coordinates per second
		
		//These can only be set by the island editor
		public Sprite[] sprites = new Sprite[4]; ///< Sprites to show for each direction
		public Vector2[] offsets = new Vector2[4]; ///< Offset in island grid coordinates to add for each direction
		public Vector2[] frontPosition = new Vector2[4]; ///< Offset from centre in island grid coordinates to front of vehicle, used to test if it's moved passed the centre of a tile
		public Vector2[] backPosition = new Vector2[4]; ///< Offset from centre in island grid coordinates to back of vehicle, used to test if it's moved passed the centre of a tile
		
		//Cached components
		protected SpriteRenderer cachedRenderer;
		protected Transform cachedTransform;
		
		//cached copies of other things that might be useful
		protected IsometricGrid grid;
		protected Vector3 originalScale;
		protected int roadType = -1;
		protected float speed;

		
		protected GridPoint location=new GridPoint(-1,-1);///< Current location in island grid coordinates,
		protected GridPoint targetLocation=new GridPoint(-1,-1);///<Target location in island grid coordinate
		protected Direction direction; 
		protected bool Stuck=false; ///Stuck if something has gone wrong, or it's found a road it isn't allowed to travel on.
		protected string cachedName=string.Empty;
		/*
		 * return true if directions are opposite to each other.
		 */
		public static bool DirectionsAreOpposite(Direction dir1, Direction dir2){
			// Assumes the four directions are numbered 0 to 3 in turning order, so opposite
			// directions differ by exactly 2 (for example 1 and 3), and adjacent ones by 1 or 3.
			return Mathf.Abs(dir1-dir2)==2;
		}
		public static Direction GetOppositeDirection(Direction dir){
			// Adding 2 and wrapping with modulo 4 gives the opposite direction, for example 3
			// becomes 1.
			return (Direction)(((int)dir+2)%4);
		}
		
		public int RoadType { 
			get {
				return roadType;
			}
		}
		
		public GridPoint CurrentLocation {
			get {
				return location;
			}
		}
		
		public GridIndex CurrentLocationIndex {
			get {
				GridIndex result;
				// Flooring the continuous position gives the tile the vehicle is on, so a point at
				// (3.5, 7.2) is in tile (3, 7).
				result.u=Mathf.FloorToInt(location.u);
				result.v=Mathf.FloorToInt(location.v);
				return result;
			}
		}
		public Direction CurrentDirection {
			get {
				return direction;
			}
		}
		
		public bool IsStuck { 
			get {
				return Stuck;
			}
		}
		public float Speed { 
			get {
				return speed;
			}
			set {
				speed = value;
			}
		}
		
		/*
		 * Get cached components
		 */
		protected virtual void Awake(){
			cachedRenderer=this.GetComponent<SpriteRenderer>();
			cachedTransform=this.transform;
			cachedName=base.name;
			originalScale=cachedTransform.localScale;
		}
		

		// Use this for initialization
		protected virtual void Start () {
			
		}
		
		// Update is called once per frame
		protected virtual void Update () {
			float dt=Time.deltaTime;
			UpdatePosition(dt);
			UpdateTransform();
		}
		
		/*
		 * Calculate where an island grid location would end up after
		 * moving in some direction at some speed over a certain amount of time
		 * returns: the new location
		 */
		public static GridPoint GetNewLocation(float speed,float deltaTime,GridPoint currentLocation,Direction currentDirection){
			GridPoint vecDirection=new GridPoint (0,0);
			
			switch (currentDirection){
			case Direction.North:
				vecDirection=new GridPoint(0f,-speed);
				break;
			case Direction.East:
				vecDirection=new GridPoint(speed,0f);
				break;
			case Direction.South:
				vecDirection=new GridPoint(0f,speed);
				break;
			case Direction.West:
				vecDirection=new GridPoint(-speed,0f);
				break;	
				
			}
			return new GridPoint(currentLocation.u+(vecDirection.u*deltaTime),currentLocation.v+(vecDirection.v*deltaTime));
		}
		/**
		 \brief Place vehicle at a particular location in grid on a specific road type. Road must exist and be of the correct type!
		*/
		
		public virtual void SpawnAt(GridIndex index,int roadType){
			// Spawn sets the grid, road type and speed. It must run before UpdateTransform, which
			// reads the grid.
			Spawn(roadType);
			location=new GridPoint(index);
			// The vehicle is placed at the centre of the tile. Targets are tile centres too, so
			// distances between tiles are whole numbers.
			location.u+=0.5f;
			location.v+=0.5f;
			UpdateTransform();
			
			//find the initial direction
			Stuck=!FindDirection(false);
			
		}

		public void Spawn(int roadType)
		{
			grid = IsometricIsland.Current(this).grid;
			if (grid == null)
			{
				Debug.LogError("Vehicle " + this + " couldn't find a grid in SpawnAt().");
				return;
			}
			this.roadType = roadType;
			this.transform.parent = grid.transform;
			// Picks a float speed between minSpeed and maxSpeed. With equal bounds every vehicle
			// gets the same speed.
			speed = Random.Range(minSpeed, maxSpeed);
		}

		/*
		 * update the vehicle position, find a new direction to move in,
		 * check if it's still somewhere it shouldn't be
		 */
		protected virtual void UpdatePosition(float dt){
			
			// A local copy is used so Stuck is written only once per frame, after both the
			// movement and the road checks.
			bool isStillStuck=Stuck;
			
			//keep moving until the time has run out or it's gotten stuck.
			while (!isStillStuck && dt>0){
				
				float dist=location.DistanceTo(targetLocation); //distance to target
				float distToMove=speed*dt; //the distance needed to move
				
				// Compares the distance this frame's movement covers with the distance left to the
				// target tile centre.
				if (distToMove<dist){
					//the distance moved isn't enough to get it to the target
					location=GetNewLocation(speed,dt,location,direction);
					dist-=distToMove;
					dt=0;	//no time left
				}
				else {
					//Passed over a new tile
					location=targetLocation; //It should be close enough to the center of the tile to do this
					isStillStuck=!FindDirection(true); //find a new direction
					
					// The time spent reaching the centre is subtracted, and the loop spends the
					// rest in the new direction. For example, at speed 0.5 with dt 0.1 and 0.02
					// left to go, 0.04 s is used and 0.06 s carries over.
					dt-=dist/speed;
				}
			}
				
			if (!isStillStuck){
				//workout which grid index it's now at.
				GridIndex vehGridIndex;
				
				vehGridIndex.u=Mathf.FloorToInt(location.u);
				vehGridIndex.v=Mathf.FloorToInt(location.v);
					
				// This check runs after movement, so a vehicle that ends on a tile without its
				// road type is reported stuck in the same frame.
				if (!Road.RoadExists(grid,vehGridIndex,roadType, canMoveOnBriges)){
					//somehow it's moved onto a bit of grid that doesn't have the correct road.
					isStillStuck=true;
				}
			}
			Stuck=isStillStuck;
			
			// This is reported on every frame the vehicle stays stuck, not only when it first
			// becomes stuck.
			if (isStillStuck){
				//tell the vehicle manager that this vehicle is stuck!!!
				IsometricIsland.Current(this).vehicleManager.VehicleStuck(this);
			}
			
			// cachedName is read in Awake, so renaming the object later does not change this
			// check.
			if (cachedName.Contains("Boat")){
				//hide ships if the point to one tile is a different road type to the centre.
				
				Vector2 front=cachedTransform.position;
				Vector2 back=cachedTransform.position;
				
				// Checks the front and back points for the current direction, not just the centre.
				front+=frontPosition[(int)direction];
				back+=backPosition[(int)direction];
				
				GridIndex frontIndex=grid.ConvertIslandCoordinateToGridIndex(front);
				GridIndex backIndex=grid.ConvertIslandCoordinateToGridIndex(back);
				
				// The boat is hidden while either end lies over a tile holding road type 1, 2 or
				// 8, with bridges counted.
				bool hideShips=Road.RoadExists(grid,frontIndex,1,true) || 
					Road.RoadExists(grid,backIndex,1,true) ||
					Road.RoadExists(grid,frontIndex,2,true) ||
					Road.RoadExists(grid,backIndex,2,true) ||
					Road.RoadExists(grid,frontIndex,8,true) ||
					Road.RoadExists(grid,backIndex,8,true);
								
				cachedRenderer.enabled=!hideShips;
				
			}
		}		
		
		/*
		 * Find a random new direction, based on possible directions
		 */
		protected virtual bool FindDirection(bool dontTurnBack){
			 List<Direction> newPossibles =FindPossibleDirections(dontTurnBack);

			
			if (newPossibles.Count==0){
				return false;
			}
			
			// Every open direction has equal chance. Random.Range with int bounds excludes the
			// upper bound.
			Direction newDir=newPossibles[Random.Range(0,newPossibles.Count)];
			
			GridIndex curGridIndex;
			
			curGridIndex.u=Mathf.FloorToInt(location.u);
			curGridIndex.v=Mathf.FloorToInt(location.v);
			
			// The target is always the centre of the neighbouring tile in the chosen direction.
			GridIndex nextGridIndex=grid.GetNeighbourGridIndexInDirection(newDir,curGridIndex);
			
			targetLocation=new GridPoint(nextGridIndex);
			
			targetLocation.u+=0.5f;
			targetLocation.v+=0.5f;
			
			SetDirection(newDir);
			return true;
		}
		
		/*
		 * Find the possible new directions available from this location
		 */
		
		protected virtual List<Direction> FindPossibleDirections(bool dontTurnBack){
			GridIndex curGridIndex;
			
			curGridIndex.u=Mathf.FloorToInt(location.u);
			curGridIndex.v=Mathf.FloorToInt(location.v);
		
			List<Direction> newPossibles =new List<Direction>();
			Road rd=Road.GetRoadOfTypeAt(grid, curGridIndex, roadType, canMoveOnBriges);
			
			// With no matching road here, the list stays empty, and callers treat that as stuck.
			if (rd==null){
				//something's gone wrong
				return newPossibles;
			}
			
			for (int i=0;i<4;i++){
				if (rd.IsDirectionAccessable((Direction)i,roadType,canMoveOnBriges)){
					//the road is navigable and accessable
					newPossibles.Add((Direction)i);
				}
			}
			//remove the opposite direction from the list of possibles (so it can only go back if it has to)
			if (dontTurnBack && newPossibles.Count>1){
				newPossibles.RemoveAll(delegate(Direction a) {
					return DirectionsAreOpposite(a,direction);
				});
			}
			return newPossibles;
		}
		
		/*
		 * Sets the direction and changes the sprite, try to handle some missing sprites too
		 */
		protected virtual void SetDirection(Direction direction){
			this.direction=direction;

			bool applyScale = false;
			try
			{
				// When an Animator is present, it alone shows the direction. The sprite and flip
				// logic below is skipped.
				Animator animator = this.GetComponent<Animator>();
				if (animator != null)
				{
					animator.SetInteger("Direction", (int)this.direction);
					UpdateTransform();
					return;
				}
			}
			catch (System.NullReferenceException e)
			{
				Debug.LogError(e);
			}
			if (cachedRenderer!=null){
				
				Sprite newSprite=null;
				
				//if sprite for the current direction isn't set, try to use the one for the reversed direction
				if (sprites!=null && sprites.Length>(int)this.direction){
					newSprite=sprites[(int)this.direction];
				}
				if (newSprite==null ){
				
					// If the direction's own sprite is missing, the sprite of a neighbouring
					// direction is used and mirrored horizontally.
					Direction revDirection=Direction.North;
					switch (this.direction){
					case Direction.North:
						revDirection=Direction.West;
						break;
					case Direction.East:
						revDirection=Direction.South;
						break;
					case Direction.South:
						revDirection=Direction.East;
						break;
					case Direction.West:
						revDirection=Direction.North;
						break;
						
					}
					
										
					if (sprites!=null && sprites.Length>(int)revDirection){
						newSprite=sprites[(int)revDirection];
						if (newSprite!=null){
							applyScale=true;
						}
					}
				}
				cachedRenderer.sprite=newSprite;
				
				
				// Scale starts from the Awake value each time, so flips never build up.
				Vector3 newScale=originalScale;


				//Flip vehicle to face in the correct direction
				if (applyScale){
					newScale.x=-newScale.x;
				}

				cachedTransform.localScale=newScale;

			}
			
			UpdateTransform();
			
		}
		/*
		 * Updates the location based on the current offsets
		 */
		protected virtual void UpdateTransform(){
			
			GridPoint newLocation=location;
			// Per-direction offsets shift only the drawn position. The logical location stays at
			// the tile path.
			if (offsets!=null & offsets.Length>(int)direction){
				newLocation.u+=offsets[(int)direction].x;
				newLocation.v+=offsets[(int)direction].y;
			}
			
			Vector3 pos=grid.GetPositionForGridPoint(newLocation);
			
			// The z value comes from the grid separately from the x and y position.
			pos.z=grid.GetZForGridPoint(newLocation);
			
			cachedTransform.localPosition=pos;
		}
		
		
		
		
	}
}
