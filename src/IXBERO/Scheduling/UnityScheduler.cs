/*
 * Runs IYieldStatement coroutines on Unity's own coroutine system, using a hidden, persistent
 * GameObject whose MonoBehaviour acts as executor. StartCoroutine refuses a routine already in
 * _runningRoutines; otherwise it records the routine and wraps it in CoroutineWapper, which starts
 * a translating enumerator on the executor. That enumerator converts each IYieldStatement step to
 * its UnityYieldable and warns about values this scheduler doesn't support. It removes the routine
 * from the set when the routine ends or is stopped, after which the same enumerator may be started
 * again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using IXBERO.Scheduling;

namespace IXBERO.Scheduling
{
	public class UnityScheduler : IScheduler
	{
		private class CoroutineWapper : ICoroutine, IYieldStatement
		{
			public CoroutineWapper(IEnumerator routine, UnityScheduler scheduler)
			{
				_scheduler = scheduler;
				// The Executor property recreates a destroyed executor object, logging an error
				// first.
				_executor = _scheduler.Executor;//This might implicitly call CreateScheduleExecutor
				_innerRoutine = routine;
				if (_executor != null)
				{
					_isRunning = true;
					// Unity runs the enumerator up to its first yield at once, so the routine's
					// first step executes inside this constructor.
					_coroutine = _executor.StartCoroutine(Routine(routine));
				}
			}

			public void Stop()
			{
				if (_isRunning && _executor != null)
				{
					// Stopping the Unity coroutine skips the end of Routine, so the set entry has
					// to be removed here instead.
					_executor.StopCoroutine(_coroutine);
					_scheduler.StopCoroutine(_innerRoutine);
					_isRunning = false;
				}
			}

			public bool IsRunning
			{
				get
				{
					// Also false once the executor object is destroyed, because Unity's overloaded
					// == reports a destroyed MonoBehaviour as null.
					return _isRunning && _executor != null;
				}
			}

			public object UnityYieldable()
			{
				// Another Unity coroutine yielding this handle waits until Routine ends; the
				// handle is null if no executor existed.
				return _coroutine;
			}

			public object UnityYieldable(MonoBehaviour runner)
			{
				return _coroutine;
			}

			public object IXBEROYieldable()
			{
				UnityEngine.Debug.LogError(string.Format("Coroutines started using the Unity scheduler should not be mixed with the IXBERO Scheduler. {0}", _innerRoutine));
				return null;
			}

			private IEnumerator Routine(IEnumerator routine)
			{
				while (routine.MoveNext())
				{
					object yielded = routine.Current;
					if(yielded == null)
					{
						yield return null;
					}
					else
					{
						if (yielded is IYieldStatement)
						{
							// The executor is passed as the runner so that a CoYield wrapping a
							// plain IEnumerator can start as a nested Unity coroutine.
							yielded = (yielded as IYieldStatement).UnityYieldable(_executor);
						}
						if (!_scheduler.IsSupportedYieldable(yielded))
						{
							// An unsupported value is still yielded to Unity; only a warning is
							// logged.
							UnityEngine.Debug.LogWarning(string.Format("The coroutine '{0}' yielded '{1}' which is not supported by '{2}'!", _innerRoutine, yielded ?? "null", _scheduler));
						}
						yield return yielded;
					}
				}

				_scheduler.StopCoroutine(_innerRoutine);
				_isRunning = false;
			}

			private Coroutine _coroutine;
			private bool _isRunning;
			private IEnumerator _innerRoutine;
			private UnityScheduler _scheduler;
			private MonoBehaviour _executor;
		}

		private class UnitySchedulerMonoBehaviour : MonoBehaviour
		{
		}

		[System.Obsolete("Use default constructor.")]
		public UnityScheduler(MonoBehaviour runner)
		{
			// Random.Range with ints excludes its maximum, so the suffix falls in 1000..9998. Two
			// schedulers drawing the same suffix share one object through GameObject.Find.
			_executorName = string.Format("__ScheduleExecutor{0}", Random.Range(1000, 9999));
			_executor = runner;
		}

		public UnityScheduler()
		{
			_executorName = string.Format("__ScheduleExecutor{0}", Random.Range(1000, 9999));
			// The executor is created up front so that the first StartCoroutine doesn't need to
			// look it up.
			CreateScheduleExecutor();
		}

		public ICoroutine StartCoroutine(IEnumerator<IYieldStatement> routine)
		{
			if (_executor == null)
			{
				CreateScheduleExecutor();
			}

			if (_executor != null)
			{
				// Identity is the enumerator instance: the same instance can't run twice at once,
				// but a new enumerator from the same method can.
				if (_runningRoutines.Contains(routine))
				{
					throw new SchedulerException(string.Format("You are calling StartRoutine on a routine '{0}' that was already started.", routine)); // We don't want to bother with multiple instances of the same routine
				}

				_runningRoutines.Add(routine);
				return new CoroutineWapper(routine, this);
			}
			else
			{
				Debug.LogError(string.Format("The schedule executor backing this scheduler is null! Can't start {0}", routine));
				return null;
			}
		}

		private MonoBehaviour Executor
		{
			get
			{
				if (_executor == null)
				{
					Debug.LogError(string.Format("{0} is going to create a second GameObject to run coroutines! (Is the app quitting?) Any coroutines running before this may not have been completed! I hope you never see this error! :(", this));
					CreateScheduleExecutor();
				}
				return _executor;
			}
		}

		private bool IsSupportedYieldable(object yieldable)
		{
			// Null, WWW and YieldInstruction subclasses such as WaitForSeconds or Coroutine are
			// the values this scheduler expects Unity to wait on.
			return yieldable == null || yieldable is WWW || yieldable is YieldInstruction;
		}

		private void CreateScheduleExecutor()
		{
			if (_executor == null)
			{
				// An existing object with this name is reused instead of creating another.
				GameObject schedule = GameObject.Find(_executorName);
				if (schedule == null)
				{
					schedule = new GameObject();
					schedule.name = _executorName;
					// This keeps the executor, and every coroutine it runs, alive across scene
					// loads.
					GameObject.DontDestroyOnLoad(schedule);
				}
				// Any MonoBehaviour already on a reused object serves as the executor.
				_executor = schedule.GetComponent<MonoBehaviour>();
				if (_executor == null)
				{
					_executor = schedule.AddComponent<UnitySchedulerMonoBehaviour>();
				}
			}
		}

		private void StopCoroutine(IEnumerator routine)
		{
			// Removing the entry allows the same enumerator to be started again.
			_runningRoutines.Remove(routine);
		}

		string _executorName;
		MonoBehaviour _executor;

		HashSet<IEnumerator> _runningRoutines = new HashSet<IEnumerator>();
	}
}
