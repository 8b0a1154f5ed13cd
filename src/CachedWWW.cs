/*
 * Wraps a Unity WWW download as a yield instruction that reads a URL from a local file when a
 * saved copy exists and has not expired, and otherwise fetches it over the network. Each URL is
 * mapped, through PlayerPrefs, to a random 16-character file name under the temporary cache path.
 * Its expiry date is stored in PlayerPrefs under a key built from that file name. When a network
 * download finishes without error, keepWaiting writes the bytes to that file and records a new
 * expiry.
 */
using System;
using System.IO;
using System.Globalization;
using UnityEngine;

public class CachedWWW : CustomYieldInstruction {

    private const string CacheFolderName = "Cache";
    private const string ExpirationDateKey = "EXPIRATION_DATE_KEY_{0}";
    private const string URLToFileKey = "URL_TO_FILE_KEY_{0}";
    private const int FileNameLength = 16;
    private const string FileNameGlyphs = "abcdefghijklmnopqrstuvwxyz0123456789";

    private WWW _download;
    private bool _loadFromCache;
    private int _expiresInDays = -1;
    
    public CachedWWW(string url, int expiresInDays = 1) {
        Url = url;
        _expiresInDays = expiresInDays;
        if (IsCached(url) && !IsExpired(url)) {
            string prefix = "file://";
            url = prefix + ConvertToFilePath(url);
            _loadFromCache = true;
        }
        _download = new WWW(url);
    }
    
    public override bool keepWaiting {
        get {
            if (_download.isDone) {
                // Only network downloads that finished without error are written back. Cache hits
                // skip this, so their expiry date is not pushed further out.
                if (!_loadFromCache && _download.error == null) {
                    Save(_download.url, _download.bytes, _expiresInDays);
                }
                return false;
            }
            return true;
        }
    }

    public string Url { get; private set; }

    public string Error { get { return _download.error; } }
    public bool IsDone { get { return _download.isDone; } }
    public Texture2D Texture { get { return _download.texture; } }
    public Texture2D TextureNonReadable { get { return _download.textureNonReadable; } }
    public string Text { get { return _download.text; } }
    public AudioClip AudioClip { get { return _download.GetAudioClip(false); } }

    private bool Save(string url, byte[] bytes, int expireInDays) {
        var file = ConvertToFilePath(url);
        try {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, bytes);
        } catch (Exception ex) {
            Debug.LogErrorFormat("Cannot save {0} to: {1}{2}{3}", url, file, Environment.NewLine, ex);
            return false;
        }
        // The expiry is recorded only after the file write succeeds, so a failed write leaves any
        // earlier expiry date unchanged.
        SaveExpirationDate(GetExpirationKey(url), expireInDays);
        return true;
    }

    private bool IsCached(string url) {
        try {
            if (File.Exists(ConvertToFilePath(url))) {
                return true;
            }
        } catch (Exception ex) {
            Debug.LogErrorFormat("Error checking download exists in cache: {0}{1}{2}", ConvertToFilePath(url), Environment.NewLine, ex);
            return false;
        }
        return false;
    }

    private string GetExpirationKey(string url) {
        return string.Format(ExpirationDateKey, ConvertToFileName(url));
    }

    private string GetFileLocationKey(string url) {
        return string.Format(URLToFileKey, url);    
    }

    private bool IsExpired(string url) {
        var key = GetExpirationKey(url);
        if (PlayerPrefs.HasKey(key)) {
            bool isExpired = true;
            string dateAsString = PlayerPrefs.GetString(key);
            DateTime result;
            if (DateTime.TryParse(dateAsString, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)) {
                // Days truncates toward zero, so an entry counts as expired only once it is at
                // least a full day past its date. For example, 12 hours past gives Days of 0,
                // which is not expired.
                isExpired = result.Subtract(DateTime.UtcNow).Days < 0;
            }
            return isExpired;
        }
        // A URL with no stored expiry is treated as expired.
        return true;
    }

    private void SaveExpirationDate(string expirationKey, int expireInDays) {
        PlayerPrefs.SetString(expirationKey, DateTime.UtcNow.AddDays(expireInDays).ToString( CultureInfo.InvariantCulture ));
    }

    private string ConvertToFilePath(string url) {
        var fileName = ConvertToFileName(url);
        return GetFilePath(fileName);
    }

    private string GetFilePath(string fileName) {
        return string.Format("{0}/{1}/{2}", Application.temporaryCachePath, CacheFolderName, fileName);
    }

    /// <summary>
    /// The first call for a URL creates and stores a random name. Later lookups for that URL,
    /// including IsCached, then resolve to the same file.
    /// </summary>
    private string ConvertToFileName(string url) {
        var key = GetFileLocationKey(url);
        if (!PlayerPrefs.HasKey(key)) {
            PlayerPrefs.SetString(key, CreateFileName(url));
        }
        return PlayerPrefs.GetString(key);
    }

    private string CreateFileName(string url) {
        string fileName = string.Empty;
        for (int i = 0; i < FileNameLength; i++) {
            fileName += FileNameGlyphs[UnityEngine.Random.Range (0, FileNameGlyphs.Length)];
        }
        // If a file with the generated name already exists, a new name is generated recursively
        // until an unused one is found.
        if (File.Exists(GetFilePath(fileName))) {
            fileName = CreateFileName(url);
        }
        return fileName;
    }

}
