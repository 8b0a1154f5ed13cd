using UnityEngine;
using System.Collections.Generic;

namespace LanvoRix
{
    /// <summary>
    /// Keeps vehicles driving on the island's roads: about one vehicle per roadTilesPerVehicle
    /// road cells of each road type, spawned one at a time every spawnInterval seconds. Vehicles
    /// on a road that goes are taken off, stuck ones are replaced by the next spawn.
    /// </summary>
    public class VehicleManager : MonoBehaviour
    {
        [System.Serializable]
        public class VehicleSet
        {
            public int roadType;
            public GameObject[] prefabs;
        }

        public VehicleSet[] vehicleSets = new VehicleSet[0];
        public int roadTilesPerVehicle = 4;
        public float spawnInterval = 1f;

        private List<Vehicle> _vehicles = new List<Vehicle>();
        private Dictionary<int, List<GridIndex>> _roadCells = new Dictionary<int, List<GridIndex>>();
        private HashSet<int> _roadTypesBeingBuilt = new HashSet<int>();
        private float _nextSpawnTime;

        private void Update()
        {
            if (Time.time < _nextSpawnTime)
            {
                return;
            }
            _nextSpawnTime = Time.time + spawnInterval;
            _vehicles.RemoveAll(vehicle => vehicle == null);
            foreach (VehicleSet set in vehicleSets)
            {
                List<GridIndex> cells;
                // No new vehicles on a road type while the player is drawing it.
                if ((set.prefabs.Length == 0) || _roadTypesBeingBuilt.Contains(set.roadType) || !_roadCells.TryGetValue(set.roadType, out cells) || (cells.Count == 0))
                {
                    continue;
                }
                int wanted = Mathf.Max(1, cells.Count / roadTilesPerVehicle);
                if (_vehicles.FindAll(vehicle => vehicle.RoadType == set.roadType).Count < wanted)
                {
                    GridIndex cell = cells[Random.Range(0, cells.Count)];
                    // A road crossed by a finished bridge left the grid without notice.
                    if (!Road.RoadExists(IsometricIsland.Current(this).grid, cell, set.roadType, false))
                    {
                        cells.Remove(cell);
                        continue;
                    }
                    GameObject prefab = set.prefabs[Random.Range(0, set.prefabs.Length)];
                    GameObject clone = Instantiate(prefab);
                    clone.name = prefab.name;
                    clone.transform.parent = transform;
                    Vehicle vehicle = clone.GetComponent<Vehicle>();
                    vehicle.SpawnAt(cell, set.roadType);
                    _vehicles.Add(vehicle);
                }
            }
        }

        public void WillBeginBuildingRoads(int roadType)
        {
            _roadTypesBeingBuilt.Add(roadType);
        }

        public void DidFinishBuildingRoads(int roadType)
        {
            _roadTypesBeingBuilt.Remove(roadType);
        }

        public void DidBuildRoadAt(GridIndex index, Road road)
        {
            if (!_roadCells.ContainsKey(road.type))
            {
                _roadCells[road.type] = new List<GridIndex>();
            }
            _roadCells[road.type].Add(index);
        }

        public void WillDestroyRoadAt(GridIndex index, Road road)
        {
            if (_roadCells.ContainsKey(road.type))
            {
                _roadCells[road.type].Remove(index);
            }
            foreach (Vehicle vehicle in _vehicles.FindAll(v => (v != null) && v.CurrentLocationIndex.Equals(index)))
            {
                RemoveVehicle(vehicle);
            }
        }

        /// <summary>
        /// Other tiles never lie under a road, so they change nothing for vehicles.
        /// </summary>
        public void DidBuildTileAt(GridIndex index, GridTile tile)
        {
        }

        public void WillDestroyTileAt(GridIndex index, GridTile tile)
        {
        }

        public void VehicleStuck(Vehicle vehicle)
        {
            RemoveVehicle(vehicle);
        }

        private void RemoveVehicle(Vehicle vehicle)
        {
            if (_vehicles.Remove(vehicle))
            {
                Destroy(vehicle.gameObject);
            }
        }
    }
}
