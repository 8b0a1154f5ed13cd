// Stand-in for the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;

namespace UnityEngine {
    public class YieldInstruction {
    }

    /// <summary>
    /// A running coroutine. Yields: null waits a frame, WaitForSeconds game time, an IEnumerator (also a
    /// CustomYieldInstruction) runs as a child the parent waits for, a Coroutine is waited for, a WWW until done.
    /// </summary>
    public sealed class Coroutine : YieldInstruction {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _routine;
        internal string _methodName;
        internal bool _done;
        private object _wait;
        private float _wakeTime;
        private int _frame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            _owner = owner;
            _routine = routine;
            EngineLoop.Coroutines.Add(this);
        }

        internal bool Ready {
            get {
                if (_done || _frame >= EngineLoop.FrameCount) return false;
                Coroutine child = _wait as Coroutine;
                if (child != null) return child._done;
                WWW www = _wait as WWW;
                if (www != null) return www.isDone;
                return Time.time >= _wakeTime;
            }
        }

        internal void Step() {
            _frame = EngineLoop.FrameCount;
            bool more;
            try {
                more = _routine.MoveNext();
            } catch (Exception e) {
                Debug.LogException(e);
                more = false;
            }
            if (!more) {
                Finish();
                return;
            }
            _wait = _routine.Current;
            _wakeTime = float.NegativeInfinity;
            WaitForSeconds seconds = _wait as WaitForSeconds;
            if (seconds != null) _wakeTime = Time.time + seconds._seconds;
            IEnumerator nested = _wait as IEnumerator;
            if (nested != null) {
                Coroutine child = new Coroutine(_owner, nested);
                _wait = child;
                child.Step();
            }
        }

        // A parent waiting on this one goes on in the same frame.
        private void Finish() {
            _done = true;
            foreach (Coroutine c in EngineLoop.Coroutines.ToArray()) {
                if (!c._done && c._wait == this) c.Step();
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) {
            _seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }

        public object Current {
            get { return null; }
        }

        public bool MoveNext() {
            return keepWaiting;
        }

        public void Reset() {
        }
    }

    /// <summary>Waits unscaled time (Time.realtimeSinceStartup, advanced by the loop).</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction {
        private readonly float _until;

        public WaitForSecondsRealtime(float time) {
            _until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting {
            get { return Time.realtimeSinceStartup < _until; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate) {
            _predicate = predicate;
        }

        public override bool keepWaiting {
            get { return !_predicate(); }
        }
    }
}
