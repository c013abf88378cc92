using System;

namespace VelriRen.Util
{
    /// <summary>
    /// A state that runs a process when entered and reports its progress through Status flags:
    /// RUNNABLE (run requested), BUSY (running, its progress is shown), ERROR (failed), WORKING,
    /// INDETERMINATE (progress of unknown length).
    /// </summary>
    public class ProcessState : State
    {
        public const int RUNNABLE = 1;
        public const int BUSY = 2;
        /// <summary>
        /// VISIBLE is the same bit as BUSY, so setting or clearing one does the same to the other.
        /// </summary>
        public const int VISIBLE = BUSY;
        public const int ERROR = 4;
        public const int WORKING = 16;
        public const int INDETERMINATE = 64;

        public virtual int Status { get; set; }
        public string StatusText { get; set; }
        public string CloseLabel { get; set; }

        public Action<ProcessState> OnRun;
        public Action<ProcessState> OnUpdate;
        public Action<ProcessState> OnCancel;
        public Action<ProcessState> OnError;
        public Action<ProcessState> OnSuccess;

        public ProcessState(int id, string name) : base(id, name)
        {
        }

        protected override void Enter(State oldState)
        {
            base.Enter(oldState);
            Run();
        }

        public virtual void Run()
        {
            // Sets BUSY and clears any ERROR from an earlier attempt. RUNNABLE, WORKING and
            // INDETERMINATE are kept.
            Status = (Status | BUSY) & ~ERROR;
            OnRun?.Invoke(this);
            OnUpdate?.Invoke(this);
        }

        public virtual void Cancel()
        {
            // Only BUSY is cleared, so an ERROR set before the cancel survives and Close then
            // reports failure.
            Status &= ~BUSY;
            OnCancel?.Invoke(this);
            OnUpdate?.Invoke(this);
        }

        public void Success()
        {
            Status &= ~(BUSY | ERROR);
            OnSuccess?.Invoke(this);
            OnUpdate?.Invoke(this);
        }

        public void Error()
        {
            // BUSY and ERROR change in one assignment, so OnError and OnUpdate never see both set.
            Status = (Status & ~BUSY) | ERROR;
            OnError?.Invoke(this);
            OnUpdate?.Invoke(this);
        }

        public bool CanCancel()
        {
            return (Status & BUSY) != 0;
        }

        /// <summary>
        /// Closing a busy process cancels it; the close handler learns whether it succeeded.
        /// </summary>
        public void Close()
        {
            // busy is read before Cancel clears it, so closing a running process always reports
            // false to OnClose.
            bool busy = (Status & BUSY) != 0;
            if (busy)
                Cancel();
            // Success means not running and no ERROR. A process that never ran also counts as a
            // success.
            OnClose?.Invoke(this, !busy && (Status & ERROR) == 0);
        }
    }

    /// <summary>
    /// Status values a process is given before it runs.
    /// </summary>
    public static class ProcessStatus
    {
        /// <summary>Waiting for a result of unknown length.</summary>
        public const int Wait = ProcessState.INDETERMINATE;
    }
}
