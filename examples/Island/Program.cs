// The example host: builds the main scene and drives the engine stand-in's frame loop from commands on standard
// input, one a line (see README.md). Frames are 1/30 s, paced in real time as the game's clocks follow the device's.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program {
    public const float FrameTime = 1f / 30f;

    internal static readonly Stopwatch Clock = Stopwatch.StartNew();
    private static double _frameClock;

    /// <summary>
    /// The commands by first word; each gets the rest of the line. Areas add or replace theirs here
    /// (e.g. Program.Commands["type"] once the UIInput stand-in exists).
    /// </summary>
    public static readonly Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>> {
        { "frames", a => Frames(int.Parse(a, CultureInfo.InvariantCulture)) },
        { "wait", a => Wait(float.Parse(a, CultureInfo.InvariantCulture)) },
        { "send", Send },
        { "show", Show.Print },
        { "type", a => Console.WriteLine("type: there is no text input in the scene yet") },
        { "open", a => Console.WriteLine("open: there are no screens to open yet") },
    };

    public static void Main() {
        Scenes.Register();
        StoreScene.StartHost();
        DeviceScene.StartHost();
        UnityEngine.SceneManagement.SceneManager.LoadScene("LoadingScreen");
        string line;
        while ((line = Console.ReadLine()) != null) {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            string[] words = line.Split(new[] { ' ' }, 2);
            if (words[0] == "quit") break;
            Action<string> command;
            if (!Commands.TryGetValue(words[0], out command)) {
                Console.WriteLine("Unknown command: " + words[0]);
                continue;
            }
            try {
                command(words.Length > 1 ? words[1].Trim() : "");
            } catch (Exception e) {
                Console.WriteLine("Failed: " + e.Message);
            }
        }
        // The player leaves as on a device: the app pauses, then Unity writes PlayerPrefs and tears the scene down.
        EngineLoop.Pause(true);
        PlayerPrefs.Save();
        EngineLoop.Reset();
    }

    public static void Frames(int count) {
        for (int i = 0; i < count; i++) {
            _frameClock += FrameTime;
            int ahead = (int)((_frameClock - Clock.Elapsed.TotalSeconds) * 1000);
            if (ahead > 0) Thread.Sleep(ahead);
            EngineLoop.Frame(FrameTime);
        }
    }

    /// <summary>Runs frames until seconds of game time (Time.time) have passed.</summary>
    public static void Wait(float seconds) {
        float end = Time.time + seconds;
        while (Time.time < end && Time.timeScale > 0f) Frames(1);
    }

    /// <summary>PATH METHOD [ARG]: GameObject.Find(PATH).SendMessage(METHOD, ARG), as NGUI delivers a click.</summary>
    private static void Send(string args) {
        string[] words = args.Split(new[] { ' ' }, 3);
        GameObject go = GameObject.Find(words[0]);
        if (go == null) Console.WriteLine("No active object " + words[0]);
        else go.SendMessage(words[1], words.Length > 2 ? words[2] : null);
    }
}
