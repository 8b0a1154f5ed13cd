/*
 * Sends the JSON library's log and error messages to Unity's debug console.
 */
namespace Boomlagoon.JSON
{
    internal static class JSONLogger
    {
        public static void Log(string str)
        {
            UnityEngine.Debug.Log(str);
        }

        public static void Error(string str)
        {
            UnityEngine.Debug.LogError(str);
        }
    }
}
