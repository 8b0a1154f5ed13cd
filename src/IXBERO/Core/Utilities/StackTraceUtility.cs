/*
 * Forwards stack-trace extraction to Unity's StackTraceUtility. IsCalledFrom ignores its
 * arguments, logs a warning and returns false on every call.
 */
using UnityEngine;

namespace IXBERO.Core.Utilities {

	public static class StackTraceUtility {
		public static string ExtractStackTrace () {
			return UnityEngine.StackTraceUtility.ExtractStackTrace ();
		}

		public static bool IsCalledFrom (string methodNameToSearchFor, int stackTraceHistoryAmount = 1, bool logIfFound = false) {
			Debug.LogWarning ("IsCalledFrom is not to be used out of the editor. Please remove it from your code.");

			return false;
		}
	}
}
