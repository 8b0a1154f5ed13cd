// Stand-in for NGUI's Localization: the game's strings, read once from the Resources text asset
// "Localization" (lines "key = text", "\n" for a line break). A missing key gives the key back.
using System.Collections.Generic;
using UnityEngine;

public static class Localization {
    private static Dictionary<string, string> _strings;

    public static string Get(string key, bool warnIfMissing = true) {
        if (_strings == null) Load();
        string text;
        if (key != null && _strings.TryGetValue(key, out text)) return text;
        if (warnIfMissing) Debug.LogWarning("Localization key not found: '" + key + "'");
        return key;
    }

    public static string Format(string key, params object[] parameters) {
        return string.Format(Get(key), parameters);
    }

    private static void Load() {
        _strings = new Dictionary<string, string>();
        TextAsset asset = Resources.Load("Localization") as TextAsset;
        if (asset == null) return;
        foreach (string line in asset.text.Split('\n')) {
            int eq = line.IndexOf('=');
            if (eq > 0 && !line.StartsWith("#")) _strings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
        }
    }
}
