/*
 * Records one cached download: its source URL, the file holding its bytes and a UTC expiry time.
 * WWWCache builds these in StoreInCache, sets the expiry once the file is written and keeps them
 * in its saved index, which reads and writes them through the IStorable dictionary methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXBERO.Storage.Web {
    public class WWWCachedItem : IStorable {
        public const string UrlKey = "url";
        public const string FilePathKey = "filepath";
        public const string ExpireDateKey = "expires";

        public WWWCachedItem() { }

        public WWWCachedItem(string url, string filepath) {
            Url = url;
            FilePath = filepath;
            // A new item is already at its expiry, so IsExpired turns true almost at once unless
            // the caller moves ExpireDate forward.
            ExpireDate = DateTime.UtcNow;
        }

        public string Url { get; private set; }
        public string FilePath { get; private set; }
        public DateTime ExpireDate { get; set; }
        public bool IsExpired { get { return DateTime.UtcNow > ExpireDate; } }

        void IStorable.FromStorage(IDictionary<string, object> dict) {
            if (dict.ContainsKey(UrlKey)) {
                Url = (string)dict[UrlKey];
            }
            if (dict.ContainsKey(FilePathKey)) {
                FilePath = (string)dict[FilePathKey];
            }
            if (dict.ContainsKey(ExpireDateKey)) {
                // Stored as ticks by ToStorage and read back as UTC; the cast needs a boxed long
                // and throws otherwise.
                ExpireDate = new DateTime((long)dict[ExpireDateKey], DateTimeKind.Utc);
            }
        }

        IDictionary<string, object> IStorable.ToStorage() {
            return new Dictionary<string, object> { { UrlKey, Url }, { FilePathKey, FilePath }, { ExpireDateKey, ExpireDate.Ticks } };
        }

        public WWW Load() {
            return new WWW("file:///" + FilePath);
        }
    }
}
