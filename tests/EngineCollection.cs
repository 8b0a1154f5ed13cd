using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Tests that touch the engine stand-in's scene, time or files run one at a time in this collection.</summary>
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection {
}

public static class Engine {
    // WWWCache reads temporaryCachePath once per process, so it stays one folder for the whole run.
    private static readonly string RunFolder = Path.Combine(Path.GetTempPath(), "IslandTests", Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Call at a test's start: an empty scene, time at 0, nothing pending, and a fresh empty
    /// Application.persistentDataPath (returned).
    /// </summary>
    public static string Reset() {
        EngineLoop.Reset();
        Application.temporaryCachePath = Path.Combine(RunFolder, "cache");
        DropGameState();
        Application.persistentDataPath = Path.Combine(RunFolder, Guid.NewGuid().ToString("N"));
        return Application.persistentDataPath;
    }

    /// <summary>
    /// As if the player quit and started again: the scene is torn down and the game's in-memory storage and
    /// caches are dropped, so what was saved is read back from the same folders.
    /// </summary>
    public static void Restart() {
        PlayerPrefs.Save();
        EngineLoop.Reset();
        DropGameState();
    }

    private static void DropGameState() {
        ClearStatic(typeof(IXBERO.Storage.Storage), "_storages");
        ClearStatic(typeof(IXBERO.Storage.Web.WWWCache), "_caches");
    }

    private static void ClearStatic(Type type, string field) {
        ((System.Collections.IDictionary)type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
    }
}
