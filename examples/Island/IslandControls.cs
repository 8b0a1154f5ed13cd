// The host's input for the island (what the game's touch input and build menus would do), for `send /Island ...`.
// Builder's own methods without arguments are sent directly: FinishBuild, CancelBuild, FinishRoad, CancelRoad.
using System;
using LanvoRix;
using UnityEngine;

public class IslandControls : MonoBehaviour {
    private Builder Builder { get { return GetComponent<Builder>(); } }

    private static GridIndex Cell(string uv) {
        string[] parts = uv.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        return new GridIndex(int.Parse(parts[0]), int.Parse(parts[1]));
    }

    private GridTile TileAt(string uv) {
        return IsometricIsland.Current(this).grid[Cell(uv)].Tile;
    }

    /// <summary>Build NAME: starts placing the named building or road prefab's building.</summary>
    private void Build(string name) {
        Builder.BeginBuild(BuildingManager.Instance.GetBuilding(name));
    }

    /// <summary>Place U,V: moves the preview.</summary>
    private void Place(string uv) {
        Builder.UpdateBuild(Cell(uv));
    }

    private void Mirror() {
        if (Builder.isBuilding) Builder.UpdateBuild(!Builder.currentTile.mirrored);
    }

    /// <summary>Move U,V: lifts the tile at that cell.</summary>
    private void Move(string uv) {
        GridTile tile = TileAt(uv);
        if (tile != null) Builder.BeginMove(tile.gameObject);
    }

    /// <summary>Road NAME, then RoadAt U,V per cell dragged over, then FinishRoad or CancelRoad.</summary>
    private void Road(string name) {
        Builder.BeginRoad(BuildingManager.Instance.GetBuilding(name));
    }

    private void RoadAt(string uv) {
        Builder.UpdateRoad(Cell(uv));
    }

    /// <summary>Remove U,V: takes the tile at that cell away at once.</summary>
    private void Remove(string uv) {
        Builder.DestroyTile(TileAt(uv));
    }

    private void HideTiles(string on) {
        Builder.tilesHidden = on == "on";
    }

    private void HideRoads(string on) {
        Builder.roadsHidden = on == "on";
    }

    private void Music(string on) {
        CIGAudioManager.Instance.EnableMusic(on == "on");
    }

    private void Sounds(string on) {
        CIGSettings.Instance.SoundEffectsEnabled = on == "on";
    }
}
