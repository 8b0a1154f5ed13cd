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

/// <summary>Steps the tests share: a player restart, frames, frames until something is done, a label's text.</summary>
internal static class Run {
    /// <summary>Pauses the app (the game saves), quits, and loads the main scene again from the same folders.</summary>
    public static void Restart() {
        EngineLoop.Pause(true);
        Engine.Restart();
        Scenes.BuildMain();
    }

    /// <summary>Short frames until done() (server replies and downloads arrive on other threads), failing after 10 s.</summary>
    public static void Until(Func<bool> done, float deltaTime = 1f / 30f) {
        DateTime end = DateTime.UtcNow.AddSeconds(10);
        while (!done()) {
            Assert.True(DateTime.UtcNow < end, "timed out");
            System.Threading.Thread.Sleep(5);
            EngineLoop.Frame(deltaTime);
        }
    }

    public static void Frames(int count, float deltaTime = 0.25f) {
        for (int i = 0; i < count; i++) EngineLoop.Frame(deltaTime);
    }

    /// <summary>Frames of 1/30 s for the given game time.</summary>
    public static void Seconds(float seconds) {
        for (float t = 0; t < seconds; t += 1f / 30f) EngineLoop.Frame(1f / 30f);
    }

    public static string Text(string path) {
        return GameObject.Find(path).GetComponent<UILabel>().text;
    }

    public static State Current {
        get { return PopupManager.Instance.Fsm.CurrentState; }
    }

    /// <summary>Runs the action with what the game logs (Debug.Log, the sounds played) kept; returns the log.</summary>
    public static string Logged(Action<StringWriter> action) {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try {
            action(log);
        } finally {
            Console.SetOut(console);
        }
        return log.ToString();
    }
}
