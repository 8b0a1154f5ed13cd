using System;

namespace LanvoRix
{
    /// <summary>
    /// A timer handed out by TimerManager. Cancel stops it from firing again.
    /// </summary>
    public abstract class Timer
    {
        protected bool _cancelled;

        public Action Action { get; private set; }

        protected Timer(Action action)
        {
            Action = action;
        }

        public virtual void Cancel()
        {
            _cancelled = true;
        }
    }
}
