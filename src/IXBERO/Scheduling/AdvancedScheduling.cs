/*
 * Runs a coroutine of yield statements as a task with a typed outcome. CoTask wraps the given
 * routine in InternalRoutine and hands that wrapper to an IScheduler. Ordinary yields are passed
 * through to the scheduler. When the routine yields a CoResult or CoError, its value is captured
 * and the task finishes. Because CoTask is itself an IYieldStatement, another routine can wait on
 * it by forwarding to the ICoroutine the scheduler returned.
 */
namespace IXBERO.Scheduling
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// A base marker for values that end a CoTask; its yieldable methods throw, because
    /// InternalRoutine consumes these markers rather than passing them to a scheduler.
    /// </summary>
    public class CoReturn : IYieldStatement
    {
        public static CoError<T> Error<T>(T value)
        {
            return new CoError<T>(value);
        }

        public static CoResult<T> Result<T>(T value)
        {
            return new CoResult<T>(value);
        }

        public object UnityYieldable()
        {
            throw new Exception("CoReturn cannot be used sa Yieldable in a scheduler. Should only be yieled in Coroutine used in CoTask.");
        }

        public object UnityYieldable(MonoBehaviour runner)
        {
            throw new Exception("CoReturn cannot be used sa Yieldable in a scheduler. Should only be yieled in Coroutine used in CoTask.");
        }

        public object IXBEROYieldable()
        {
            throw new Exception("CoReturn cannot be used sa Yieldable in a scheduler. Should only be yieled in Coroutine used in CoTask.");

        }
    }

    public class CoResult<T> : CoReturn
    {
        public CoResult(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    public class CoError<T> : CoReturn
    {
        public CoError(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    public class CoTask<TResult,TError> : ICoroutineTask<TResult,TError>, IYieldStatement
    {
        private bool _running;
        private bool _paused;

        private TError _error;
        private TResult _result;
        private IEnumerator<IYieldStatement> _routine;
        private ICoroutine _coroutine;

        /// <summary>
        /// Throws only while running. Before Start, after a CoError, or after Stop, it returns
        /// default(TResult).
        /// </summary>
        public TResult Result
        {
            get
            {
                if (this._running)
                    throw new Exception(string.Format("{0}.Result was read before return value was set!", this));
                return this._result;
            }
        }

        public TError Error
        {
            get
            {
                if (this._running)
                    throw new Exception(string.Format("{0}.Error was read before return error was set!", this));
                return this._error;
            }
        }

        public bool Running
        {
            get
            {
                return this._running;
            }
        }

        /// <summary>
        /// Also true before Start, since _running begins false.
        /// </summary>
        public bool IsDone
        {
            get { return !this._running; }
        }

        public CoTask(IEnumerator<IYieldStatement> coroutine)
        {
            // The iterator method is lazy, so InternalRoutine's body does not run until the
            // scheduler first advances it.
            this._routine = this.InternalRoutine(coroutine);
            this._error = default(TError);
            this._result = default(TResult);
            this._running = false;
            this._paused = false;
        }

        public static CoTask<TResult, TError> CreateAndStart(IEnumerator<IYieldStatement> coroutine, IScheduler scheduler)
        {
            var t = new CoTask<TResult, TError>(coroutine);
            t.Start(scheduler);
            return t;
        }
        
        [Obsolete("Use CoReturn.Error(value)")]
        public static IYieldStatement Return(TError value)
        {
            return new CoError<TError>(value);
        }

        [Obsolete("Use CoReturn.Result(value)")]
        public static IYieldStatement Return(TResult value)
        {
            return new CoResult<TResult>(value);
        }

        public void Stop()
        {
            // InternalRoutine also ends at its next loop check once it is not paused, even if the
            // scheduler's coroutine is not stopped.
            this._running = false;
            if (this._coroutine != null)
                this._coroutine.Stop();
        }

        public void Start(IScheduler scheduler)
        {
            // This must be set before the scheduler starts the routine; otherwise the while loop
            // in InternalRoutine would exit as soon as it was first advanced.
            this._running = true;
            this._coroutine = scheduler.StartCoroutine(this._routine);
        }

        public void Pause()
        {
            // While paused, InternalRoutine yields null on every step and does not advance the
            // wrapped routine.
            this._paused = true;
        }

        public void Unpause()
        {
            this._paused = false;
        }

        /// <summary>
        /// Only valid after Start, because _coroutine is assigned there.
        /// </summary>
        public object UnityYieldable()
        {
            return ((IYieldStatement)_coroutine).UnityYieldable();
        }

        public object UnityYieldable(MonoBehaviour runner)
        {
            return ((IYieldStatement)_coroutine).UnityYieldable(runner);
        }

        public object IXBEROYieldable()
        {
            // Like the overloads above, this depends on Start having assigned _coroutine.
            return _coroutine.IXBEROYieldable();
        }

        private IEnumerator<IYieldStatement> InternalRoutine(IEnumerator<IYieldStatement> coroutine)
        {
            while (this._running)
            {
                while (this._paused)
                    yield return null;
                // If the routine ends without yielding a CoResult or CoError, Result and Error
                // keep their default values.
                if (!coroutine.MoveNext())
                {
                    this._running = false;
                    yield break;
                }

                // The tests run in this order: error, then result, then any other CoReturn. For
                // example, in a CoTask<int,string>, yielding CoResult<float> fails the first two
                // casts and throws. When TResult and TError are the same type, a CoResult also
                // matches CoError<TError>, so it is recorded as the error.
                var error = coroutine.Current as CoError<TError>;
                var result = coroutine.Current as CoResult<TResult>;
                var wrong = coroutine.Current as CoReturn;
                if(error != null)
                {
                    this._error = error.Value;
                    this._running = false;
                    yield break;
                }

                if(result != null)
                {
                    this._result = result.Value;
                    this._running = false;
                    yield break;
                }

                if(wrong != null)
                {
                    throw new Exception(string.Format("Type missmatch! {0} returned a wrong value {1} to {2}!",coroutine,wrong,this));
                }
                // Any other statement, including null, is passed on unchanged to the scheduler
                // running this wrapper.
                yield return coroutine.Current;
            }
        }
    }
}
