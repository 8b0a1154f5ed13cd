/*
 * Describes one thing a coroutine step waits on, tagged with a YieldType, and converts it to what
 * either scheduler expects. The factory methods choose the tag: a WWW, a float as WaitForSeconds,
 * a Unity YieldInstruction, a double for the IXBERO scheduler, a plain IEnumerator, or nothing for
 * a one-frame wait. UnityYieldable maps each tag to something Unity can yield on and starts
 * enumerators on the given runner. IXBEROYieldable returns the stored object as it is, because the
 * IXBERO scheduler handles enumerators and doubles itself.
 */
using UnityEngine;
using System.Collections;

namespace IXBERO.Scheduling
{
	public class CoYield : IYieldStatement
	{
		protected enum YieldType
		{
			Enumerator,
			WWW,
			UnityYield,
			IXBEROYield,
			NullYield
		}
		protected CoYield()
		{
			_type = YieldType.NullYield;
		}

		protected CoYield(YieldType type, object yieldable)
		{
			_type = type;
			_yieldable = yieldable;
		}

		public static IYieldStatement On(WWW www)
		{
			return new CoYield(YieldType.WWW, www);
		}

		public static IYieldStatement On(double ixberoYield)
		{
			// The double is an absolute wake time that the Scheduler compares with Timing.time,
			// not a duration: On(2.0) waits until game time 2, whereas On(2f) picks the float
			// overload and waits two seconds.
			return new CoYield(YieldType.IXBEROYield, ixberoYield);
		}

		public static IYieldStatement On(float waitSeconds)
		{
			return new CoYield(YieldType.UnityYield, new WaitForSeconds(waitSeconds));
		}

		public static IYieldStatement On(YieldInstruction unityYield)
		{
			return new CoYield(YieldType.UnityYield, unityYield);
		}

		public static IYieldStatement On(IEnumerator busyEnumerator)
		{
			return new CoYield(YieldType.Enumerator, busyEnumerator);
		}

		public static IYieldStatement NextFrame()
		{
			// The NullYield tag makes both conversions return null, which each scheduler treats as
			// a plain wait until its next round.
			return new CoYield();
		}

		public object UnityYieldable(MonoBehaviour runner)
		{
			switch(_type)
			{
				case CoYield.YieldType.Enumerator:
					// Unity can only wait on an enumerator by starting it as a coroutine, which
					// needs a runner; the parameterless overload passes null, so it throws for
					// this tag.
					if (runner == null)
					{
						UnityEngine.Debug.LogError("Error! Cannot use busy IEnumerator a unity yield statement!");
						throw new System.Exception("Error! Cannot use busy IEnumerator a unity yield statement!");
					}
					IEnumerator routine = _yieldable as IEnumerator;
					if (routine == null)
					{
						UnityEngine.Debug.LogError("Busy IEnumerator was null. This is unexpected!");
						throw new System.Exception("Busy IEnumerator was null. This is unexpected!");
					}
					return runner.StartCoroutine(routine);
				case CoYield.YieldType.WWW:
				case CoYield.YieldType.UnityYield:
					if (_yieldable == null)
					{
						UnityEngine.Debug.LogError("A unity yield object was null. This is unexpected!");
						throw new System.Exception("A unity yield object was null. This is unexpected!");
					}
					return _yieldable;
				case CoYield.YieldType.IXBEROYield:
					// A game-time wake value has no Unity meaning, so Unity gets null and resumes
					// on the next frame.
					UnityEngine.Debug.LogWarning("A IXBERO yield instruction is being passed to the Unity Scheduler. You probably don't want this!");
					return null;
				default:
					return null;
			}
		}

		public object UnityYieldable()
		{
			return UnityYieldable(null);
		}

		public object IXBEROYieldable()
		{
			switch(_type)
			{
				case CoYield.YieldType.Enumerator:
					IEnumerator routine = _yieldable as IEnumerator;
					if (routine == null)
					{
						UnityEngine.Debug.LogError("Busy IEnumerator was null. This is unexpected!");
						throw new System.Exception("Busy IEnumerator was null. This is unexpected!");
					}
					// The Scheduler runs a yielded enumerator as a child and resumes the caller
					// when the child ends.
					return routine;
				case CoYield.YieldType.WWW:
				case CoYield.YieldType.UnityYield:
				case CoYield.YieldType.IXBEROYield:
					if (_yieldable == null)
					{
						UnityEngine.Debug.LogError("A yield object was null. This is unexpected!");
						throw new System.Exception("A yield object was null. This is unexpected!");
					}
					// The Scheduler waits on a WWW until isDone, but it steps a routine yielding
					// any other non-double object again on its next Update.
					return _yieldable;
				default:
					return null;
			}
		}

		private object _yieldable;
		private YieldType _type;
	}
}
