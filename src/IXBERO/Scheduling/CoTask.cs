/*
 * Wraps a coroutine of IYieldStatement steps so it can run on any IScheduler, be paused, stopped
 * or yielded on, and end early with a CoError<TError> value. The constructor wraps the caller's
 * enumerator in InternalRoutine, and Start hands that wrapper to the scheduler and keeps the
 * returned ICoroutine for Stop and the yieldable methods. InternalRoutine checks the shared
 * _running and _paused flags at every step, and Error can be read once _running is false.
 */
#pragma warning disable 612
using System.Collections.Generic;


namespace IXBERO.Scheduling
{
	public class CoTask<TError> : ICoroutineTask<TError>, IYieldStatement
	{
		public CoTask(IEnumerator<IYieldStatement> coroutine)
		{
			// Nothing runs here; the inner coroutine first advances when a scheduler steps this
			// wrapper.
			_routine = InternalRoutine(coroutine);
			_error = default(TError);
			_running = false;
			_paused = false;
		}

		public static CoTask<TError> CreateAndStart(IEnumerator<IYieldStatement> coroutine, IScheduler scheduler)
		{
			CoTask<TError> task = new CoTask<TError>(coroutine);
			task.Start(scheduler);
			return task;
		}

		[System.Obsolete("Use new CoError(value)")]
		public static IYieldStatement Return(TError value)
		{
			return new CoError<TError>(value);
		}

		public TError Error
		{
			get
			{
				if (_running)
				{
					// Before Start or after Stop, _running is also false, so Error then returns
					// default(TError).
					throw new System.Exception(string.Format("{0}.Error was read before return error was set!", this));
				}

				return _error;
			}
		}

		public bool Running
		{
			get
			{
				return _running;
			}
		}

		public bool IsDone
		{
			get
			{
				return !_running;
			}
		}

		public void Stop()
		{
			_running = false;
			if (_coroutine != null)
			{
				// _coroutine is null if Start was never called or the scheduler returned null.
				_coroutine.Stop();
			}
		}

		public void Start(IScheduler scheduler)
		{
			//For UnityScheduler this will implicitly call CreateScheduleExecutor
			_running = true;
			// _running must be set first, because a scheduler may step the wrapper inside
			// StartCoroutine and InternalRoutine's loop exits while _running is false.
			_coroutine = scheduler.StartCoroutine(_routine);
		}

		public void Pause()
		{
			_paused = true;
		}
		public void Unpause()
		{
			_paused = false;
		}

		public object UnityYieldable()
		{
			return ((IYieldStatement)_coroutine).UnityYieldable();
		}

		public object UnityYieldable(UnityEngine.MonoBehaviour runner)
		{
			return ((IYieldStatement)_coroutine).UnityYieldable(runner);
		}

		public object IXBEROYieldable()
		{
			return _coroutine.IXBEROYieldable();
		}

		private IEnumerator<IYieldStatement> InternalRoutine(IEnumerator<IYieldStatement> coroutine)
		{
			while (_running)
			{
				while(_paused)
				{
					// While paused, the inner coroutine is not advanced; the wrapper just waits
					// one round at a time.
					yield return null;
				}

				if (!coroutine.MoveNext())
				{
					//Implicit return without return value
					_running = false;
					yield break;
				}

				if (coroutine.Current is CoError<TError>)
				{
					// The error value ends the task, so the inner coroutine is never advanced past
					// it.
					_error = (coroutine.Current as CoError<TError>).Value;
					_running = false;
					yield break;
				}
				else if (coroutine.Current is CoReturn)
				{
					// An untyped CoReturn cannot carry a TError, so it is refused rather than
					// ignored.
					throw new System.Exception(string.Format("Type missmatch! {0} returned a wrong value {1} to {2}!", coroutine, (coroutine.Current as CoReturn), this));
				}

				yield return coroutine.Current;
			}
		}


		private bool _running;
		private bool _paused;
		private TError _error;
		private IEnumerator<IYieldStatement> _routine;
		private ICoroutine _coroutine;
	}
}
#pragma warning restore 612
