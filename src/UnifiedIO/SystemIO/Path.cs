/*
 * GetFullPath hands back the path it is given, with no change.
 */
using System;
using UnityEngine;

namespace UnifiedIO.SystemIO
{
    public class Path
    {
        public Path()
        {

        }

        public static String GetFullPath(String path)
        {
            return path;
        }
    }

}
