/*
 * Runs two editing sessions on the current island's isometric grid. The first places a single
 * tile: BeginBuild or BeginMove opens it, UpdateBuild moves and mirrors a tinted preview, and
 * FinishBuild or CancelBuild closes it. The second draws roads: BeginRoad opens it, each
 * UpdateRoad call places a road or bridge in one cell, and FinishRoad or CancelRoad closes it.
 * Placements are checked by CanBuildTile and committed by BuildAt, which inserts the tile into the
 * grid, tells the VehicleManager, raises OnTileBuild and refreshes nearby road sprites;
 * DestroyTile is the matching removal path. The grid is looked up through
 * IsometricIsland.Current(this) on each call rather than cached, and Awake creates the road lists
 * that the road methods rely on.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LanvoRix
{
/// <summary>
/// Subclasses can change placement rules by overriding CanBuildTile and CanBuildTileOnElement, and
/// can react to changes through the empty Will/Did hooks, which BuildAt, DestroyTile and BeginMove
/// call around grid changes.
/// </summary>
public class Builder : MonoBehaviour
{
    //----------------------------
    #region Types
    //----------------------------

    public delegate void TileBuilt(GridTile tile);
    /// <summary>
    /// priorStatus is needed because DestroyTile sets the tile's status to Destroyed before raising
    /// the event, so handlers could not otherwise tell a cancelled Preview from a built tile.
    /// </summary>
    public delegate void TileDestroyed(GridTile tile, GridTile.Status priorStatus);
    
    //----------------------------
    #endregion

    //----------------------------
    #region Events
    //----------------------------

    public event TileBuilt OnTileBuild;
    /// <summary>
    /// Raised by DestroyTile for every tile it removes, including discarded previews and road tiles
    /// undone by CancelRoad.
    /// </summary>
    public event TileDestroyed OnTileDestroyed;

    //----------------------------
    #endregion

    //----------------------------
    #region Fields
    //----------------------------

    private bool                                        _isBuilding;
    /// <summary>
    /// The preview or moving tile; it is set together with _isBuilding and cleared together with
    /// it, so it is non-null exactly while a build session is open.
    /// </summary>
    private GridTile                                    _currentTile;
    private bool                                        _isBuildingRoad;
    private GameObject                                  _currentRoadPrefab;
    /// <summary>
    /// Road.type of the session's prefab, read in BeginRoad; -1 while no road session is open.
    /// </summary>
    private int                                         _currentRoadType;
    /// <summary>
    /// Every road and bridge tile placed in the current road session, so that CancelRoad can
    /// destroy them all.
    /// </summary>
    private List<GridTile>                              _currentRoadTiles;
    /// <summary>
    /// Road tiles taken out of the grid to make room for bridges, each with the index it occupied;
    /// CancelRoad puts them back and FinishRoad destroys them.
    /// </summary>
    private List<KeyValuePair<GridTile, GridIndex>>     _removedRoadTiles;
    /// <summary>
    /// Cell a moved tile came from. BuildAt passes it to MoveTileFrom, and CancelBuild tries to
    /// rebuild there; it is invalid outside a move session.
    /// </summary>
    private GridIndex                                   _originalIndex;
    /// <summary>
    /// These flags also apply to tiles built later, because BuildAt copies the matching flag onto
    /// each tile it places.
    /// </summary>
    private bool                                        _tilesHidden;
    private bool                                        _roadsHidden;

    //----------------------------
    #endregion

    //----------------------------
    #region Methods
    //----------------------------

    protected virtual void Awake()
    {
        _isBuilding = false;
        _currentTile = null;
        _isBuildingRoad = false;
        _currentRoadPrefab = null;
        _currentRoadType = -1;
        _currentRoadTiles = new List<GridTile>();
        _removedRoadTiles = new List<KeyValuePair<GridTile, GridIndex>>();
        _originalIndex = GridIndex.invalid;
        _tilesHidden = false;
        _roadsHidden = false;
    }

    protected virtual void Start()
    {
    }

    public bool isBuilding { get { return _isBuilding; } }

    public GridTile currentTile { get { return _currentTile; } }

    public bool isBuildingRoad { get { return _isBuildingRoad; } }

    public int currentRoadType { get { return _currentRoadType; } }

    /// <summary>
    /// Setting the same value again does nothing; a change walks every grid cell and applies the
    /// flag to each tile there that has no Road component.
    /// </summary>
    public virtual bool tilesHidden
    {
        get { return _tilesHidden; }
        set
        {
            if (value != _tilesHidden)
            {
                _tilesHidden = value;
                IsometricGrid grid = IsometricIsland.Current(this).grid;
                if (grid != null)
                {
                    GridSize size = grid.Size;
                    for (int v = 0; v < size.v; v++)
                    {
                        for (int u = 0; u < size.u; u++)
                        {
                            GridTile tile = grid[u, v].Tile;
                            if ((tile != null) && (tile.GetComponent<Road>() == null))
                            {
                                tile.hidden = _tilesHidden;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirror of tilesHidden, but it applies only to tiles that carry a Road component.
    /// </summary>
    public virtual bool roadsHidden
    {
        get { return _roadsHidden; }
        set
        {
            if (value != _roadsHidden)
            {
                _roadsHidden = value;
                IsometricGrid grid = IsometricIsland.Current(this).grid;
                if (grid != null)
                {
                    GridSize size = grid.Size;
                    for (int v = 0; v < size.v; v++)
                    {
                        for (int u = 0; u < size.u; u++)
                        {
                            GridTile tile = grid[u, v].Tile;
                            if ((tile != null) && (tile.GetComponent<Road>() != null))
                            {
                                tile.hidden = _roadsHidden;
                            }
                        }
                    }
                }
            }
        }
    }

    //----------------------------

    public void BeginBuild(GameObject prefab)
    {
        // GridIndex.invalid tells the full overload to choose the position from the island camera.
        BeginBuild(prefab, GridIndex.invalid, false);
    }

    public void BeginBuild(GameObject prefab, bool mirrored)
    {
        BeginBuild(prefab, GridIndex.invalid, mirrored);
    }

    public void BeginBuild(GameObject prefab, GridIndex indexHint)
    {
        BeginBuild(prefab, indexHint, false);
    }

    public void BeginBuild(GameObject prefab, GridIndex indexHint, bool mirrored)
    {
        // Only one build or move session may be open at a time; a second begin is ignored with a
        // warning.
        if (_isBuilding)
		{
        	Debug.LogWarning("Can't begin building because this Builder is already building.");
        	return;
		}
        
        IsometricIsland island = IsometricIsland.Current(this);
        IsometricGrid grid = island.grid;
        if (grid == null)
        {
            Debug.LogError("Can't begin building because no grid could be found.");
            return;
        }
        
        // The clone becomes the preview and stays owned by this Builder until FinishBuild commits
        // it or CancelBuild destroys it.
        GameObject cloneObject = GameObject.Instantiate(prefab);
        GridTile cloneTile = cloneObject.GetComponent<GridTile>();
        if (cloneTile == null)
        {
            Debug.LogError("Can't build " + prefab + " because it has no GridTile component.");
            Destroy(cloneObject);
            return;
        }
			
		cloneObject.name = prefab.name;
        
        // A mirror request is dropped for tiles that cannot mirror, as in UpdateBuild.
        if (mirrored && !cloneTile.canMirror)
        {
            mirrored = false;
        }

        GridSize tileSize = cloneTile.size;
        if (mirrored)
		{
		    tileSize = new GridSize(tileSize.v, tileSize.u);
		}
        
		// With no hint, the cell under the camera is used, and failing that the grid centre, e.g.
		// (10,5) on a 20×10 grid.
		if (indexHint.isInvalid)
		{
            indexHint = grid.ConvertIslandCoordinateToGridIndex(island.islandCamera.transform.position);
            if (indexHint.isInvalid)
		    {
		        indexHint.u = grid.Size.u / 2;
		        indexHint.v = grid.Size.v / 2;
		    }
		}
        
        // The index names the footprint's high corner, since CanBuildTile counts cells downward
        // from it, so adding half the size centres the footprint on the hint: hint (10,5) with
        // size 3×2 becomes (11,6), clamped to the last row and column.
        indexHint.u += tileSize.u / 2;
        if (indexHint.u >= grid.Size.u)
        {
            indexHint.u = grid.Size.u - 1;
        }
        indexHint.v += tileSize.v / 2;
        if (indexHint.v >= grid.Size.v)
        {
            indexHint.v = grid.Size.v - 1;
        }
        
        GridIndex index = indexHint;
        // When the hint fails, rings of growing Chebyshev distance d are searched: the rows v−d
        // and v+d first, then columns u−d and u+d without their corners. Within a ring, the valid
        // cell closest in straight-line distance wins, and the search stops after the first ring
        // that yields one. If no ring yields a cell, the preview stays at the hint and is shown
        // red. Each check passes suggestion = true for overrides to use.
        if (!CanBuildTile(cloneTile, grid, index, mirrored, false, true))
		{
		    GridIndex otherIndex;
		    float distance;
		    float closestDistance = grid.Size.u + grid.Size.v;
		    bool foundIndex = false;
		    for (int d = 1; d < (grid.Size.u + grid.Size.v); d++)
		    {
		        for (int u = -d; u <= d; u++)
		        {
			        otherIndex.u = indexHint.u + u;
			        otherIndex.v = indexHint.v - d;
				    distance = Mathf.Sqrt((indexHint.u - otherIndex.u) * (indexHint.u - otherIndex.u) + (indexHint.v - otherIndex.v) * (indexHint.v - otherIndex.v));
					if (distance < closestDistance && CanBuildTile(cloneTile, grid, otherIndex, mirrored, false, true))
					{
						closestDistance = distance;
						index = otherIndex;
						foundIndex = true;
					}
			        otherIndex.v = indexHint.v + d;
				    distance = Mathf.Sqrt((indexHint.u - otherIndex.u) * (indexHint.u - otherIndex.u) + (indexHint.v - otherIndex.v) * (indexHint.v - otherIndex.v));
					if (distance < closestDistance && CanBuildTile(cloneTile, grid, otherIndex, mirrored, false, true))
					{
						closestDistance = distance;
						index = otherIndex;
						foundIndex = true;
            		}
				}
		        for (int v = -d + 1; v <= d - 1; v++)
		        {
			        otherIndex.v = indexHint.v + v;
			        otherIndex.u = indexHint.u - d;
				    distance = Mathf.Sqrt((indexHint.u - otherIndex.u) * (indexHint.u - otherIndex.u) + (indexHint.v - otherIndex.v) * (indexHint.v - otherIndex.v));
					if (distance < closestDistance && CanBuildTile(cloneTile, grid, otherIndex, mirrored, false, true))
					{
						closestDistance = distance;
						index = otherIndex;
						foundIndex = true;
					}
			        otherIndex.u = indexHint.u + d;
				    distance = Mathf.Sqrt((indexHint.u - otherIndex.u) * (indexHint.u - otherIndex.u) + (indexHint.v - otherIndex.v) * (indexHint.v - otherIndex.v));
					if (distance < closestDistance && CanBuildTile(cloneTile, grid, otherIndex, mirrored, false, true))
					{
						closestDistance = distance;
						index = otherIndex;
						foundIndex = true;
					}
		        }
		        if (foundIndex)
		        {
		            break;
		        }
		    }
    	}
        
        _isBuilding = true;
        _currentTile = cloneTile;
        // Preview status keeps DestroyTile from touching the grid for this tile, since a preview
        // is never inserted into it.
        _currentTile.status = GridTile.Status.Preview;
		// Clamps the index into the grid, positions the tile and tints it white or red by whether
		// it can be built there.
		UpdateCurrentTile(_currentTile, index, mirrored);
    
        if (island.input != null)
		{
            island.input.CenterViewOn(_currentTile.gameObject, true);
		}
    }

    /// <summary>
    /// Turns an already built tile into a moving preview. It is removed from the grid first, so its
    /// own cells do not block it while it is dragged.
    /// </summary>
    public void BeginMove(GameObject clone)
    {
        if (_isBuilding)
        {
            Debug.LogWarning("Can't moving building because this Builder is already building.");
            return;
        }
        
        IsometricIsland island = IsometricIsland.Current(this);
        IsometricGrid grid = island.grid;
        if (grid == null)
        {
            Debug.LogError("Can't begin moving because no grid could be found.");
            return;
        }
        
        GridTile cloneTile = clone.GetComponent<GridTile>();
        if (cloneTile == null)
        {
            Debug.LogError("Can't move " + clone + " because it has no GridTile component.");
            Destroy(clone);
            return;
        }
          
        GridIndex currentIndex = cloneTile.index;
        // The destroy hooks are wrapped around the removal so subclasses see the footprint become
        // free, although the tile itself survives.
        WillDestroyTile(cloneTile, currentIndex, cloneTile.size);
        grid.RemoveAtIndex(currentIndex, cloneTile.size, false);
		// A moving tile is made visible even while tiles are hidden; BuildAt reapplies the hidden
		// flag when the tile is placed.
		if (tilesHidden)
		{
			cloneTile.hidden = false;
		}

        // Remembered so that BuildAt can call MoveTileFrom with the old cell and CancelBuild can
        // put the tile back there.
        _originalIndex = currentIndex;
        _isBuilding = true;
        _currentTile = cloneTile;
        _currentTile.status = GridTile.Status.Moving;
        UpdateCurrentTile(_currentTile, currentIndex, cloneTile.mirrored);
        DidDestroyTile(cloneTile, currentIndex, cloneTile.size);
        
        if (island.input != null)
        {
            island.input.CenterViewOn(_currentTile.gameObject, true);
        }
    }

    /// <summary>
    /// Keeps the current mirror setting; the next overload instead keeps the current index.
    /// </summary>
    public void UpdateBuild(GridIndex newIndex)
    {
        if (!_isBuilding)
        {
            return;
        }
        UpdateBuild(newIndex, _currentTile.mirrored);
    }

    public void UpdateBuild(bool mirrored)
    {
        if (!_isBuilding)
        {
            return;
        }
        UpdateBuild(_currentTile.index, mirrored);
    }
    
    public void UpdateBuild(GridIndex newIndex, bool mirrored)
    {
        if (!_isBuilding)
        {
            return;
        }

        // An invalid index means the preview stays where it is, so only the mirror setting
        // changes.
        if (newIndex.isInvalid)
        {
            newIndex = _currentTile.index;
        }
        
        // A mirror request is quietly ignored for tiles that cannot mirror, rather than marking
        // the preview unbuildable.
        if (mirrored && !_currentTile.canMirror)
        {
            mirrored = false;
        }
        UpdateCurrentTile(_currentTile, newIndex, mirrored);
    }

    /// <summary>
    /// A moved tile is rebuilt at _originalIndex with its current mirror setting. If that fails, or
    /// if the session built a new tile, the tile is destroyed, and the session state is then reset.
    /// </summary>
    public void CancelBuild()
    {
        if (!_isBuilding)
        {
            return;
        }
        
        bool destroyTile = true;
        if ((_currentTile.status == GridTile.Status.Moving) && BuildAt(_currentTile, _originalIndex, _currentTile.mirrored, false))
        {
            destroyTile = false;
        }

        if (destroyTile)
        {
            DestroyTile(_currentTile);
        }
	
        _currentTile = null;
        _isBuilding = false;
        _originalIndex = GridIndex.invalid;
    }

    /// <summary>
    /// Commits the preview at its current index. On failure it falls back to CancelBuild, so a
    /// failed move returns the tile to its origin, a failed new build is destroyed, and null is
    /// returned.
    /// </summary>
    public GridTile FinishBuild()
    {
        if (!_isBuilding)
        {
            return null;
        }

        if (BuildAt(_currentTile, _currentTile.index, _currentTile.mirrored, false))
        {
            GridTile tile = _currentTile;
            _currentTile = null;
            _isBuilding = false;
		    _originalIndex = GridIndex.invalid;
            return tile;
        }
        else
        {
            CancelBuild();
            return null;
        }
    }

    /// <summary>
    /// The prefab is instantiated only to read its Road.type and the clone is destroyed at once;
    /// the prefab itself is kept for UpdateRoad to clone per cell.
    /// </summary>
    public void BeginRoad(GameObject prefab)
    {
        if (_isBuildingRoad)
		{
        	Debug.LogWarning("Can't begin building roads because this Builder is already building roads.");
        	return;
		}
        
        GameObject cloneObject = GameObject.Instantiate(prefab);
        Road cloneRoad = cloneObject.GetComponent<Road>();
        if (cloneRoad == null)
        {
            Destroy(cloneObject);
            Debug.LogWarning("Can't begin building road " + prefab + " because it has no Road component.");
            return;
        }
        
        _currentRoadType = cloneRoad.type;
        
        Destroy(cloneObject);
        _currentRoadPrefab = prefab;
        _currentRoadTiles.Clear();
        _isBuildingRoad = true;
        
        // The VehicleManager is told before any road tile is placed, and FinishRoad or CancelRoad
        // later balance this with DidFinishBuildingRoads.
        VehicleManager vehicles = IsometricIsland.Current(this).vehicleManager;
        if (vehicles != null)
        {
            vehicles.WillBeginBuildingRoads(_currentRoadType);
        }
    }
    
    /// <summary>
    /// Handles one cell of a road drag. Out-of-grid indices and sessions that are not open are
    /// ignored. A fresh road tile is cloned for every call and kept only when it is built into an
    /// empty cell; in every other case it is discarded.
    /// </summary>
    public void UpdateRoad(GridIndex index)
    {
        if (!_isBuildingRoad)
        {
            return;
        }
        
        IsometricGrid grid = IsometricIsland.Current(this).grid;
        if (grid == null)
        {
            return;
        }
        if (index.isInvalid || (index.u >= grid.Size.u) || (index.v >= grid.Size.v))
        {
            return;
        }
        
        GameObject newTileObject = createRoadObject(_currentRoadPrefab);
        if (newTileObject == null)
        {
            return;
        }
        
        GridTile newTile = newTileObject.GetComponent<GridTile>();
        Road newRoad = newTile.GetComponent<Road>();
        GridElement element = grid[index.u, index.v];
        // An empty cell takes the new road directly, unmirrored and unforced, so
        // CanBuildTileOnElement's grid-type rule still applies.
        if (element.Tile == null)
        {
            if (!BuildAt(newTile, index, false, false))
            {
                Destroy(newTile.gameObject);
            }
            else
            {
                _currentRoadTiles.Add(newTile);
            }
            return;
        }
        
        Road oldRoad = element.Tile.GetComponent<Road>();
        // A non-road occupant blocks the road, and it is left untouched.
        if (oldRoad == null)
        {
            newTile.status = GridTile.Status.Destroyed;
            Destroy(newTile.gameObject);
            return;
        }
        
        GridTile oldTile = element.Tile;
        // When the new road type can bridge the existing one, the old road is pulled from the grid
        // and deactivated rather than destroyed, so CancelRoad can restore it. The bridge is then
        // built with forced = true.
        if (newRoad.canBuildBridgeOver(element.Tile.GetComponent<Road>().type))
        {
            GameObject prefab = newRoad.getBridgePrefab(element.Tile.GetComponent<Road>().type);
            GameObject bridgeObject = createRoadObject(prefab);
            if (bridgeObject != null)
            {
                grid.RemoveAtIndex(index, element.Tile.currentSize, false);
                oldTile.gameObject.SetActive(false);
                _removedRoadTiles.Add(new KeyValuePair<GridTile, GridIndex>(oldTile, index));
                GridTile bridgeTile = bridgeObject.GetComponent<GridTile>();
                BuildAt(bridgeTile, index, false, true);
                _currentRoadTiles.Add(bridgeTile);
            }
        }
        // The status is set to Destroyed before Destroy, as elsewhere in this class.
        newTile.status = GridTile.Status.Destroyed;
        Destroy(newTile.gameObject);
    }
    
    /// <summary>
    /// Returns a clone named after the prefab only when it has both a GridTile and a Road;
    /// otherwise it logs an error, destroys the clone and returns null.
    /// </summary>
    private GameObject createRoadObject(GameObject prefab)
    {
        GameObject newTileObject = GameObject.Instantiate(prefab);
        GridTile newTile = newTileObject.GetComponent<GridTile>();
        if (newTile == null)
        {
            Debug.LogError("Can't build " + prefab + " because it has no GridTile component.");
            Destroy(newTileObject);
            return null;
        }
        Road newRoad = newTile.GetComponent<Road>();
        if (newRoad == null)
        {
            Debug.LogError("Can't build " + prefab + " because it has no Road component.");
            newTile.status = GridTile.Status.Destroyed;
            Destroy(newTileObject);
            return null;
        }
        newTileObject.name = prefab.name;
        return newTileObject;
    }

    public void CancelRoad()
    {
        if (!_isBuildingRoad)
        {
            return;
        }
            
        // Placed tiles are destroyed first, which frees their cells before the replaced roads are
        // re-added at their recorded indices.
        foreach (GridTile clone in _currentRoadTiles)
        {
            DestroyTile(clone);
        }
        
        foreach (var keyAndValue in _removedRoadTiles)
        {
            IsometricGrid grid = IsometricIsland.Current(this).grid;
            if (grid == null)
            {
                return;
            }
            
            if (keyAndValue.Key != null)
            {
                keyAndValue.Key.gameObject.SetActive(true);
                grid.AddTileAt(keyAndValue.Key, keyAndValue.Value, true);
                // Refreshing neighbours reconnects the sprites of the restored road with the roads
                // around it.
                NotifyRoadsOfRoadChange(keyAndValue.Key);
            }
            else
            {
                Debug.LogWarning("tile.Key == null");
            }
        }
        
        VehicleManager vehicles = IsometricIsland.Current(this).vehicleManager;
        if (vehicles != null)
        {
            vehicles.DidFinishBuildingRoads(_currentRoadType);
        }
        
        _currentRoadPrefab = null;
        _currentRoadType = -1;
        _currentRoadTiles.Clear();
        _removedRoadTiles.Clear();
        _isBuildingRoad = false;
    }

    public void FinishRoad()
    {
        if (!_isBuildingRoad)
        {
            return;
        }
        
        VehicleManager vehicles = IsometricIsland.Current(this).vehicleManager;
        if (vehicles != null)
        {
            vehicles.DidFinishBuildingRoads(_currentRoadType);
        }
        
        // The replaced roads are already out of the grid, so they are destroyed directly instead
        // of through DestroyTile, which would try to remove them again.
        foreach (var keyAndValue in _removedRoadTiles)
        {
            if (keyAndValue.Key != null)
            {
                keyAndValue.Key.status = GridTile.Status.Destroyed;
                Destroy(keyAndValue.Key.gameObject);
            }
            else
            {
                Debug.LogWarning("tile.Key == null");
            }
        }
        
        _currentRoadPrefab = null;
        _currentRoadType = -1;
        _currentRoadTiles.Clear();
        _removedRoadTiles.Clear();
        _isBuildingRoad = false;
    }

    /// <summary>
    /// Builds a new clone of a prefab. If the clone's status is Moving, a failed build is retried
    /// at _originalIndex, and the clone is destroyed if every attempt fails.
    /// </summary>
    public bool BuildAt(GameObject prefab, GridIndex index, bool mirrored, bool forced)
    {
        GameObject cloneObject = GameObject.Instantiate(prefab);
        GridTile cloneTile = cloneObject.GetComponent<GridTile>();
        if (cloneTile == null)
        {
            Debug.LogError("Can't build " + prefab + " because it has no GridTile component.");
            Destroy(cloneObject);
            return false;
        }
        cloneObject.name = prefab.name;
        
        bool buildSuccess = BuildAt(cloneTile, index, mirrored, forced);
		if ((!buildSuccess) && (cloneTile.status == GridTile.Status.Moving))
		{
        	buildSuccess = BuildAt(cloneTile, _originalIndex, mirrored, forced);
		}
		if (!buildSuccess)
        {
            DestroyTile(cloneTile);
        }
        return buildSuccess;
    }

    /// <summary>
    /// Order matters here. The check runs first, and with forced = true it destroys non-Scenery
    /// occupants. Then the hook runs and the tile's fields are set, and the tile is inserted, with
    /// MoveTileFrom for a moving tile so the grid moves it from its old cell. Vehicles, the preview
    /// tint, the event, the Created status, neighbouring roads and the final hook follow.
    /// </summary>
    public bool BuildAt(GridTile tile, GridIndex index, bool mirrored, bool forced)
    {
        IsometricGrid grid = IsometricIsland.Current(this).grid;
        if (grid == null)
        {
            Debug.LogError("Can't build anything because no grid could be found.");
            return false;
        }
        if (!CanBuildTile(tile, grid, index, mirrored, forced))
        {
            return false;
        }
        
        GridSize tileSize = tile.size;
        if (mirrored)
        {
            tileSize = new GridSize(tileSize.v, tileSize.u);
        }
        Road tileRoad = tile.GetComponent<Road>();
        VehicleManager vehicles = IsometricIsland.Current(this).vehicleManager;
        
        WillBuildTile(tile, index, tileSize, mirrored);

        tile.transform.parent = grid.transform;
        tile.index = index;
        if (tileRoad == null)
        {
            tile.hidden = _tilesHidden;
        }
        else
        {
            tile.hidden = _roadsHidden;
        }
        tile.mirrored = mirrored;
        // Only a moving tile needs _originalIndex, and BeginMove has already removed it from that
        // cell.
        if (tile.status == GridTile.Status.Moving)
        {
            grid.MoveTileFrom(tile, _originalIndex, true);
        }
        else
        {
            grid.AddTileAt(tile, index, true);
        }

        // Roads are reported to vehicles before UpdateTransform, and other tiles after it.
        if ((tileRoad != null) && (vehicles != null))
        {
            vehicles.DidBuildRoadAt(index, tileRoad);
        }

        tile.UpdateTransform();
        
        if ((tileRoad == null) && (vehicles != null))
        {
            vehicles.DidBuildTileAt(index, tile);
        }
        
        // Resets the half-transparent red or white preview tint to opaque white.
        SpriteRenderer[] renderers = tile.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0, n = renderers.Length; i < n; ++i)
        {
            renderers[i].color = Color.white;
        }
        
        // Handlers see the tile before its status becomes Created, so they can still read Preview
        // or Moving.
        if (OnTileBuild != null)
        {
            OnTileBuild(tile);
        }
        tile.status = GridTile.Status.Created;
        
        NotifyRoadsOfRoadChange(tile);

        DidBuildTile(tile, index, tileSize, mirrored);
        return true;
    }

    /// <summary>
    /// A null tile is ignored. The index and size are captured first so the hooks receive them
    /// after the tile has left the grid.
    /// </summary>
    public void DestroyTile(GridTile tile)
    {
        if (tile == null)
        {
            return;
        }

        GridIndex index = tile.index;
        GridSize size = tile.currentSize;
        WillDestroyTile(tile, index, size);

        // Preview tiles were never inserted into the grid, so only other statuses need grid
        // removal and vehicle notices.
        if (tile.status != GridTile.Status.Preview)
        {
            GridElement element = tile.element;
            if (element != null)
            {
                IsometricGrid grid = element.Grid;
                if (grid != null)
                {
                    Road tileRoad = tile.GetComponent<Road>();
                    VehicleManager vehicles = IsometricIsland.Current(this).vehicleManager;
                    if ((tileRoad == null) && (vehicles != null))
                    {
                        vehicles.WillDestroyTileAt(element.Index, tile);
                    }
                    // Vehicles hear of the removal before the grid changes; road neighbours are
                    // refreshed only after it, so their sprites see the empty cell.
                    if ((tileRoad != null) && (vehicles != null))
                    {
                        vehicles.WillDestroyRoadAt(element.Index, tileRoad);
                    }

                    grid.RemoveAtIndex(element.Index, size, true);

                    if (tileRoad != null)
                    {
                        NotifyRoadsOfRoadChange(tile);
                    }
                }
                else
                {
                    // Without a grid, the element's reference is cleared directly so it no longer
                    // points at the dying tile.
                    element.Tile = null;
                }
            }
        }

        GridTile.Status tileStatus = tile.status;
        tile.status = GridTile.Status.Destroyed;
        if (OnTileDestroyed != null)
        {
            OnTileDestroyed(tile, tileStatus);
        }
        
        // Unity's Destroy takes effect at the end of the frame, so the tile is still usable in
        // DidDestroyTile below.
        Destroy(tile.gameObject);

        DidDestroyTile(tile, index, size);
    }

    /// <summary>
    /// Checks the current preview at its own index without forcing; it needs an open build session,
    /// since it reads _currentTile.
    /// </summary>
    public bool CanBuild()
    {
        return CanBuildTile(_currentTile, _currentTile.grid, _currentTile.index, _currentTile.mirrored, false);
    }

    protected bool CanBuildTile(GridTile tile, IsometricGrid grid, GridIndex index, bool mirrored, bool forced)
    {
        return CanBuildTile(tile, grid, index, mirrored, forced, false);
    }

    /// <summary>
    /// The index is the footprint's high corner: a 2×3 tile at (5,4) covers u 4–5 and v 2–4, and
    /// footprints that would reach below zero are rejected. The suggestion flag is ignored by this
    /// base version and is left for overrides.
    /// </summary>
    protected virtual bool CanBuildTile(GridTile tile, IsometricGrid grid, GridIndex index, bool mirrored, bool forced, bool suggestion)
    {
        if (index.isInvalid || (index.u >= grid.Size.u) || (index.v >= grid.Size.v))
        {
            return false;
        }

        if (mirrored && !tile.canMirror)
        {
            return false;
        }
        
        GridSize tileSize = tile.size;
        if (mirrored)
        {
            tileSize = new GridSize(tileSize.v, tileSize.u);
        }
        if ((tileSize.u > (index.u + 1)) || (tileSize.v > (index.v + 1)))
        {
            return false;
        }
        
        for (int v = index.v; v > (index.v - tileSize.v); v--)
        {
            for (int u = index.u; u > (index.u - tileSize.u); u--)
            {
                GridElement element = grid[u, v];
                if (element.Tile != null)
                {
                    // A forced build destroys any occupant that is not Scenery, and this happens
                    // even if a later cell then fails the check; Scenery blocks even forced
                    // builds.
                    if (forced && (element.Tile.GetComponent<Scenery>() == null))
                    {
                        Debug.LogWarning(string.Format("In order to build {0} at {1}, we need to remove {2} at ({3},{4})", tile.name, index, element.Tile.name, u, v));
                        DestroyTile(element.Tile);
                    }
                    else
                    {
                        return false;
                    }
                }
                // Forced builds skip the per-element grid-type rule.
                if (!forced && !CanBuildTileOnElement(tile, grid, element))
                {
                    return false;
                }
            }
        }
        return true;
    }

    protected bool CanBuildTileOnElement(GridTile tile, IsometricGrid grid, GridElement element)
    {
        return CanBuildTileOnElement(tile, grid, element, false);
    }

    /// <summary>
    /// Base rule: the cell's Type must equal the tile's requiredGridType.
    /// </summary>
    protected virtual bool CanBuildTileOnElement(GridTile tile, IsometricGrid grid, GridElement element, bool suggestion)
    {
        return (element.Type == tile.requiredGridType);
    }
    
    /// <summary>
    /// Repositions the preview without touching grid contents. For example, a 3×2 footprint asked
    /// for at (0,0) is moved to (2,1).
    /// </summary>
    protected void UpdateCurrentTile(GridTile tile, GridIndex index, bool mirrored)
    {
        IsometricGrid grid = IsometricIsland.Current(this).grid;
        if (grid == null)
        {
            return;
        }

        GridSize tileSize = tile.size;
        if (mirrored)
        {
            tileSize = new GridSize(tileSize.v, tileSize.u);
        }
        // Clamps the index so the footprint's low corner, per the (mirrored) size, is not
        // negative, and the index stays inside the grid.
        if (index.u < (tileSize.u - 1))
        {
            index.u = tileSize.u - 1;
        }
        if ((index.u >= grid.Size.u))
        {
            index.u = grid.Size.u - 1;
        }
        if (index.v < (tileSize.v - 1))
        {
            index.v = tileSize.v - 1;
        }
        if ((index.v >= grid.Size.v))
        {
            index.v = grid.Size.v - 1;
        }

        tile.transform.parent = grid.transform;
        tile.index = index;
        tile.mirrored = mirrored;
        tile.UpdateTransform();
        // After UpdateTransform places the tile, its depth is overridden with grid.zNear.
        Vector3 tilePosition = tile.transform.localPosition;
        tilePosition.z = grid.zNear;
        tile.transform.localPosition = tilePosition;

        SpriteRenderer[] renderers = tile.GetComponentsInChildren<SpriteRenderer>();
        int n = renderers.Length;
        if (n > 0)
        {
            Color color;
            // Checked unforced, so this can never destroy neighbours while the preview is dragged.
            if (CanBuildTile(tile, grid, index, tile.mirrored, false))
            {
                color = Color.white;
            }
            else
            {
                color = Color.red;
            }
            // Both tints are drawn at half their alpha; BuildAt restores opaque white when the
            // tile is placed.
            color.a *= 0.5f;

            for (int i = 0; i < n; ++i)
            {
                renderers[i].color = color;
            }
        }
    }

    protected virtual void WillBuildTile(GridTile tile, GridIndex index, GridSize size, bool mirrored)
    {
    }

    protected virtual void DidBuildTile(GridTile tile, GridIndex index, GridSize size, bool mirrored)
    {
    }

    protected virtual void WillDestroyTile(GridTile tile, GridIndex index, GridSize size)
    {
    }

    protected virtual void DidDestroyTile(GridTile tile, GridIndex index, GridSize size)
    {
    }
    
    //----------------------------

    private static void TryUpdateRoadAt(Road original, IsometricGrid grid, GridIndex index)
    {
        if (index.isInvalid || (index.u >= grid.Size.u) || (index.v >= grid.Size.v))
        {
            return;
        }
        GridTile tile = grid[index].Tile;
        if (tile != null)
        {
            Road road = tile.GetComponent<Road>();
            if ((road != null) && Road.RoadsMatch(road.type, original.type, true))
            {
                road.UpdateSprite(grid, index);
            }
        }
    }

    private void NotifyBuildingsOfRoadChange(GridTile roadTile)
    {
        // Only neighbour tiles with a Building component whose checkForRoad is set are told about
        // the change.
        if ((roadTile != null) && (roadTile.grid != null))
		{
			foreach (GridTile tile in roadTile.grid.GetNeighbourTiles(roadTile))
			{
				Building building = tile.GetComponent<Building>();
				if ((building != null) && building.checkForRoad)
				{
					building.OnAdjacentRoadsChanged(roadTile);
				}
			}
		}
	}

    /// <summary>
    /// Non-road tiles are ignored. A road refreshes its own sprite, then the four edge neighbours
    /// at v−1, u+1, v+1 and u−1, and the index is stepped back after each so it ends at tile.index.
    /// Adjacent buildings are told last.
    /// </summary>
    private void NotifyRoadsOfRoadChange(GridTile tile)
    {
        IsometricIsland island = IsometricIsland.Current(this);
        IsometricGrid grid = island.grid;
        if (grid == null)
        {
            return;
        }
        
        Road tileRoad = tile.GetComponent<Road>();
        if (tileRoad != null)
        {
            GridIndex otherIndex = tile.index;
            tileRoad.UpdateSprite(grid, otherIndex);
            otherIndex.v--;
            TryUpdateRoadAt(tileRoad, grid, otherIndex);
            otherIndex.v++;
            otherIndex.u++;
			TryUpdateRoadAt(tileRoad, grid, otherIndex);
            otherIndex.u--;
            otherIndex.v++;
            TryUpdateRoadAt(tileRoad, grid, otherIndex);
            otherIndex.v--;
            otherIndex.u--;
            TryUpdateRoadAt(tileRoad, grid, otherIndex);
            otherIndex.u++;
            
            NotifyBuildingsOfRoadChange(tile);
        }
    }

	//----------------------------
	#endregion
}

}
