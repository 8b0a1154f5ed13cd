using System;
using System.Collections.Generic;
using IXBERO.Core;

namespace LanvoRix
{
    /// <summary>
    /// Singleton that runs game-time timers and UTC/local clock timers from Update. Each list is
    /// kept sorted by fire time so that firing can stop at the first timer not yet due.
    /// </summary>
    public sealed class TimerManager : SingletonMonobehaviour<TimerManager>
    {
        private bool _gameTimersDirty;
        private bool _utcClockTimersDirty;
        private bool _localClockTimersDirty;
        private List<GameTimer> _gameTimers = new List<GameTimer>();
        private List<ClockTimer> _utcClockTimers = new List<ClockTimer>();
        private List<ClockTimer> _localClockTimers = new List<ClockTimer>();

        protected override void Awake()
        {
            base.Awake();
            // An instance for which _isValidNewInstance is false sets nothing up and stays where
            // it is.
            if (!_isValidNewInstance)
                return;
            // DontDestroyOnLoad only applies to root objects, so the manager is detached first to
            // survive scene loads.
            transform.parent = null;
            DontDestroyOnLoad(this);
        }

        private void Update()
        {
            // Game timers use UnityEngine.Time.time, which is scaled and stops while timeScale is
            // 0. Clock timers follow the device clock.
            FireGameTimers(ref _gameTimersDirty, _gameTimers);
            FireClockTimers(ref _utcClockTimersDirty, _utcClockTimers, DateTime.UtcNow);
            FireClockTimers(ref _localClockTimersDirty, _localClockTimers, DateTime.Now);
        }

        protected override void OnDestroy()
        {
            // Timers are cancelled on every instance, but base.OnDestroy runs only for the valid
            // one.
            CancelTimers(_gameTimers);
            CancelTimers(_utcClockTimers);
            CancelTimers(_localClockTimers);
            if (_isValidNewInstance)
            {
                base.OnDestroy();      
            }
        }

        /// <summary>
        /// Timer measured in seconds of UnityEngine.Time.time.
        /// </summary>
        private class GameTimer : Timer, IComparable<GameTimer>
        {
            private float _fireTime;

            public float FireTime
            {
                get { return _fireTime; }
                set
                {
                    _fireTime = value;
                    // A new fire time can break the sort order, so the list is re-sorted on the
                    // next Update.
                    Instance._gameTimersDirty = true;
                }
            }

            private float _interval;

            public float Interval
            {
                get { return _interval; }
                set { _interval = value; }
            }

            private bool _repeating;

            public bool Repeating
            {
                get { return _repeating; }
            }

            public GameTimer(float fireTime, float interval, Action action)
                : base(action)
            {
                _fireTime = fireTime;
                _interval = interval;
                _repeating = true;
            }

            public GameTimer(float fireTime, Action action)
                : base(action)
            {
                _fireTime = fireTime;
                _repeating = false;
            }

            /// <summary>
            /// Equal fire times compare as 0. List.Sort is not stable, so timers due at the same
            /// moment may fire in any order.
            /// </summary>
            public int CompareTo(GameTimer other)
            {
                if (_fireTime < other._fireTime)
                    return -1;
                if (_fireTime > other._fireTime)
                    return 1;
                return 0;
            }

            public override void Cancel()
            {
                if (!_cancelled && IsAvailable && Instance._gameTimers != null)
                {
                    Instance._gameTimers.Remove(this);
                }
                base.Cancel();
            }
        }

        private class ClockTimer : Timer, IComparable<ClockTimer>
        {
            private DateTime _fireTime;

            public DateTime FireTime
            {
                get { return _fireTime; }
                set
                {
                    _fireTime = value;
                    // The kind of the new value selects which list is re-sorted. DateTime.Add
                    // keeps the kind, so a timer stays in the list it was added to.
                    switch (_fireTime.Kind)
                    {
                        case DateTimeKind.Utc:
                            Instance._utcClockTimersDirty = true;
                            break;
                        case DateTimeKind.Local:
                            Instance._localClockTimersDirty = true;
                            break;
                    }
                }
            }

            private TimeSpan _interval;

            public TimeSpan Interval
            {
                get { return _interval; }
                set { _interval = value; }
            }

            private bool _repeating;

            public bool Repeating
            {
                get { return _repeating; }
            }

            public ClockTimer(DateTime fireTime, TimeSpan interval, Action action)
                : base(action)
            {
                // An Unspecified time is treated as local, so every ClockTimer is either Utc or
                // Local and belongs to exactly one list.
                _fireTime = fireTime.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(fireTime, DateTimeKind.Local) : fireTime;
                _interval = interval;
                _repeating = true;
            }

            public ClockTimer(DateTime fireTime, Action action)
                : base(action)
            {
                _fireTime = fireTime.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(fireTime, DateTimeKind.Local) : fireTime;
                _repeating = false;
            }

            public int CompareTo(ClockTimer other)
            {
                return _fireTime.CompareTo(other._fireTime);
            }

            public override void Cancel()
            {
                // The timer is removed from the list that matches its kind. Both lists must exist
                // before either is touched.
                if (!_cancelled && IsAvailable && Instance._localClockTimers != null && Instance._utcClockTimers != null)
                {
                    switch (_fireTime.Kind)
                    {
                        case DateTimeKind.Utc:
                            Instance._utcClockTimers.Remove(this);
                            break;
                        case DateTimeKind.Local:
                            Instance._localClockTimers.Remove(this);
                            break;
                    }
                }
                base.Cancel();
            }
        }

        /// <summary>
        /// Creates a game timer that fires continuously at a regular interval.
        /// </summary>
        /// <param name="interval">The interval in seconds between calls to the action.</param>
        /// <param name="action">The action to invoke each time the timer fires.</param>
        /// <returns>A Timer instance representing this timer.</returns>
        public Timer CreateGameTimer(float interval, Action action)
        {
            // The first call comes one interval from now, not immediately.
            return CreateGameTimer(interval, interval, action);
        }

        /// <summary>
        /// Creates a game timer that fires immediately and continues to fire at a regular interval.
        /// </summary>
        /// <param name="interval">The interval in seconds between calls to the action.</param>
        /// <param name="fireNow">Ignored.</param>
        /// <param name="action">The action to invoke each time the timer fires.</param>
        /// <returns>A Timer instance representing this timer.</returns>
        [Obsolete("Use CreateGameTimer(float delay, float interval, Action action) with delay 0.0f")]
        public Timer CreateGameTimer(float interval, bool fireNow, Action action)
        {
            // fireNow is not passed on. A delay of 0 makes the timer due on the next Update.
            return CreateGameTimer(0.0f, interval, action);
        }

        /// <summary>
        /// Creates a game timer that fires after an initial delay, and continues to fire continuously at a regular interval.
        /// </summary>
        /// <param name="delay">The delay in seconds before the first call to the action.</param>
        /// <param name="interval">The interval in seconds between calls to the action.</param>
        /// <param name="action">The action to invoke each time the timer fires.</param>
        /// <returns>A Timer instance representing this timer.</returns>
        public Timer CreateGameTimer(float delay, float interval, Action action)
        {
            GameTimer timer = new GameTimer(UnityEngine.Time.time + delay, interval, action);
            _gameTimers.Add(timer);
            _gameTimersDirty = true;
            return timer;
        }

        /// <summary>
        /// Create a game timer that fires after an initial delay only.
        /// </summary>
        /// <param name="delay">The delay in seconds before the first (and only) call to the action.</param>
        /// <param name="action">The action to invoke when the timer fires.</param>
        /// <returns>A Timer instance representing this timer.</returns>
        public Timer CreateOnceGameTimer(float delay, Action action)
        {
            GameTimer timer = new GameTimer(UnityEngine.Time.time + delay, action);
            _gameTimers.Add(timer);
            _gameTimersDirty = true;
            return timer;
        }

        /// <summary>
        /// Creates a repeating timer that fires continuously at the specified interval, based on clock time.
        /// </summary>
        /// <param name="kind">The calendar type (UTC or local system time) to base the timer on.</param>
        /// <param name="interval">The time interval between timer firings.</param>
        /// <param name="action">The action to invoke each time the timer fires.</param>
        /// <returns>A Timer instance representing this timer.</returns>
        public Timer CreateClockTimer(DateTimeKind kind, TimeSpan interval, Action action)
        {
            return CreateClockTimer(kind, TimeSpan.Zero, interval, action);
        }

        /// <summary>
        /// Creates a repeating timer that fires continuously at the specified interval, based on clock time with a given daily offset.
        /// </summary>
        /// <param name="kind">The calendar type (UTC or local system time) to base the timer on.</param>
        /// <param name="offset">The time offset from midnight in the specified calendar.</param>
        /// <param name="interval">The time interval between timer firings.</param>
        /// <param name="action">The action to invoke each time the timer fires.</param>
        /// <returns>A Timer instance representing this timer.</returns>
        public Timer CreateClockTimer(DateTimeKind kind, TimeSpan offset, TimeSpan interval, Action action)
        {
            // Unspecified falls back to local time, matching how ClockTimer treats such values.
            if (kind == DateTimeKind.Unspecified)
                kind = DateTimeKind.Local;

            DateTime now;
            switch (kind)
            {
                case DateTimeKind.Utc:
                    now = DateTime.UtcNow;
                    break;
                case DateTimeKind.Local:
                    now = DateTime.Now;
                    break;
                default:
                    return null;
            }

            // The first fire is the earliest of midnight + offset + k * interval that is not
            // before now. For example, offset 6h, interval 8h and now 15:00 gives 06:00, then
            // 14:00, then 22:00. A time exactly equal to now is kept.
            var fireTime = now.Date.Add(offset);
            while (fireTime.CompareTo(now) < 0)
                fireTime = fireTime.Add(interval);

            return CreateClockTimer(fireTime, interval, action);
        }

        /// <summary>
        /// Creates a repeating timer that fires at the specified time and continues to fire continuously at the specified interval.
        /// </summary>
        /// <param name="fireTime">The time to fire for the first time.</param>
        /// <param name="interval">The time interval between timer firings after the first.</param>
        /// <param name="action">The action to invoke each time the timer fires.</param>
        /// <returns>A Timer instance representing this timer.</returns>
        public Timer CreateClockTimer(DateTime fireTime, TimeSpan interval, Action action)
        {
            ClockTimer timer = new ClockTimer(fireTime, interval, action);
            AddClockTimerToSchedule(timer);
            return timer;
        }

        /// <summary>
        /// Creates a one-time timer that fires once at the specified time.
        /// </summary>
        /// <param name="fireTime">The time for this timer to fire.</param>
        /// <param name="action">The action to invoke when the timer fires.</param>
        /// <returns>A Timer instance representing this timer.</returns>
        public Timer CreateClockTimer(DateTime fireTime, Action action)
        {
            ClockTimer timer = new ClockTimer(fireTime, action);
            AddClockTimerToSchedule(timer);
            return timer;
        }

        private void AddClockTimerToSchedule(ClockTimer timer)
        {
            var fireTime = timer.FireTime;
            if (fireTime.Kind == DateTimeKind.Unspecified)
            {
                // Assume local time when time has unspecified kind.
                fireTime = new DateTime(fireTime.Ticks, DateTimeKind.Local);
            }
            switch (fireTime.Kind)
            {
                case DateTimeKind.Utc:
                    _utcClockTimers.Add(timer);
                    _utcClockTimersDirty = true;
                    break;
                case DateTimeKind.Local:
                    _localClockTimers.Add(timer);
                    _localClockTimersDirty = true;
                    break;
            }
        }

        private void FireGameTimers(ref bool dirty, List<GameTimer> timers)
        {
            if (timers == null)
                return;
            if (dirty)
            {
                // The list is sorted only when a fire time changed or a timer was added since the
                // last pass.
                timers.Sort();
                dirty = false;
            }
            for (int i = 0; i < timers.Count; i++)
            {
                var timer = timers[i];
                // The list is sorted, so the first timer not yet due ends the pass.
                if (timer.FireTime > UnityEngine.Time.time)
                    break;
                if (timer.Action != null)
                    timer.Action();
                if (timer.Repeating)
                {
                    // A timer that fell more than one interval behind is moved up to now instead
                    // of catching up, so it fires at most once per frame. For example, fire time
                    // 10, interval 0.5 and time 12 gives a next fire time of 12, not 10.5.
                    timer.FireTime += timer.Interval;
                    if (timer.FireTime < UnityEngine.Time.time)
                        timer.FireTime = UnityEngine.Time.time;
                }
                else
                {
                    timer.Cancel();
                    // Cancel takes the timer out of this list, so the next one is now at i.
                    i--;
                }
            }
        }

        private void FireClockTimers(ref bool dirty, List<ClockTimer> timers, DateTime now)
        {
            if (timers == null)
                return;
            if (dirty)
            {
                timers.Sort();
                dirty = false;
            }
            for (int i = 0; i < timers.Count; i++)
            {
                var timer = timers[i];
                if (timer.FireTime.CompareTo(now) > 0)
                    break;
                if (timer.Action != null)
                    timer.Action();
                if (timer.Repeating)
                {
                    // Occurrences missed while the app was not updating are skipped, not fired.
                    // For example, 09:00 with a 1h interval and now 11:30 moves on to 12:00.
                    do
                    {
                        timer.FireTime = timer.FireTime.Add(timer.Interval);
                    } while (timer.FireTime.CompareTo(now) <= 0);
                }
                else
                {
                    timer.Cancel();
                    // Cancel takes the timer out of this list, so the next one is now at i.
                    i--;
                }
            }
        }

        private void CancelTimers<T>(List<T> timers) where T : Timer
        {
            if (timers == null)
                return;
            // Cancel removes each timer from this same list, so the loop runs over a copy to avoid
            // changing the list while enumerating it.
            var copyList = new List<Timer>(timers.Count);
            foreach (var timer in timers)
                copyList.Add(timer);
            foreach (var timer in copyList)
                timer.Cancel();
            timers.Clear();
        }
    }
}
