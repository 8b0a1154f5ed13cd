/*
 * Adapts the Scheduler component to the IScheduler interface. StartCoroutine takes the Scheduler
 * given to the constructor, or fetches it lazily from the getter, and wraps each routine in the
 * nested Coroutine. That class registers a converting enumerator with the Scheduler. The
 * enumerator turns each IYieldStatement step into its IXBEROYieldable value and clears the shared
 * running flag when the routine ends; Stop, IsRunning and BusyWait all read that flag.
 */
#pragma warning disable 612
using System;
using System.Collections;
using System.Collections.Generic;
using IXBERO.Scheduling;

using UnityEngine;


namespace IXBERO.Scheduling
{
	[Obsolete("If you need the IXBERO.Scheduling.Scheduler for an _ingame_ courtine use Scheduler.Instance.")]
	public class IXBEROScheduler : IScheduler
	{
		/// <summary>
		/// Adapts an IYieldStatement coroutine to Scheduler by converting each yield with
		/// IXBEROYieldable.
		/// </summary>
		private class Coroutine : ICoroutine, IYieldStatement
		{
			public Coroutine(IEnumerator<IYieldStatement> routine, Scheduler scheduler)
			{
				_scheduler = scheduler;
				// With a null scheduler nothing is started and IsRunning stays false.
				if (_scheduler != null)
				{
					_isRunning = true;
					_routine = Routine(routine);
					// StartRoutine executes the first step at once, so the routine's code up to
					// its first yield runs inside this constructor.
					_scheduler.StartRoutine(_routine);
				}
			}

			public void Stop()
			{
				// After a normal finish _isRunning is already false, so nothing is sent to the
				// scheduler.
				if (_isRunning && _scheduler != null)
				{
					_scheduler.StopRoutine(_routine);
					_isRunning = false;
				}
			}

			public bool IsRunning
			{
				get
				{
					return _isRunning;
				}
			}

			public object UnityYieldable()
			{
				Debug.LogWarning("Coroutines started using the IXBERO scheduler should not be mixed with the UnityScheduler.");
				return null;
			}
			public object UnityYieldable(MonoBehaviour runner)
			{
				Debug.LogWarning("Coroutines started using the IXBERO scheduler should not be mixed with the UnityScheduler.");
				return null;
			}

			public object IXBEROYieldable()
			{
				// A routine yielding on this one gets a fresh enumerator that the Scheduler runs
				// as a child; it yields null every round until _isRunning clears.
				return BusyWait();
			}

			private IEnumerator BusyWait()
			{
				while(_isRunning)
				{
					yield return null;
				}
			}
			private IEnumerator Routine(IEnumerator<IYieldStatement> routine)
			{
				while(routine.MoveNext())
				{
					if (routine.Current != null)
					{
						// Null steps are not dereferenced; they pass through as null, a one-round
						// wait.
						yield return routine.Current.IXBEROYieldable();
					}
					else
					{
						yield return null;
					}
				}

				// Only reached when the routine runs to its end; Stop clears the flag itself.
				_isRunning = false;
			}

			private IEnumerator _routine;
			private Scheduler _scheduler;
			private bool _isRunning;
		}

		public IXBEROScheduler(Scheduler scheduler)
		{
			_scheduler = scheduler;
		}

		public IXBEROScheduler(Func<Scheduler> schedulerGetter)
		{
			_schedulerGetter = schedulerGetter;
		}

		public ICoroutine StartCoroutine(IEnumerator<IYieldStatement> routine)
		{
			if (_scheduler == null)
			{
				if (_schedulerGetter == null)
				{
					// Without a scheduler or a getter, nothing can start and null is returned
					// silently.
					return null;
				}

				// The getter is retried on every call until it yields a non-null Scheduler, which
				// is then cached for all later calls.
				_scheduler = _schedulerGetter();
				if (_scheduler == null)
				{
					Debug.LogWarning("The IXBERO scheduler backing this scheduler is null!");
					return null;
				}
			}

			return new Coroutine(routine, _scheduler);
		}

		private Scheduler _scheduler;
		private Func<Scheduler> _schedulerGetter;
	}
}
#pragma warning restore 612
