/*
 * Extension methods that read a value from any dictionary with a fallback, and remove entries that
 * match a condition. Each Get method returns the given default when the key is missing. The typed
 * ones convert the stored value with the invariant culture, so a string such as "1.5" reads the
 * same in every locale. A failed conversion is logged to the Unity console instead of being
 * thrown, and the default is returned. RemoveAll finds the matching keys first and removes them in
 * a second pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace IXBERO.Core {
    public static class IDictionaryExtensions {
        /// <summary>
        /// No conversion is done here, so a stored null is returned as is rather than replaced by
        /// the default.
        /// </summary>
        public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue) {
            TValue value;
            if (dictionary.TryGetValue(key, out value)) {
                return value;
            }
            return defaultValue;
        }

        public static string GetString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, string defaultValue) {
            TValue value;
            if (dictionary.TryGetValue(key, out value)) {
                // Starting from the default means a failed conversion still returns it; a stored
                // null converts to an empty string, not to the default.
                string result = defaultValue;
                try {
                    result = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                catch (Exception error) {
                    // The exception is logged and swallowed, so conversion errors do not reach the
                    // caller.
                    UnityEngine.Debug.LogException(error);
                }
                return result;
            }
            return defaultValue;
        }

        public static int GetInt<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, int defaultValue) {
            TValue value;
            if (dictionary.TryGetValue(key, out value)) {
                int result = defaultValue;
                try {
                    // A stored null converts to 0 without throwing, so it does not fall back to
                    // the default; "12" parses, while "1.5" or a number beyond the Int32 range
                    // throws and falls back.
                    result = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                }
                catch (Exception error) {
                    UnityEngine.Debug.LogException(error);
                }
                return result;
            }
            return defaultValue;
        }

        public static long GetLong<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, long defaultValue) {
            TValue value;
            if (dictionary.TryGetValue(key, out value)) {
                long result = defaultValue;
                try {
                    // This works like GetInt over the 64-bit range, so a value such as 3000000000
                    // that overflows Int32 converts here.
                    result = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                }
                catch (Exception error) {
                    UnityEngine.Debug.LogException(error);
                }
                return result;
            }
            return defaultValue;
        }

        public static float GetFloat<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, float defaultValue) {
            TValue value;
            if (dictionary.TryGetValue(key, out value)) {
                try {
                    // The value is returned from inside the try, so no result variable is needed;
                    // on failure, control falls through to the default below.
                    return Convert.ToSingle(value, CultureInfo.InvariantCulture);
                }
                catch (Exception error) {
                    UnityEngine.Debug.LogException(error);
                }
            }
            return defaultValue;
        }

        public static decimal GetDecimal<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, decimal defaultValue) {
            TValue value;
            if (dictionary.TryGetValue(key, out value)) {
                try {
                    return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                }
                catch (Exception error) {
                    UnityEngine.Debug.LogException(error);
                }
            }
            return defaultValue;
        }

        public static double GetDouble<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, double defaultValue) {
            TValue value;
            if (dictionary.TryGetValue(key, out value)) {
                try {
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
                catch (Exception error) {
                    UnityEngine.Debug.LogException(error);
                }
            }
            return defaultValue;
        }

        public static bool GetBoolean<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, bool defaultValue) {
            TValue value;
            if (dictionary.TryGetValue(key, out value)) {
                bool result = defaultValue;
                try {
                    // Strings must be "True" or "False" in any case, so the string "1" throws and
                    // returns the default, while a numeric value becomes true when it is nonzero.
                    result = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                }
                catch (Exception error) {
                    UnityEngine.Debug.LogException(error);
                }
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// Scanning and removing are split because standard dictionaries throw when they are
        /// changed during enumeration; for {a:1, b:2, c:3} and the condition value &gt; 1, keys b
        /// and c are collected and then removed.
        /// </summary>
        public static void RemoveAll<Key, Value>(this IDictionary<Key, Value> dict, Func<KeyValuePair<Key, Value>, bool> predicate) {
            List<Key> keyList = new List<Key>();
            foreach (var item in dict) {
                if (predicate.Invoke(item)) {
                    keyList.Add(item.Key);
                }
            }

            foreach (Key key in keyList) {
                dict.Remove(key);
            }
        }
    }
}
