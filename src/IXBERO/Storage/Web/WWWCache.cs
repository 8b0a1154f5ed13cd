using IXBERO.Storage;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace IXBERO.Storage.Web {
    public class WWWCache {
        public const string RootFolder = "Cache";
        public const string CacheIndexFile = "Index";
        public const string CacheIndexKey = "index";

        private static Dictionary<string, WWWCache> _caches = new Dictionary<string, WWWCache>();
        private static string[] cachePaths = GetCachePaths();

        private static readonly char[] ReservedChars = "|\\?*<\":>+[]/'".ToCharArray();

        private StorableCachedItems _cachedItems;

        // Notification methods

        [Conditional("WWWCACHE_DEBUG")]
        public static void Log(string msg) {
            Debug.Log("[WWWCACHE_DEBUG] " + msg);
        }

        static void LogExceptionAsError(Exception ex) {
            Debug.LogError("" + ex);
        }

        static void LogExceptionAsError(Exception ex, params string[] moreinfo) {
            Debug.LogError(string.Join(", ", moreinfo) + " " + ex);
        }

        // Other

        private static string[] GetCachePaths() {
            char[] separators = { '/' };
            List<string> paths = new List<string>();


            //If we are running on Android, add the external cache dir (SD card) to this list
            #if UNITY_ANDROID
            try {
                using (AndroidJavaClass cls = new AndroidJavaClass("com.telvano.DirectoryHelper")) {
                    string dir = cls.CallStatic<string>("getExternalCacheDir");
                    if (dir != null) {
                        paths.Add(dir.TrimEnd(separators));
                    }
                }
            } catch (AndroidJavaException ex) {
                LogExceptionAsError(ex);
            }
            #endif

            //If we are running on Android, add the cache dir (internal) to this list
            #if UNITY_ANDROID
            try {
                using (AndroidJavaClass cls = new AndroidJavaClass("com.telvano.DirectoryHelper")) {
                    string dir = cls.CallStatic<string>("getCacheDir");
                    if (dir != null) {
                        paths.Add(dir.TrimEnd(separators));
                    }
                }
            } catch (AndroidJavaException ex) {
                LogExceptionAsError(ex);
            }
            #endif


            //Add the temporary cache path as well, unless it is already in the list
            string temporaryPath = UnityEngine.Application.temporaryCachePath.TrimEnd(separators);
            if (!paths.Contains(temporaryPath)) {
                paths.Add(temporaryPath);
            }

            return paths.ToArray();
        }

        public static string GetCacheFilePathFromUrl(string url) {
            url = url.Replace("://", "_");
            foreach (char invchar in ReservedChars) {
                url = url.Replace(invchar, '_');
            }

            //Get the rest of the system variables if we missed any
            foreach (char invchar in System.IO.Path.GetInvalidFileNameChars()) {
                url = url.Replace(invchar, '_');
            }

            //Reserved words are prohibited from being used as file names, so we mod them with a number if detected
            if (url.Equals(CacheIndexFile)) {
                url = CacheIndexFile + "0";
            }

            //Return our new name
            return url;
        }



        public static WWWCache Get(string name) {
            WWWCache value;
            if (!_caches.TryGetValue(name, out value)) {
                value = new WWWCache(name);
                if (!value.LoadIndex() && !value.NewIndex()) {
                    return value;
                }
                _caches[name] = value;
            }
            return value;
        }

        public static void Delete(string name) {
            WWWCache value;
            if (_caches.TryGetValue(name, out value)) {
                value.ClearCache();
                string path = System.IO.Path.Combine(value.AbsolutePath, CacheIndexFile);
                if (!string.IsNullOrEmpty(path) && UnifiedIO.File.Exists(path)) {
                    try {
                        UnifiedIO.File.Delete(path);
                    } catch (Exception ex) {
                        LogExceptionAsError(ex);
                    }
                }
                _caches.Remove(name);
            }
        }

        public static void Store() {
            foreach (WWWCache cache in _caches.Values) {
                cache.StoreIndex();
            }
        }


        public string Name { get; private set; }
        public string RelativePath { get { return System.IO.Path.Combine(RootFolder, Name); } }
        public string AbsolutePath { get; private set; }
        public bool IsLoaded { get { return _cachedItems != null; } }

        private WWWCache(string name) {
            Name = name;
            _cachedItems = null;
        }


        private class CaughtException : Exception {
            public CaughtException(string message, Exception ex) : base(message, ex) { }
        }

        private class StorableCachedItems : StorableDictionary<WWWCachedItem> { }
        public bool Contains(string url) {
            return this[url] != null;
        }

        public WWWCachedItem this[string url] {
            get {
                WWWCachedItem value;
                if (IsLoaded && _cachedItems.TryGetValue(url, out value)) {
                    return value;
                }
                return null;
            }
        }

        public WWW LoadFromCache(string url, bool ignoreexpiration = false) {
            var cacheitem = this[url];
            if (cacheitem != null) {
                if (ignoreexpiration || !cacheitem.IsExpired) {
                    return cacheitem.Load();
                }
            }
            return null;
        }

        private void CreateFullPath(string path) {
            List<string> dirs = new List<string>();
            for (string detect = path; !string.IsNullOrEmpty(detect) && !UnifiedIO.Directory.Exists(detect); detect = System.IO.Path.GetDirectoryName(detect)) {
                dirs.Add(detect);
            }

            bool throwAndroidMagic = false;
            for (int i = dirs.Count - 1; i >= 0; i--) {
                string dir = dirs[i];
                try {
                    if (!UnifiedIO.Directory.Exists(dir)) {
                        UnifiedIO.Directory.Create(dir);
                        throwAndroidMagic = false; //If we create it, lets assume we own the parent as well :)
                    }
                } catch (UnauthorizedAccessException) {
                    throwAndroidMagic = true;
                }
            }

            if (throwAndroidMagic) {
                throw new IOException("Unauthorized to create directory: " + path);
            }
        }

        public bool StoreInCache(string url, byte[] bytes, TimeSpan expiretime) {
            if (!IsLoaded) {
                return false;
            }

            WWWCachedItem cacheditem = this[url];
            if (cacheditem == null) {
                cacheditem = new WWWCachedItem(url, System.IO.Path.Combine(AbsolutePath, GetCacheFilePathFromUrl(url)));
            }

            try {
                string dirname = System.IO.Path.GetDirectoryName(cacheditem.FilePath);
                if (!string.IsNullOrEmpty(dirname) && !UnifiedIO.Directory.Exists(dirname)) {
                    CreateFullPath(dirname);
                }
            } catch (Exception ex) {
                LogExceptionAsError(ex);
                return false;
            }

            //Write to a temporary file first, just in case we fail to save it
            string tmppath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(cacheditem.FilePath), "tmp_" + System.IO.Path.GetFileName(cacheditem.FilePath));

            Stream writer = null;
            try {
                if (!UnifiedIO.File.Exists(tmppath)) {
                    UnifiedIO.File.CreateEmpty(tmppath);
                }
                writer = UnifiedIO.File.GetWriteStream(tmppath);
            } catch (Exception ex) {
                LogExceptionAsError(ex);
                return false;
            }
            try {
                writer.Write(bytes, 0, bytes.Length);
            } catch (Exception ex) {
                LogExceptionAsError(ex);
                return false;
            } finally {
                try { writer.Dispose(); } catch (Exception) { }
            }

            if (UnifiedIO.File.Exists(cacheditem.FilePath))
                try {
                    UnifiedIO.File.Delete(cacheditem.FilePath);
                } catch (Exception ex) {
                    LogExceptionAsError(ex);
                }

            try {
                UnifiedIO.File.Move(tmppath, cacheditem.FilePath);
            } catch (Exception ex) {
                LogExceptionAsError(ex);
                return false;
            }

            // Indexed only once the file is in place.
            cacheditem.ExpireDate = DateTime.UtcNow + expiretime;
            _cachedItems[url] = cacheditem;
            return true;
        }

        public bool StoreInCache(WWW www, TimeSpan expiretime) {
            return www.isDone && string.IsNullOrEmpty(www.error)
                && www.bytesDownloaded > 0
                && StoreInCache(www.url, www.bytes, expiretime);
        }

        public bool DeleteFromCache(string url) {
            WWWCachedItem cacheditem = this[url];
            if (cacheditem != null) {
                DeleteCachedItem(cacheditem);
                _cachedItems.Remove(url);
                return true;
            }
            return false;
        }

        public bool LoadIndex(bool force = false) {
            if (IsLoaded && !force) {
                return true;
            }

            //Slurp the index off of the disk.
            foreach (string path in cachePaths) {
                string cachepath = System.IO.Path.Combine(path, RelativePath);

                string indexablepath = System.IO.Path.Combine(cachepath, CacheIndexFile);
                if (UnifiedIO.File.Exists(indexablepath)) {
                    AbsolutePath = cachepath;

                    Dictionary<string, object> dict = Storage.LoadDictionary(indexablepath);
                    if (dict != null && dict.ContainsKey(CacheIndexKey)) {
                        _cachedItems = dict[CacheIndexKey] as StorableCachedItems;
                        if (_cachedItems != null) {
                            return true;
                        }
                    }

                    Debug.LogError("Failed to load cache Index from " + indexablepath);
                }
            }
            return false;
        }

        public bool StoreIndex() {
            if (IsLoaded) {
                Dictionary<string, object> dict = new Dictionary<string, object>();


                //Build the cache list of things
                dict[CacheIndexKey] = _cachedItems;


                foreach (string path in cachePaths) {
                    if (UnifiedIO.Directory.Exists(path)) {
                        string cachepath = System.IO.Path.Combine(path, RelativePath);

                        string indexablepath = System.IO.Path.Combine(cachepath, CacheIndexFile);

                        //Store to the first path that succeeds
                        Exception exceptionrec;
                        bool finalized = Storage.SaveDictionary(dict, indexablepath, out exceptionrec);
                        if (exceptionrec != null) {
                            LogExceptionAsError(exceptionrec);
                        }

                        if (finalized) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        void DeleteCachedItem(WWWCachedItem cacheditem) {
            // Delete the file
            if (!string.IsNullOrEmpty(cacheditem.FilePath) && UnifiedIO.File.Exists(cacheditem.FilePath)) {
                try {
                    UnifiedIO.File.Delete(cacheditem.FilePath);
                } catch (Exception ex) {
                    LogExceptionAsError(ex);
                }
            }
        }

        void ClearCache() {
            if (IsLoaded) {
                foreach (WWWCachedItem cacheditem in _cachedItems.Values) {
                    DeleteCachedItem(cacheditem);
                }
                _cachedItems.Clear();
            }
        }

        bool NewIndex() {
            if (IsLoaded) {
                return false;
            }

            //Discover then write-path
            if (AbsolutePath == null) {
                foreach (string path in cachePaths) {
                    if (UnifiedIO.Directory.Exists(path)) {
                        string cachepath = System.IO.Path.Combine(path, RelativePath);
                        AbsolutePath = cachepath;

                        _cachedItems = new StorableCachedItems();
                        return true;
                    }
                }
            }
            else {
                _cachedItems = new StorableCachedItems();
                return true;
            }

            return false;
        }

    }
}
