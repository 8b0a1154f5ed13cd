/*
 * Resolves relative paths against Unity's persistent data folder. One leading slash or backslash
 * is stripped first, because Path.Combine returns a rooted second argument unchanged. For example,
 * "/saves/a.dat" becomes BaseFolder/saves/a.dat.
 */
using System.IO;
using UnifiedIO.SystemIO.Internal;
using UnityEngine;

namespace UnifiedIO.SystemIO.Internal {
    public static class Path
    {
        public static string BaseFolder = UnityEngine.Application.persistentDataPath;

        public static string GetFullPath(string path)
        {
            if (path.StartsWith("/") || path.StartsWith("\\"))
            {
                path = path.Substring(1);
            }
            return System.IO.Path.Combine(BaseFolder, path);
        }
    }
}
