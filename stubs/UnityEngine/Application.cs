// Stand-in for the Unity engine: Application paths, PlayerPrefs (a file), Resources and TextAsset, JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine {
    public static class Application {
        private static string _persistentDataPath = Path.Combine(Path.GetTempPath(), "Island", "Persistent");
        private static string _temporaryCachePath = Path.Combine(Path.GetTempPath(), "Island", "Cache");

        /// <summary>Settable (tests use a fresh folder); the folder exists whenever it is read.</summary>
        public static string persistentDataPath {
            get { Directory.CreateDirectory(_persistentDataPath); return _persistentDataPath; }
            // Unity's persistentDataPath and temporaryCachePath are read-only; here both can be
            // set, and a new persistentDataPath makes PlayerPrefs reload from that folder's file.
            set { _persistentDataPath = value; }
        }

        public static string temporaryCachePath {
            get { Directory.CreateDirectory(_temporaryCachePath); return _temporaryCachePath; }
            set { _temporaryCachePath = value; }
        }

        public static bool isPlaying {
            // Fixed at true, whereas in the Unity editor this is false outside play mode.
            get { return true; }
        }

        /// <summary>Kept only: the host's loop paces the frames.</summary>
        public static int targetFrameRate = -1;

        /// <summary>The device opens the address in its browser; here it is logged.</summary>
        public static void OpenURL(string url) {
            Debug.Log("OpenURL " + url);
        }
    }

    /// <summary>Kept in memory, read from and written (Save) to PlayerPrefs.json in persistentDataPath.</summary>
    public static class PlayerPrefs {
        private static Dictionary<string, string> _values;
        private static string _file;

        private static Dictionary<string, string> Values {
            get {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (_values == null || file != _file) {
                    _file = file;
                    _values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
                }
                return _values;
            }
        }

        public static bool HasKey(string key) {
            return Values.ContainsKey(key);
        }

        public static string GetString(string key, string defaultValue = "") {
            string value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value) {
            Values[key] = value;
        }

        public static void Save() {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonSerializer.Serialize(Values));
        }

        internal static void Forget() {
            _values = null;
        }
    }

    public class TextAsset : Object {
        private readonly byte[] _bytes;

        internal TextAsset(byte[] bytes) {
            _bytes = bytes;
        }

        public byte[] bytes {
            get { return _bytes; }
        }

        public string text {
            get { return new UTF8Encoding(false).GetString(_bytes).TrimStart('\uFEFF'); }
        }
    }

    /// <summary>Loads the files under Resources/ next to the running program (src/Resources is copied there).</summary>
    public static class Resources {
        public static Object Load(string path) {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(path);
            foreach (string file in Directory.GetFiles(dir)) {
                // Any matching file becomes a TextAsset whatever its kind, whereas Unity loads
                // images, prefabs and other assets as their own types.
                if (Path.GetFileNameWithoutExtension(file) == name) return new TextAsset(File.ReadAllBytes(file)) { name = name };
            }
            return null;
        }
    }

    public static class JsonUtility {
        /// <summary>
        /// Unity's JsonUtility fills public and [SerializeField] fields but no properties; this
        /// fills public properties too and leaves private [SerializeField] fields unset.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) {
            return JsonSerializer.Deserialize<T>(json, Options);
        }
    }
}
