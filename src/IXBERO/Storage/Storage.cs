/*
 * Keeps a tree of values in one JSON file per lifecycle and caches one Storage per lifecycle in a
 * static dictionary. The first Get builds a persistent object whose pause handler calls SaveAll.
 * Construction loads the file into Root, or starts empty when the file is missing or unreadable.
 * Write tags each value with its kind, and Read uses those tags to rebuild the same types.
 * SaveDictionary writes a temporary file and then moves it over the real one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using IXBERO.Core.Utilities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace IXBERO.Storage {
    /// <summary>
    /// How long stored values live: Game values belong to the player's game and are kept on the device.
    /// </summary>
    public enum StorageLifecycle {
        Game
    }

    /// <summary>
    /// A tree of values kept in one file per lifecycle under Application.persistentDataPath. Values keep
    /// their type across a save and a load: strings, bools, numbers, nested dictionaries, IStorable
    /// objects and arrays of them.
    /// </summary>
    public class Storage {
        private static readonly Dictionary<StorageLifecycle, Storage> _storages = new Dictionary<StorageLifecycle, Storage>();

        private readonly string _path;

        public Dictionary<string, object> Root { get; private set; }

        private Storage(string path) {
            _path = path;
            Root = LoadDictionary(path) ?? new Dictionary<string, object>();
        }

        public static Storage Get(StorageLifecycle lifecycle) {
            Storage storage;
            if (!_storages.TryGetValue(lifecycle, out storage)) {
                // An empty cache means this is the first Get ever, so the pause saver is created
                // exactly once.
                if (_storages.Count == 0) {
                    // Everything is written when the app pauses, the moment a device may end it.
                    GameObject saver = new GameObject("StorageSaver");
                    Object.DontDestroyOnLoad(saver);
                    saver.AddComponent<ApplicationPauseListener>().applicationPauseEvent += pause => {
                        if (pause) {
                            SaveAll();
                        }
                    };
                }
                // The file is named after the enum value, for example Game becomes "Game.storage".
                storage = new Storage(Path.Combine(Application.persistentDataPath, lifecycle + ".storage"));
                _storages[lifecycle] = storage;
            }
            return storage;
        }

        /// <summary>
        /// The dictionary under key in Root, created when missing.
        /// </summary>
        public Dictionary<string, object> GetDictionary(string key) {
            object value;
            Dictionary<string, object> dict;
            // If the key holds something that is not a dictionary, that value is replaced by a new
            // empty dictionary and the old value is lost.
            if (Root.TryGetValue(key, out value) && (dict = value as Dictionary<string, object>) != null) {
                return dict;
            }
            dict = new Dictionary<string, object>();
            Root[key] = dict;
            return dict;
        }

        public static void SaveAll() {
            // A failure on one storage is logged and the loop goes on to the others.
            foreach (Storage storage in _storages.Values) {
                Exception exception;
                SaveDictionary(storage.Root, storage._path, out exception);
                if (exception != null) {
                    Debug.LogException(exception);
                }
            }
        }

        /// <summary>
        /// The dictionary saved at path, or null when there is none or it can't be read.
        /// </summary>
        public static Dictionary<string, object> LoadDictionary(string path) {
            if (!File.Exists(path)) {
                return null;
            }
            try {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path))) {
                    // The saved root is always written as a dict-tagged object, so Read returns a
                    // dictionary. Any other shape, or a failure deeper in the file, makes the cast
                    // or Read throw; the catch turns that into null, and the caller then starts
                    // from an empty Root.
                    return (Dictionary<string, object>)Read(doc.RootElement);
                }
            } catch (Exception ex) {
                Debug.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Writes dict to a temporary file and then moves it over path, so a failed save leaves the
        /// previous file intact.
        /// </summary>
        public static bool SaveDictionary(Dictionary<string, object> dict, string path, out Exception exception) {
            exception = null;
            // For example, "Game.storage" is written first as "Game.storage.tmp".
            string tmpPath = path + ".tmp";
            try {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Both usings must close before the Move, so the writer's output is flushed and
                // the file handle is released.
                using (var stream = File.Create(tmpPath))
                using (var writer = new Utf8JsonWriter(stream)) {
                    Write(writer, dict);
                }
                // Overwrite is true, so a file already at path is replaced. If anything throws
                // earlier, the old file is left as it was.
                File.Move(tmpPath, path, true);
                return true;
            } catch (Exception ex) {
                exception = ex;
                return false;
            }
        }

        // A string, bool or null is written as itself; every other value as {"type": value}, where an
        // IStorable or array also names its class.
        private static void Write(Utf8JsonWriter writer, object value) {
            // Examples: 5 is written as {"int":5}, "a" stays "a", and an int[] {1,2} becomes
            // {"class": Int32's assembly-qualified name, "array": [{"int":1},{"int":2}]}.
            if (value == null) {
                writer.WriteNullValue();
            } else if (value is string) {
                writer.WriteStringValue((string)value);
            } else if (value is bool) {
                writer.WriteBooleanValue((bool)value);
            } else {
                writer.WriteStartObject();
                if (value is int) {
                    writer.WriteNumber("int", (int)value);
                } else if (value is long) {
                    writer.WriteNumber("long", (long)value);
                } else if (value is double) {
                    writer.WriteNumber("double", (double)value);
                } else if (value is decimal) {
                    // A decimal is written as an invariant-culture string, so it is not rounded
                    // through a double and does not depend on the device's decimal separator.
                    writer.WriteString("decimal", ((decimal)value).ToString(CultureInfo.InvariantCulture));
                } else if (value is IStorable) {
                    writer.WriteString("class", value.GetType().AssemblyQualifiedName);
                    writer.WritePropertyName("storable");
                    WriteDictionary(writer, ((IStorable)value).ToStorage());
                } else if (value is IDictionary<string, object>) {
                    writer.WritePropertyName("dict");
                    WriteDictionary(writer, (IDictionary<string, object>)value);
                } else if (value is Array) {
                    writer.WriteString("class", value.GetType().GetElementType().AssemblyQualifiedName);
                    writer.WriteStartArray("array");
                    foreach (object item in (IEnumerable)value) {
                        Write(writer, item);
                    }
                    writer.WriteEndArray();
                } else {
                    // Any other type, such as float, is rejected. A save of a tree holding such a
                    // value fails, and the exception is handed back through SaveDictionary.
                    throw new NotSupportedException("Storage can't keep a " + value.GetType());
                }
                writer.WriteEndObject();
            }
        }

        private static void WriteDictionary(Utf8JsonWriter writer, IDictionary<string, object> dict) {
            writer.WriteStartObject();
            foreach (KeyValuePair<string, object> entry in dict) {
                writer.WritePropertyName(entry.Key);
                Write(writer, entry.Value);
            }
            writer.WriteEndObject();
        }

        private static object Read(JsonElement element) {
            // Only null, strings and bools appear untagged. Every other value is an object whose
            // property name says how to read it.
            switch (element.ValueKind) {
                case JsonValueKind.Null:
                    return null;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
            }
            JsonElement value;
            // The tags are tried in the order Write uses them, and an object is only treated as a
            // class-bearing value once no numeric or dict tag matched.
            if (element.TryGetProperty("int", out value)) {
                return value.GetInt32();
            } else if (element.TryGetProperty("long", out value)) {
                return value.GetInt64();
            } else if (element.TryGetProperty("double", out value)) {
                return value.GetDouble();
            } else if (element.TryGetProperty("decimal", out value)) {
                return decimal.Parse(value.GetString(), CultureInfo.InvariantCulture);
            } else if (element.TryGetProperty("dict", out value)) {
                return ReadDictionary(value);
            }
            // The second argument makes GetType throw when the named type cannot be found, instead
            // of returning null.
            Type type = Type.GetType(element.GetProperty("class").GetString(), true);
            if (element.TryGetProperty("storable", out value)) {
                // The true argument lets a non-public parameterless constructor be used.
                var storable = (IStorable)Activator.CreateInstance(type, true);
                storable.FromStorage(ReadDictionary(value));
                return storable;
            }
            value = element.GetProperty("array");
            // The array is created with the saved element type and length, and each item is read
            // recursively into its slot.
            Array array = Array.CreateInstance(type, value.GetArrayLength());
            int i = 0;
            foreach (JsonElement item in value.EnumerateArray()) {
                array.SetValue(Read(item), i++);
            }
            return array;
        }

        private static Dictionary<string, object> ReadDictionary(JsonElement element) {
            var dict = new Dictionary<string, object>();
            foreach (JsonProperty property in element.EnumerateObject()) {
                dict[property.Name] = Read(property.Value);
            }
            return dict;
        }
    }
}
