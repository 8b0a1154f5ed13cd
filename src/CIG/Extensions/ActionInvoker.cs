using System;
using System.Collections;
using UnityEngine;

namespace CIG.Extensions
{
	public static class ActionInvoker
	{
		/// <summary>Runs action on the next frame, as a coroutine of owner (so not if owner is gone or inactive by then).</summary>
		public static void InvokeNextFrame(MonoBehaviour owner, Action action)
		{
			owner.StartCoroutine(NextFrame(action));
		}

		private static IEnumerator NextFrame(Action action)
		{
			yield return null;
			action();
		}
	}
}
