// The /Island part of the main scene, built as Unity would load it: grid, camera, builder, vehicles, game state,
// the building and road prefabs, the visual components, and the starting roads and buildings.
using System;
using System.Globalization;
using System.Linq;
using LanvoRix;
using UnityEngine;

/// <summary>
/// Builds /Island inactive: a 12 x 10 grid with a water border, camera, input, vehicle sets, game
/// state, builder, achievements, controls and the building manager with every road and building
/// prefab, followed by the sea, clouds and birds. An audio object with looping music is activated,
/// then the island itself, and only after that are the starting roads and buildings laid through
/// the Builder with the same calls player input makes. Road types are single bits, and bridge
/// prefabs OR two of them together; each plain road prefab names the bridge to use over another
/// type. The printers give the show command a text map of the grid and lines for tiles, buildings,
/// vehicles, sprites, state, audio and camera.
/// </summary>
public static class IslandScene {
    /// <summary>
    /// Grid element types. Each road type is one bit, so a bridge can hold two, for example
    /// RoadType | RiverType = 5.
    /// </summary>
    public const int Water = 1;
    public const int Land = 0;
    public const int RoadType = 1, WalkwayType = 2, RiverType = 4, RailType = 8;

    /// <summary>A blank placeholder sprite of the given pixel size, pivot at the bottom centre.</summary>
    public static Sprite Placeholder(string name, int width = 200, int height = 100) {
        // The pivot (0.5, 0) is the bottom centre, and 1 pixel is one unit.
        Sprite sprite = Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0f), 1f);
        sprite.name = name;
        return sprite;
    }

    /// <summary>
    /// A 12 x 10 grid: water all round, land inside. Roads: a loop (u 2..7, v 2..5), a river along v 7, a
    /// rail line along u 9 and a walkway along u 5 (v 6..8), both bridging the river. Buildings: House (2x2)
    /// at (4,4), Shop at (6,4), Tree at (2,8), Pier on the water at (0,5).
    /// </summary>
    public static GameObject Build() {
        AddPrinters();
        GameObject island = Scenes.Inactive("Island");
        IsometricIsland iso = island.AddComponent<IsometricIsland>();
        iso.grid = Scenes.Child(island, "Grid").AddComponent<IsometricGrid>();
        iso.grid.sizeU = 12;
        iso.grid.sizeV = 10;
        // One entry per cell: 12 x 10 = 120.
        iso.grid.elementTypes = new int[120];
        for (int i = 0; i < 120; i++) {
            // Cells run row by row with u fastest: i = 13 gives u 1, v 1. The border rows v 0 and
            // 9 and columns u 0 and 11 make 40 water cells, leaving 80 land cells.
            int u = i % 12, v = i / 12;
            iso.grid.elementTypes[i] = (u == 0 || v == 0 || u == 11 || v == 9) ? Water : Land;
        }
        iso.islandCamera = Scenes.Child(island, "Camera").AddComponent<Camera>();
        iso.islandCamera.orthographicSize = 600f;
        // The camera is centred on the island bounds, which the grid set up just above determines,
        // and pulled back to z -100.
        iso.islandCamera.transform.position = new Vector3(iso.islandWorldBounds.center.x, iso.islandWorldBounds.center.y, -100f);
        iso.input = island.AddComponent<IsometricIslandInput>();
        iso.vehicleManager = Scenes.Child(island, "Vehicles").AddComponent<VehicleManager>();
        // One set per road type, each with a single vehicle prefab.
        iso.vehicleManager.vehicleSets = new[] {
            Vehicles(RoadType, Vehicle("Car", 100f, false)), Vehicles(WalkwayType, Vehicle("Pedestrian", 30f, true)),
            Vehicles(RiverType, Vehicle("Boat", 50f, true)), Vehicles(RailType, Vehicle("Train", 150f, true)),
        };
        iso.gameState = island.AddComponent<CIGGameState>();
        iso.gameState.startBalance = new Currencies("Cash", 5000m, "Gold", 20m);
        Builder builder = island.AddComponent<Builder>();
        island.AddComponent<CIGAchievementManager>().completedSound = Scenes.Clip("achievement_completed", 2f);
        island.AddComponent<IslandControls>();
        BuildingManager buildings = Scenes.Child(island, "Buildings").AddComponent<BuildingManager>();
        buildings.buildings = Prefabs();
        // The visuals are placed relative to the same island bounds.
        Visuals(island, iso.islandWorldBounds);

        // The clip and loop are set on the object's AudioSource while it is still inactive.
        GameObject audio = Scenes.Inactive("Audio");
        audio.AddComponent<CIGAudioManager>().GetComponent<AudioSource>().clip = Scenes.Clip("music", 120f);
        audio.GetComponent<AudioSource>().loop = true;
        audio.SetActive(true);
        // The island is activated before any road or building is laid, because those go through
        // the live Builder.
        island.SetActive(true);

        // The river is drawn first, so the rail at (9,7) and the walkway at (5,7) are laid across
        // existing river cells.
        Road(builder, "River", 1, 7, 10, 7);
        // These four runs trace the loop's edges: v 2 and v 5 from u 2 to 7, with u 7 and u 2
        // joining them.
        Road(builder, "Road", 2, 2, 7, 2);
        Road(builder, "Road", 7, 3, 7, 5);
        Road(builder, "Road", 2, 5, 6, 5);
        Road(builder, "Road", 2, 3, 2, 4);
        Road(builder, "Rail", 9, 1, 9, 8);
        Road(builder, "Walkway", 5, 6, 5, 8);
        builder.BuildAt(buildings.GetBuilding("House"), new GridIndex(4, 4), false, false);
        builder.BuildAt(buildings.GetBuilding("Shop"), new GridIndex(6, 4), false, false);
        builder.BuildAt(buildings.GetBuilding("Tree"), new GridIndex(2, 8), false, false);
        // (0,5) is a border water cell, which the Pier's required grid type asks for.
        builder.BuildAt(buildings.GetBuilding("Pier"), new GridIndex(0, 5), false, false);
        return island;
    }

    /// <summary>Draws a straight road from (u1,v1) to (u2,v2) as the player drags it.</summary>
    public static void Road(Builder builder, string prefab, int u1, int v1, int u2, int v2) {
        builder.BeginRoad(BuildingManager.Instance.GetBuilding(prefab));
        // Steps by the sign of each difference: (2,2) to (7,2) visits u 2 to 7 on v 2. The end is
        // reached only when the two points share a row or column or lie on an exact diagonal;
        // equal points give a single cell.
        for (int u = u1, v = v1; ; u += Math.Sign(u2 - u1), v += Math.Sign(v2 - v1)) {
            builder.UpdateRoad(new GridIndex(u, v));
            if (u == u2 && v == v2) break;
        }
        builder.FinishRoad();
    }

    private static GameObject Sprited(string name, Sprite sprite) {
        GameObject prefab = EngineLoop.CreatePrefab(name);
        prefab.AddComponent<SpriteRenderer>().sprite = sprite;
        return prefab;
    }

    private static VehicleManager.VehicleSet Vehicles(int roadType, GameObject prefab) {
        return new VehicleManager.VehicleSet { roadType = roadType, prefabs = new[] { prefab } };
    }

    /// <summary>Speed is in grid cells per second (pixels / 100). The car has North and East art only.</summary>
    private static GameObject Vehicle(string name, float pixelsPerSecond, bool allDirections) {
        GameObject prefab = Sprited(name, null);
        Vehicle vehicle = prefab.AddComponent<Vehicle>();
        // Car at 100: min 100 / 120 ≈ 0.83, max 100 / 80 = 1.25.
        vehicle.minSpeed = pixelsPerSecond / 120f;
        vehicle.maxSpeed = pixelsPerSecond / 80f;
        vehicle.canMoveOnBriges = true;
        string[] directions = { "N", "E", "S", "W" };
        // The direction order is N, E, S, W; the car gets null sprites for S and W.
        vehicle.sprites = directions.Select(d => allDirections || d == "N" || d == "E" ? Placeholder(name.ToLowerInvariant() + "_" + d, 60, 40) : null).ToArray();
        vehicle.offsets = new Vector2[4];
        // One front point per direction; each back point is the front point negated, so (25, 12)
        // becomes (-25, -12).
        vehicle.frontPosition = new[] { new Vector2(25f, 12f), new Vector2(25f, -12f), new Vector2(-25f, -12f), new Vector2(-25f, 12f) };
        vehicle.backPosition = vehicle.frontPosition.Select(p => -p).ToArray();
        return prefab;
    }

    private static GameObject[] Prefabs() {
        GameObject road = RoadPrefab("Road", RoadType), walkway = RoadPrefab("Walkway", WalkwayType);
        GameObject river = RoadPrefab("River", RiverType), rail = RoadPrefab("Rail", RailType);
        // Bridge types combine two bits: RoadBridge 1 | 4 = 5, WalkwayBridge 6, RailBridge 12.
        GameObject roadBridge = RoadPrefab("RoadBridge", RoadType | RiverType), walkwayBridge = RoadPrefab("WalkwayBridge", WalkwayType | RiverType);
        GameObject railBridge = RoadPrefab("RailBridge", RailType | RiverType);
        Bridges(road, RiverType, roadBridge);
        Bridges(walkway, RiverType, walkwayBridge);
        Bridges(rail, RiverType, railBridge);
        // The river maps each type that crosses it to that crossing's bridge; the other three map
        // River to their own bridge.
        Bridges(river, RoadType, roadBridge, WalkwayType, walkwayBridge, RailType, railBridge);

        GameObject house = Sprited("House", Placeholder("house", 400, 300));
        CIGBuilding houseBuilding = house.AddComponent<CIGBuilding>();
        houseBuilding.PurchasePrice = new Currencies("Cash", 1000m);
        houseBuilding.size = new GridSize(2, 2);
        Timings(houseBuilding);
        GameObject shop = Sprited("Shop", Placeholder("shop", 200, 200));
        CIGBuilding shopBuilding = shop.AddComponent<CIGBuilding>();
        shopBuilding.PurchasePrice = new Currencies("Gold", 10m);
        Timings(shopBuilding);
        shopBuilding.maxLevel = 3;
        shopBuilding.upgradeTime = 5f;
        shopBuilding.upgradeSound = Scenes.Clip("upgrade", 1f);
        GameObject tree = Sprited("Tree", Placeholder("tree_trunk", 40, 60));
        tree.AddComponent<Scenery>();
        GameObject crown = Scenes.Child(tree, "Crown");
        crown.AddComponent<SpriteRenderer>().sprite = Placeholder("tree_crown", 120, 120);
        // The crown is nudged to x -10 to 10 and y 50 to 70 above the trunk and scaled 0.8 to 1.2
        // in x and y, with z left alone.
        Randomizer nudge = crown.AddComponent<Randomizer>();
        nudge.minPosition = new Vector3(-10f, 50f, 0f);
        nudge.maxPosition = new Vector3(10f, 70f, 0f);
        nudge.randomizeZ = false;
        nudge.minScale = new Vector3(0.8f, 0.8f, 1f);
        nudge.maxScale = new Vector3(1.2f, 1.2f, 1f);
        nudge.randomizeScaleZ = false;
        GameObject pier = Sprited("Pier", Placeholder("pier"));
        CIGBuilding pierBuilding = pier.AddComponent<CIGBuilding>();
        // The Pier needs level 2 and water cells.
        pierBuilding.unlockLevel = 2;
        pierBuilding.PurchasePrice = new Currencies("Cash", 500m);
        pierBuilding.requiredGridType = Water;
        return new[] { road, walkway, river, rail, roadBridge, walkwayBridge, railBridge, house, shop, tree, pier };
    }

    private static void Timings(Building building) {
        building.constructionTime = 5f;
        building.demolishTime = 3f;
        building.checkForRoad = true;
        building.constructionSound = Scenes.Clip("construct", 2f);
        building.demolishSound = Scenes.Clip("demolish", 2f);
        building.speedUpSound = Scenes.Clip("speedup", 1f);
    }

    /// <summary>A road prefab with a sprite per join (e.g. road_5 joins North and South).</summary>
    private static GameObject RoadPrefab(string name, int type) {
        GameObject prefab = Sprited(name, null);
        Road road = prefab.AddComponent<Road>();
        road.type = type;
        road.canMirror = false;
        // 16 sprites, one for each combination of the four join directions, suffixed 0 to 15.
        road.sprites = Enumerable.Range(0, 16).Select(i => Placeholder(name.ToLowerInvariant() + "_" + i)).ToArray();
        return prefab;
    }

    private static void Bridges(GameObject prefab, params object[] overTypeAndPrefab) {
        // Arguments come in (int type, GameObject prefab) pairs; integer division drops a trailing
        // odd item, and the casts fail if the order is swapped.
        Road.Bridge[] bridges = new Road.Bridge[overTypeAndPrefab.Length / 2];
        for (int i = 0; i < bridges.Length; i++) {
            bridges[i] = new Road.Bridge { overType = (int)overTypeAndPrefab[2 * i], prefab = (GameObject)overTypeAndPrefab[2 * i + 1] };
        }
        prefab.GetComponent<Road>().bridges = bridges;
    }

    /// <summary>Sea tiles behind the island, clouds drifting with the camera, birds flying across.</summary>
    private static void Visuals(GameObject island, Bounds bounds) {
        GameObject sea = Scenes.Child(island, "Sea");
        // The sea starts at the bounds' top-left corner at z 50, and the clouds at the same corner
        // at z -50.
        sea.transform.localPosition = new Vector3(bounds.min.x, bounds.max.y, 50f);
        sea.AddComponent<SpriteRenderer>().sprite = Placeholder("sea", 580, 580);
        WaterTiler waterTiler = sea.AddComponent<WaterTiler>();
        waterTiler.tilesX = 3;
        waterTiler.tilesY = 2;
        waterTiler.reverseY = true;

        GameObject clouds = Scenes.Child(island, "Clouds");
        clouds.transform.localPosition = new Vector3(bounds.min.x, bounds.max.y, -50f);
        clouds.AddComponent<SpriteRenderer>().sprite = Placeholder("clouds", 800, 200);
        clouds.AddComponent<SpriteTiler>().tilesX = 3;
        clouds.AddComponent<Parallax>().speed = new Vector2(0.5f, 0.5f);

        GameObject birds = Scenes.Child(island, "Birds");
        LinearParticles particles = birds.AddComponent<LinearParticles>();
        particles.prefabs = new[] { Sprited("Bird", Placeholder("bird", 30, 20)) };
        // The birds fly within a copy of the island bounds.
        particles.bounds = new Bounds(bounds.center, bounds.size);
        particles.initialParticleCount = 2;
        particles.minDelay = 2f;
        particles.maxDelay = 4f;
        particles.minSpeed = 60f;
        particles.maxSpeed = 100f;
        particles.direction = new Vector2(1f, 0.2f);
        particles.angleVariation = 20f;
    }

    /// <summary>The show command's lines for the island's components.</summary>
    public static void AddPrinters() {
        Show.Printers[typeof(IsometricGrid)] = c => Map((IsometricGrid)c);
        Show.Printers[typeof(GridTile)] = c => Tile((GridTile)c);
        // Building and UpgradableBuilding printers cast the same component to GridTile as well,
        // then add building state and level to the tile line.
        Show.Printers[typeof(Building)] = c => Tile((GridTile)c) + Building((Building)c);
        Show.Printers[typeof(UpgradableBuilding)] = c => Tile((GridTile)c) + Building((Building)c) + Upgrade((UpgradableBuilding)c);
        Show.Printers[typeof(Road)] = c => "type " + ((Road)c).type + " " + Tile((GridTile)c);
        Show.Printers[typeof(Vehicle)] = c => {
            Vehicle v = (Vehicle)c;
            return string.Format(CultureInfo.InvariantCulture, "road {0} at ({1:0.00},{2:0.00}) heading {3}{4}", v.RoadType, v.CurrentLocation.u, v.CurrentLocation.v, v.CurrentDirection, v.IsStuck ? " stuck" : "");
        };
        Show.Printers[typeof(SpriteRenderer)] = c => {
            SpriteRenderer r = (SpriteRenderer)c;
            // Alpha below 1 marks a preview, and green below 1 as well marks a red preview.
            return (r.sprite != null ? r.sprite.name : "no sprite") + (r.color.a < 1f ? (r.color.g < 1f ? " red preview" : " preview") : "")
                + string.Format(CultureInfo.InvariantCulture, " at ({0:0},{1:0})", r.transform.position.x, r.transform.position.y);
        };
        Show.Printers[typeof(CIGGameState)] = c => {
            CIGGameState s = (CIGGameState)c;
            // Unlike the other printers, this one formats with the current culture.
            return string.Format("balance {0}, level {1}, {2} minutes played", s.Balance, s.Level, s.TotalMinutesPlayed);
        };
        Show.Printers[typeof(AudioSource)] = c => {
            AudioSource a = (AudioSource)c;
            return (a.clip != null ? a.clip.name : "no clip") + (a.isPlaying ? " playing" : " stopped") + string.Format(CultureInfo.InvariantCulture, " volume {0:0.00}", a.volume);
        };
        Show.Printers[typeof(Camera)] = c => string.Format(CultureInfo.InvariantCulture, "at ({0:0},{1:0})", c.transform.position.x, c.transform.position.y);
    }

    private static string Tile(GridTile t) {
        return "at " + t.index + (t.mirrored ? " mirrored" : "") + (t.hidden ? " hidden" : "") + " " + t.status;
    }

    private static string Building(Building b) {
        // A time left is shown only while constructing or demolishing, to one decimal.
        string left = b.state == BuildingState.Constructing ? b.ConstructionTimeLeft.ToString("0.0", CultureInfo.InvariantCulture) + "s"
            : b.state == BuildingState.Demolishing ? b.DemolishTimeLeft.ToString("0.0", CultureInfo.InvariantCulture) + "s" : "";
        return ", " + b.state + (left.Length > 0 ? " " + left + " left" : "") + (b.checkForRoad ? (b.hasRoad ? ", road" : ", no road") : "");
    }

    private static string Upgrade(UpgradableBuilding b) {
        return ", level " + b.level + (b.IsUpgrading ? ", upgrading " + b.UpgradeTimeLeft.ToString("0.0", CultureInfo.InvariantCulture) + "s left" : "");
    }

    /// <summary>One row per v: ~ water, . land, R road, w walkway, r river, = rail, # bridge, B building.</summary>
    private static string Map(IsometricGrid grid) {
        string map = "";
        for (int v = 0; v < grid.Size.v; v++) {
            map += "\n    ";
            for (int u = 0; u < grid.Size.u; u++) {
                GridElement e = grid[u, v];
                Road road = e.Tile != null ? e.Tile.GetComponent<Road>() : null;
                // Bridge types hold two bits, so they match none of the single-type tests and
                // print '#'; an empty cell prints '~' or '.' by element type, and any other tile
                // prints 'B'.
                map += e.Tile == null ? (e.Type == Water ? '~' : '.') : road == null ? 'B'
                    : road.type == RoadType ? 'R' : road.type == WalkwayType ? 'w' : road.type == RiverType ? 'r' : road.type == RailType ? '=' : '#';
            }
        }
        return map;
    }
}
