/*
 * Drives the example island through Builder and its grid: previews, placements, moves, roads,
 * demolition and hidden flags. It also covers the systems around them: vehicles on roads and the
 * river, building timers on the game clock, upgrades, the game state's currencies and saved
 * values, linear particles, scenery placement, clicks and audio. Island resets the engine, seeds
 * UnityEngine.Random with 7, builds the main scene and caches the builder and its grid; At and
 * SpriteAt then read cells by (u, v). Tests that destroy objects run one frame before checking,
 * because Unity's Destroy takes effect at the end of a frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXBERO.Scheduling;
using LanvoRix;
using UnityEngine;
using Xunit;

/// <summary>The example's island (see IslandScene): roads, river with two bridges, House, Shop, Tree, Pier.</summary>
[Collection("Engine")]
public class IslandTests {
    /// <summary>
    /// Both are set by Island and used by the cell helpers; a test that doesn't call Island leaves
    /// them null.
    /// </summary>
    private Builder _builder;
    private IsometricGrid _grid;

    private void Island() {
        Engine.Reset();
        // A fixed seed makes the scene's random choices, such as the tree crown's offset, repeat
        // on every run.
        UnityEngine.Random.InitState(7);
        Scenes.BuildMain();
        _builder = GameObject.Find("/Island").GetComponent<Builder>();
        _grid = IsometricIsland.Current(_builder).grid;
    }

    private static GameObject Prefab(string name) {
        return BuildingManager.Instance.GetBuilding(name);
    }

    private GridTile At(int u, int v) {
        // The tile recorded at a cell, or null when the cell holds nothing.
        return _grid[u, v].Tile;
    }

    private string SpriteAt(int u, int v) {
        return At(u, v).GetComponent<SpriteRenderer>().sprite.name;
    }

    private static void GameClock(double seconds) {
        // Jumps the game clock by the given seconds, then runs one short frame so timers see the
        // jump.
        Timing.Instance.MakeTimeJump(TimeSpan.FromSeconds(seconds));
        EngineLoop.Frame(0.01f);
    }

    [Fact]
    public void BuildPreviewsAtTheNearestFreeCellMovesMirrorsAndPlaces() {
        Island();
        GridTile built = null;
        _builder.OnTileBuild += tile => built = tile;
        // Asked for (7, 3), the preview settles at (6, 3), the nearest free cell. Full green at
        // alpha 0.5 marks a placeable preview, and the grid cell stays empty until FinishBuild.
        _builder.BeginBuild(Prefab("Shop"), new GridIndex(7, 3));
        GridTile preview = _builder.currentTile;
        SpriteRenderer look = preview.GetComponent<SpriteRenderer>();
        Assert.Equal(new GridIndex(6, 3), preview.index);
        Assert.Equal(GridTile.Status.Preview, preview.status);
        Assert.Equal((1f, 0.5f), (look.color.g, look.color.a));
        Assert.Null(At(6, 3));
        // After 0.3 s of frames the camera has centred on the preview's x, to three decimal
        // places.
        Run.Seconds(0.3f);
        Assert.Equal(preview.transform.position.x, IsometricIsland.Current(_builder).islandCamera.transform.position.x, 3);

        // At (7, 3) green drops to 0, marking a cell where the preview can't be placed.
        _builder.UpdateBuild(new GridIndex(7, 3));
        Assert.Equal((0f, 0.5f), (look.color.g, look.color.a));
        // Passing true mirrors the preview, which shows as a negative x scale.
        _builder.UpdateBuild(new GridIndex(8, 3), true);
        Assert.True(preview.mirrored);
        Assert.True(preview.transform.localScale.x < 0);

        // FinishBuild returns the placed tile, raises OnTileBuild with it, records it at its cell
        // and makes it opaque.
        Assert.Same(preview, _builder.FinishBuild());
        Assert.Same(preview, built);
        Assert.Same(preview, At(8, 3));
        Assert.Equal(GridTile.Status.Created, preview.status);
        Assert.Equal(1f, look.color.a);

        _builder.BeginBuild(Prefab("Shop"), new GridIndex(8, 1));
        preview = _builder.currentTile;
        // The cancelled preview compares equal to null only after the frame in which it is
        // destroyed.
        _builder.CancelBuild();
        EngineLoop.Frame(0.01f);
        Assert.True(preview == null);
        Assert.False(_builder.isBuilding);
        Assert.Null(At(8, 1));
    }

    [Fact]
    public void BuildFollowsTheGridTypeAndForcedBuildsClearAllButScenery() {
        Island();
        // Placement follows the grid type: the Pier is refused at (1, 1) and accepted at (0, 2),
        // and a Shop is refused at (0, 3).
        Assert.False(_builder.BuildAt(Prefab("Pier"), new GridIndex(1, 1), false, false));
        Assert.True(_builder.BuildAt(Prefab("Pier"), new GridIndex(0, 2), false, false));
        Assert.False(_builder.BuildAt(Prefab("Shop"), new GridIndex(0, 3), false, false));

        // The last argument forces the build. The Shop clears what is in its way at (7, 3) and the
        // road at (7, 2) becomes road_8, but at (2, 8) the Tree is scenery, so it stays and the
        // build fails.
        Assert.True(_builder.BuildAt(Prefab("Shop"), new GridIndex(7, 3), false, true));
        Assert.Equal("Shop", At(7, 3).name);
        Assert.Equal("road_8", SpriteAt(7, 2));
        Assert.False(_builder.BuildAt(Prefab("Shop"), new GridIndex(2, 8), false, true));
        Assert.Equal("Tree", At(2, 8).name);
    }

    [Fact]
    public void MoveLiftsABuildingPlacesItAndPutsItBackWhenThePlaceFails() {
        Island();
        // (6, 4) holds the scene's Shop. BeginMove takes it off the grid, so the cell reads null
        // until the move ends.
        GridTile shop = At(6, 4);
        _builder.BeginMove(shop.gameObject);
        Assert.Equal(GridTile.Status.Moving, shop.status);
        Assert.Null(At(6, 4));
        _builder.UpdateBuild(new GridIndex(8, 3));
        Assert.Same(shop, _builder.FinishBuild());
        Assert.Same(shop, At(8, 3));
        Assert.Null(At(6, 4));

        // The second move targets (7, 3), where FinishBuild returns null; the shop goes back to
        // (8, 3) with status Created.
        _builder.BeginMove(shop.gameObject);
        _builder.UpdateBuild(new GridIndex(7, 3));
        Assert.Null(_builder.FinishBuild());
        EngineLoop.Frame(0.01f);
        Assert.Same(shop, At(8, 3));
        Assert.Equal(GridTile.Status.Created, shop.status);
        Assert.False(_builder.isBuilding);
    }

    [Fact]
    public void RoadsJoinNeighboursBridgeOtherRoadTypesAndCancelRestoresWhatWasCrossed() {
        Island();
        _builder.BuildAt(Prefab("Shop"), new GridIndex(1, 1), false, false);
        Building shop = (Building)At(1, 1);
        GridTile river = At(3, 7);
        Assert.False(shop.hasRoad);

        // Two identical passes: the first is cancelled to check what gets restored, and the second
        // is kept and finished.
        for (int pass = 0; pass < 2; pass++) {
            _builder.BeginRoad(Prefab("Road"));
            _builder.UpdateRoad(new GridIndex(1, 3));
            _builder.UpdateRoad(new GridIndex(1, 2));
            // The road at (3, 7) takes type 5. The river tile there is deactivated while the road
            // is pending, not destroyed.
            _builder.UpdateRoad(new GridIndex(3, 7));
            Assert.True(shop.hasRoad);
            Assert.Equal("road_13", SpriteAt(2, 3));
            Assert.Equal("road_6", SpriteAt(1, 2));
            Assert.Equal(5, ((Road)At(3, 7)).type);
            Assert.False(river.gameObject.activeSelf);
            if (pass == 0) {
                // Cancel removes the new road, gives (2, 3) back road_5, and reactivates the very
                // same river object with its sprite.
                _builder.CancelRoad();
                EngineLoop.Frame(0.01f);
                Assert.Null(At(1, 2));
                Assert.False(shop.hasRoad);
                Assert.Equal("road_5", SpriteAt(2, 3));
                Assert.Same(river, At(3, 7));
                Assert.True(river.gameObject.activeSelf);
                Assert.Equal("river_10", SpriteAt(3, 7));
            }
        }
        _builder.FinishRoad();
        EngineLoop.Frame(0.01f);
        // Once the road is finished, the deactivated river is destroyed and a RoadBridge takes the
        // cell.
        Assert.True(river == null);
        Assert.Equal("RoadBridge", At(3, 7).name);
        Assert.False(_builder.isBuildingRoad);
    }

    [Fact]
    public void DestroyTileUpdatesNeighboursAndHiddenFlagsCoverTilesAndRoadsApart() {
        Island();
        _builder.BuildAt(Prefab("Shop"), new GridIndex(1, 3), false, false);
        Building shop = (Building)At(1, 3);
        var destroyed = new List<GridTile.Status>();
        // The handler receives the status the tile had before it was destroyed.
        _builder.OnTileDestroyed += (tile, prior) => destroyed.Add(prior);
        Assert.True(shop.hasRoad);

        // Removing the road at (2, 3) takes away the shop's road and reshapes the neighbouring
        // road sprites.
        _builder.DestroyTile(At(2, 3));
        Assert.Null(At(2, 3));
        Assert.False(shop.hasRoad);
        Assert.Equal("road_2", SpriteAt(2, 2));
        Assert.Equal("road_4", SpriteAt(2, 4));
        Assert.Equal(new[] { GridTile.Status.Created }, destroyed);

        // tilesHidden hides building sprites but leaves roads alone. roadsHidden covers roads
        // separately, and a tile built while hiding is on starts hidden.
        _builder.tilesHidden = true;
        Assert.False(At(4, 4).GetComponent<SpriteRenderer>().enabled);
        Assert.True(At(2, 2).GetComponent<SpriteRenderer>().enabled);
        _builder.roadsHidden = true;
        Assert.False(At(2, 2).GetComponent<SpriteRenderer>().enabled);
        _builder.BuildAt(Prefab("Shop"), new GridIndex(8, 3), false, false);
        Assert.True(At(8, 3).hidden);
        _builder.tilesHidden = false;
        Assert.True(At(4, 4).GetComponent<SpriteRenderer>().enabled);
        // Turning tiles back on leaves roads hidden, because roadsHidden is still set.
        Assert.True(At(2, 2).hidden);
    }

    [Fact]
    public void CarsDriveCentreToCentreOnTheirRoadsWithoutTurningBackAndGoWhenStuck() {
        Island();
        // Runs two seconds of frames before picking a car of the island's road type.
        Run.Seconds(2);
        Vehicle car = _grid.GetComponentsInChildren<Vehicle>().First(v => v.RoadType == IslandScene.RoadType);
        var cells = new List<GridIndex> { car.CurrentLocationIndex };
        for (int frame = 0; frame < 300; frame++) {
            EngineLoop.Frame(1f / 30f);
            GridPoint at = car.CurrentLocation;
            // A value of u or v whose fraction is 0.5 puts the car on a cell's centre line on that
            // axis, so it moves only along centres.
            Assert.True(Math.Abs(at.u % 1 - 0.5f) < 1e-3 || Math.Abs(at.v % 1 - 0.5f) < 1e-3);
            if (!car.CurrentLocationIndex.Equals(cells.Last())) cells.Add(car.CurrentLocationIndex);
        }
        Assert.True(cells.Count > 6);
        for (int i = 1; i < cells.Count; i++) {
            // Consecutive cells differ by one step in u or v, each lies on a road of that type,
            // and no cell equals the one two steps back, so here the car never turns straight
            // back.
            Assert.Equal(1, Math.Abs(cells[i].u - cells[i - 1].u) + Math.Abs(cells[i].v - cells[i - 1].v));
            Assert.True(Road.RoadExists(_grid, cells[i], IslandScene.RoadType, false));
            if (i > 1) Assert.NotEqual(cells[i - 2], cells[i]);
        }

        // The roads under and around the car go without notice.
        for (int d = -1; d < 4; d++) {
            // d = -1 stands for the car's own cell; 0 to 3 are cast to Direction for its
            // neighbours.
            GridIndex cell = d < 0 ? car.CurrentLocationIndex : _grid.GetNeighbourGridIndexInDirection((Direction)d, car.CurrentLocationIndex);
            if (At(cell.u, cell.v) != null && At(cell.u, cell.v).GetComponent<Road>() != null) _grid.RemoveAtIndex(cell, new GridSize(1, 1), true);
        }
        EngineLoop.Frame(1f / 30f);
        // With no road left under or around it, the car is gone after one frame.
        Assert.True(car == null);
    }

    [Fact]
    public void BoatsHideUnderBridges() {
        Island();
        // A boat placed on the river at (5, 7) starts hidden. It runs until u leaves 5.5 ± 1.6 or
        // 300 frames pass, and by then it shows again, still on row v = 7.
        Vehicle boat = UnityEngine.Object.Instantiate(IslandVehicle("Boat"), _grid.transform).GetComponent<Vehicle>();
        boat.SpawnAt(new GridIndex(5, 7), IslandScene.RiverType);
        EngineLoop.Frame(1f / 30f);
        SpriteRenderer look = boat.GetComponent<SpriteRenderer>();
        Assert.False(look.enabled);
        for (int frame = 0; frame < 300 && Math.Abs(boat.CurrentLocation.u - 5.5f) < 1.6f; frame++) EngineLoop.Frame(1f / 30f);
        Assert.True(look.enabled);
        Assert.Equal(7, boat.CurrentLocationIndex.v);
    }

    private static GameObject IslandVehicle(string name) {
        VehicleManager manager = GameObject.Find("/Island/Vehicles").GetComponent<VehicleManager>();
        // The first prefab with that name across all vehicle sets; First throws if there is none.
        return manager.vehicleSets.SelectMany(s => s.prefabs).First(p => p.name == name);
    }

    [Fact]
    public void BuildingsConstructDemolishAndUpgradeOnTheGameClock() {
        Island();
        Building house = (Building)At(4, 4);
        UpgradableBuilding shop = (UpgradableBuilding)At(6, 4);
        Assert.Equal(BuildingState.Constructing, house.state);
        // The house starts out constructing with 4 to 5 s left, so a 6 s clock jump finishes it.
        Assert.InRange(house.ConstructionTimeLeft, 4.0, 5.0);
        GameClock(6);
        Assert.Equal(BuildingState.Normal, house.state);

        Assert.True(shop.StartUpgrade());
        Assert.True(shop.IsUpgrading);
        house.StartDemolishing();
        Assert.Equal(BuildingState.Demolishing, house.state);
        // One 6 s jump completes both the shop's upgrade to level 2 and the house's demolition,
        // leaving (4, 4) and (3, 3) empty.
        GameClock(6);
        Assert.Equal(2, shop.level);
        Assert.False(shop.IsUpgrading);
        Assert.True(house == null);
        Assert.Null(At(4, 4));
        Assert.Null(At(3, 3));
    }

    [Fact]
    public void UpgradesAreRefusedWithAReasonUntilFinishedAndAtTheTopLevel() {
        Island();
        UpgradableBuilding shop = (UpgradableBuilding)At(6, 4);
        string title;
        // While still under construction, the upgrade is refused and a reason is given.
        Assert.False(shop.StartUpgrade());
        Assert.NotNull(shop.ReasonWhyCantUpgrade(out title));
        shop.FinishConstruction();
        // For each level: no reason is given, the first start succeeds, a second start during the
        // upgrade is refused, and FinishUpgrade raises the level. After level 3 the top-level
        // reason appears.
        for (int level = 2; level <= 3; level++) {
            Assert.Null(shop.ReasonWhyCantUpgrade(out title));
            Assert.True(shop.StartUpgrade());
            Assert.False(shop.StartUpgrade());
            shop.FinishUpgrade();
            Assert.Equal(level, shop.level);
        }
        Assert.False(shop.StartUpgrade());
        Assert.Equal("The building is at its highest level.", shop.ReasonWhyCantUpgrade(out title));
    }

    [Fact]
    public void GameStateSpendsGivesEarnsCountsLevelAndMinutesAndKeepsThemInStorage() {
        Island();
        CIGGameState state = CIGGameState.Instance;
        var changed = new List<string>();
        state.ValueChangedEvent += (key, oldValue, newValue) => changed.Add(key);
        var results = new List<bool>();
        // Spending 1000 Cash succeeds, while 100 Cash plus 50 Gold fails and its callback gets
        // false, so results reads true, then false.
        Assert.True(state.SpendCurrencies(new Currencies("Cash", 1000m), false, CIGEnums.CurrenciesSpentReason.Speedup, (ok, spent) => results.Add(ok)));
        Assert.False(state.SpendCurrencies(new Currencies("Cash", 100m, "Gold", 50m), true, CIGEnums.CurrenciesSpentReason.Speedup, (ok, spent) => results.Add(ok && spent != null)));
        Assert.Equal(new[] { true, false }, results);
        state.GiveCurrencies(new Currencies("Gold", 5m));
        state.EarnCurrencies(new Currencies("Cash", 100m));
        // With 1000 Cash spent and 100 earned, reaching 4100 means Cash started at 5000.
        Assert.Equal(new Currencies("Cash", 4100m, "Gold", 25m), state.Balance);
        state.SetValue(CIGGameState.LevelKey, 3);
        // Two 31 s frames make 62 s of play, which counts as one whole minute.
        EngineLoop.Frame(31f);
        EngineLoop.Frame(31f);
        Assert.Equal(1L, state.TotalMinutesPlayed);
        Assert.Contains(CIGGameState.LevelKey, changed);

        // Pausing first lets the game save before Restart drops memory, so balance, level and
        // minutes are read back from storage.
        EngineLoop.Pause(true);
        Engine.Restart();
        Scenes.BuildMain();
        state = CIGGameState.Instance;
        Assert.Equal(new Currencies("Cash", 4100m, "Gold", 25m), state.Balance);
        Assert.Equal(3, state.Level);
        Assert.Equal(1L, state.TotalMinutesPlayed);
    }

    [Fact]
    public void LinearParticlesSpawnAfterDelaysOrReuseParticlesThatLeave() {
        Island();
        // For each method, a flock turned 180° about z at speed 200 runs 1.2 s: Reuse holds its 2
        // initial birds and Delayed has one. After another second the child count is unchanged,
        // every bird is within x ±80, and the first bird survives only under Reuse.
        foreach (var method in new[] { LinearParticles.SpawnMethod.Delayed, LinearParticles.SpawnMethod.Reuse }) {
            GameObject flock = Scenes.Inactive("Flock", GameObject.Find("/Island"));
            LinearParticles particles = flock.AddComponent<LinearParticles>();
            particles.prefabs = GameObject.Find("/Island/Birds").GetComponent<LinearParticles>().prefabs;
            particles.bounds = new Bounds(Vector3.zero, new Vector3(100f, 100f, 0f));
            particles.spawnMethod = method;
            particles.initialParticleCount = method == LinearParticles.SpawnMethod.Reuse ? 2 : 0;
            particles.minSpeed = particles.maxSpeed = 200f;
            // The rotation is set while the flock is inactive, before the component first runs.
            Scenes.Set(flock.transform, "_localRotation", Quaternion.AngleAxis(180f, new Vector3(0f, 0f, 1f)));
            flock.SetActive(true);
            Run.Seconds(1.2f);
            Transform[] birds = flock.GetComponentsInChildren<Transform>().Skip(1).ToArray();
            Assert.Equal(method == LinearParticles.SpawnMethod.Reuse ? 2 : 1, birds.Length);
            Run.Seconds(1f);
            Assert.Equal(birds.Length, flock.transform.childCount);
            foreach (Transform bird in flock.GetComponentsInChildren<Transform>().Skip(1)) {
                Assert.InRange(bird.localPosition.x, -80f, 80f);
            }
            Assert.Equal(method == LinearParticles.SpawnMethod.Reuse, birds[0] != null);
            UnityEngine.Object.Destroy(flock);
        }

        // Without a delay one comes each frame, and an empty prefab entry makes none.
        foreach (var method in new[] { LinearParticles.SpawnMethod.Delayed, LinearParticles.SpawnMethod.Reuse }) {
            GameObject gappy = Scenes.Inactive("Gappy", GameObject.Find("/Island"));
            LinearParticles every = gappy.AddComponent<LinearParticles>();
            // The null entry comes first and Cycle alternates between the entries, so every other
            // pick has no prefab.
            every.prefabs = new[] { null, GameObject.Find("/Island/Birds").GetComponent<LinearParticles>().prefabs[0] };
            every.prefabChoice = LinearParticles.PrefabChoice.Cycle;
            every.spawnMethod = method;
            every.bounds = new Bounds(Vector3.zero, new Vector3(100f, 100f, 0f));
            every.initialParticleCount = 2;
            every.minDelay = every.maxDelay = 0f;
            gappy.SetActive(true);
            Run.Frames(2);
            // After two frames with zero delay, Delayed holds 2 birds and Reuse holds 1.
            Assert.Equal(method == LinearParticles.SpawnMethod.Reuse ? 1 : 2, gappy.transform.childCount);
        }
    }

    [Fact]
    public void AMirroredOblongTileIsClampedAndJudgedByItsTurnedFootprint() {
        Island();
        // Makes the Shop 3 by 1. Mirrored, a request at (0, 0) clamps the preview to (0, 2), and
        // at (1, 3) the turned footprint fits.
        Prefab("Shop").GetComponent<GridTile>().size = new GridSize(3, 1);
        _builder.BeginBuild(Prefab("Shop"), new GridIndex(1, 3), true);
        _builder.UpdateBuild(new GridIndex(0, 0), true);
        Assert.Equal(new GridIndex(0, 2), _builder.currentTile.index);
        _builder.UpdateBuild(new GridIndex(1, 3), true);
        Assert.True(_builder.CanBuild());
    }

    [Fact]
    public void ParallaxRandomizerAndTilersPlaceTheScenery() {
        Island();
        EngineLoop.Frame(0.01f);
        Transform clouds = GameObject.Find("/Island/Clouds").transform, camera = GameObject.Find("/Island/Camera").transform;
        float x = clouds.position.x;
        camera.position += new Vector3(100f, 0f, 0f);
        EngineLoop.Frame(0.01f);
        // Moving the camera 100 moves the clouds 50, a parallax factor of one half.
        Assert.Equal(x + 50f, clouds.position.x, 3);

        Vector3 crown = GameObject.Find("/Island/Grid/Tree/Crown").transform.localPosition;
        // The tree's crown was placed within ±10 in x and 50 to 70 in y.
        Assert.InRange(crown.x, -10f, 10f);
        Assert.InRange(crown.y, 50f, 70f);

        Assert.Equal(2, clouds.childCount);
        // The tiled cloud copy (2, 0) sits 1600 to the right of the clouds' own position.
        Assert.Equal(clouds.position.x + 1600f, GameObject.Find("/Island/Clouds/Clouds (2, 0)").transform.position.x, 3);
        Transform sea = GameObject.Find("/Island/Sea").transform;
        // Tiled copies are named by column and row, the sea leaves out (0, 0), and no copy carries
        // any script.
        Assert.Equal(new[] { "Sea (1, 0)", "Sea (0, 1)", "Sea (1, 1)", "Sea (2, 1)" }, Enumerable.Range(0, sea.childCount).Select(i => sea.GetChild(i).name));
        foreach (Transform tile in clouds.GetComponentsInChildren<Transform>().Concat(sea.GetComponentsInChildren<Transform>())) {
            if (tile != clouds && tile != sea) Assert.Empty(tile.GetComponents<MonoBehaviour>());
        }
    }

    [Fact]
    public void ClickableDropsTapsWhileSwitchedOff() {
        Engine.Reset();
        GameObject house = new GameObject("House");
        Clickable clickable = Clickable.Instance(house);
        // Instance returns the same component whether given the object or its transform.
        Assert.Same(clickable, Clickable.Instance(house.transform));
        int clicks = 0;
        clickable.OnClickEvent += target => clicks++;
        house.SendMessage("OnClick", house);
        // While clicking is switched off the second click is dropped; the first and third count.
        Clickable.SetClickable(false);
        house.SendMessage("OnClick", house);
        Clickable.SetClickable(true);
        house.SendMessage("OnClick", house);
        Assert.Equal(2, clicks);
    }

    [Fact]
    public void AudioManagerSwitchesMusicAndSoundsMutesAndFades() {
        Island();
        CIGAudioManager audio = CIGAudioManager.Instance;
        AudioSource music = audio.GetComponent<AudioSource>();
        Building house = (Building)At(4, 4);
        audio.PlayConstruct(house);
        // Music and sound aren't enabled yet, so no one-shot audio object is made.
        Assert.Null(GameObject.Find("One shot audio"));

        audio.EnableMusic(true);
        audio.EnableSFX(true);
        Assert.True(music.isPlaying);
        audio.Mute();
        Assert.False(music.isPlaying);
        // While muted, the demolish sound is skipped. After Unmute it plays as a "One shot audio"
        // object that is gone within 2.1 s.
        audio.PlayDemolish(house);
        Assert.Null(GameObject.Find("One shot audio"));
        audio.Unmute();
        Assert.True(music.isPlaying);
        audio.PlayDemolish(house);
        Assert.NotNull(GameObject.Find("One shot audio"));
        Run.Seconds(2.1f);
        Assert.Null(GameObject.Find("One shot audio"));

        // Volume is between 0.01 and 0.99 after 0.1 s, and 0 with the source stopped by 0.6 s;
        // FadeIn with the same 2 brings it back to 1 and playing in 0.6 s.
        audio.FadeOut(music, 2f);
        Run.Seconds(0.1f);
        Assert.InRange(music.volume, 0.01f, 0.99f);
        Run.Seconds(0.5f);
        Assert.Equal(0f, music.volume);
        Assert.False(music.isPlaying);
        audio.FadeIn(music, 2f);
        Run.Seconds(0.6f);
        Assert.Equal(1f, music.volume);
        Assert.True(music.isPlaying);
    }

    [Fact]
    public void FootprintsPastTheLowEdgeAreRefusedAndThePreviewIsClamped() {
        Island();
        // A House at (0, 3) would reach past the low edge, so even a forced build is refused. A
        // preview dragged to (0, 0) clamps to (1, 1) with green 0, and FinishBuild places nothing.
        Assert.False(_builder.BuildAt(Prefab("House"), new GridIndex(0, 3), false, true));
        Assert.Null(At(0, 3));
        _builder.BeginBuild(Prefab("House"), new GridIndex(8, 1));
        _builder.UpdateBuild(new GridIndex(0, 0));
        Assert.Equal(new GridIndex(1, 1), _builder.currentTile.index);
        Assert.Equal(0f, _builder.currentTile.GetComponent<SpriteRenderer>().color.g);
        Assert.Null(_builder.FinishBuild());
        Assert.Null(At(1, 1));
    }

    [Fact]
    public void RoadsLeaveBuildingsTheSameRoadTypeAndTheWrongGroundAlone() {
        Island();
        GridTile house = At(4, 4), road = At(2, 2);
        // The road is drawn over the house, over an existing road of the same type, and onto cells
        // where it can't go; after FinishRoad each of them is as it was.
        _builder.BeginRoad(Prefab("Road"));
        _builder.UpdateRoad(new GridIndex(4, 4));
        _builder.UpdateRoad(new GridIndex(2, 2));
        _builder.UpdateRoad(new GridIndex(0, 3));
        _builder.UpdateRoad(new GridIndex(12, 3));
        _builder.FinishRoad();
        EngineLoop.Frame(0.01f);
        Assert.Same(house, At(4, 4));
        Assert.Same(road, At(2, 2));
        Assert.Null(At(0, 3));
    }

    [Fact]
    public void VehiclesTurnBackAtDeadEndsAndAreStuckWithoutAWay() {
        Island();
        // Two separate road pieces: (10, 1) to (10, 2), and a lone cell at (10, 5).
        IslandScene.Road(_builder, "Road", 10, 1, 10, 2);
        IslandScene.Road(_builder, "Road", 10, 5, 10, 5);
        Vehicle car = UnityEngine.Object.Instantiate(IslandVehicle("Car"), _grid.transform).GetComponent<Vehicle>();
        car.SpawnAt(new GridIndex(10, 1), IslandScene.RoadType);
        // Spawned at (10, 1), the car heads south; within 1.5 s it has turned north. On the lone
        // cell it has no way to go, so it is stuck.
        Assert.Equal(Direction.South, car.CurrentDirection);
        Run.Seconds(1.5f);
        Assert.Equal(Direction.North, car.CurrentDirection);
        Assert.False(car.IsStuck);
        car.SpawnAt(new GridIndex(10, 5), IslandScene.RoadType);
        Assert.True(car.IsStuck);
    }
}
