/*
 * Base for asynchronous data-layer work. A transaction runs only through an attached IDataLayer,
 * which receives the Run, Cancel and Reset requests. Status holds ProcessState bit flags, and
 * every StatusUpdated call reports them to the listener. Schedule delays a run with a cancellable
 * timer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VelriRen.Data;
using VelriRen.Log;
using VelriRen.Util;

namespace VelriRen.App
{
    public abstract class Transaction
    {
        /// <summary>
        /// Result codes; TRANS_ERROR has the same value as RESULT_ERROR.
        /// </summary>
        public const int RESULT_OK = 0;
        public const int RESULT_CANCELED = 1;
        public const int RESULT_AUTH_ERROR = 2;
        public const int RESULT_TEMP_ERROR = 3;
        public const int RESULT_ERROR = 4;
        public const int TRANS_ERROR = 4;

        /// <summary>
        /// Cache flags are bits. CACHE_ALWAYS is 0x07, the union of finished, failed and canceled.
        /// </summary>
        public const byte CACHE_NEVER = 0;
        public const byte CACHE_FINISHED = 1;
        public const byte CACHE_FAILED = 2;
        public const byte CACHE_CANCELED = 4;
        public const byte CACHE_ALWAYS = 0x07;

        public int AccessLevel { get; set; } = 0;
        
        public int Status { get; protected internal set; }
        public int Attempts { get; protected internal set; } = 0;
        public long Timestamp { get; protected set; } = 0;

        public readonly string DataName;
        public int RefreshRate { get; set; } = 0; // in millis - no refresh
        public int RetryRate { get; set; } = 0; // for comm attempts
        /// <summary>
        /// By default only failed results are cacheable.
        /// </summary>
        public int Cacheable { get; set; } = CACHE_FAILED;
        public string ErrorMessage { get; set; } = "Transaction error";

        protected internal IDataLayer manager;
        protected internal ITransactionListener listener;
        protected internal CancellationTokenSource tokenSource;
        
        public Transaction(string name)
        {
            DataName = name;
        }

        public abstract Task<LogEvent> Execute(Logger log);

        /// <summary>
        /// Detaching the listener by passing null also cancels the transaction through its data
        /// layer.
        /// </summary>
        public virtual void SetListener(ITransactionListener l)
        {
            if (l == null)
                Cancel();
            listener = l;
        }

        public bool HasDataLayer()
        {
            return manager != null;
        }

        public bool IsActive()
        {
            return (Status & ProcessState.WORKING) != 0;
        }

        public virtual string LogString()
        {
            return DataName;
        }

        /// <summary>
        /// When the transaction is busy in a data layer, the layer is asked to cancel it and Status
        /// is left to the layer. Otherwise Status is cleared to 0 here.
        /// </summary>
        public virtual void Reset()
        {
            Attempts = 0;
            Timestamp = 0;
            if (manager != null && (Status & ProcessState.BUSY) != 0)
            {
                manager.CancelTransaction(this, false);
            }
            else
                Status = 0;
        }

        /// <summary>
        /// Throws without a data layer. A run is ignored while the BUSY bit is set, so repeated
        /// calls do not start the work twice.
        /// </summary>
        public void Run()
        {
            if (manager == null)
                throw new InvalidOperationException("Transaction must be conntected to a DataLayer to run");
            if ((Status & ProcessState.BUSY) == 0)
            {
                manager.RunTransaction(this);
            }
        }
        
        public void Cancel(bool remove=false)
        {
            if (manager != null)
            {
                manager.CancelTransaction(this, remove);
            }
        }

        protected internal void StatusUpdated()
        {
            if (listener != null)
                listener.OnTransactionStatus(DataName, Status);
        }

        /// <summary>
        /// At most one schedule can be pending, marked by a non-null tokenSource. Cancelling the
        /// token ends the wait quietly and clears it. The manager is checked again after the delay
        /// because it may have been detached during the wait.
        /// </summary>
        public async Task Schedule(int millis)
        {
            if (manager == null)
                throw new InvalidOperationException("Transaction must be conntected to a DataLayer to run");
            if (tokenSource != null)
                throw new InvalidOperationException("Transaction is running and can't be scheduled");
            tokenSource = new CancellationTokenSource();
            try
            {
                await Task.Delay(millis, tokenSource.Token);
                tokenSource = null;
                if (manager != null)
                    manager.RunTransaction(this);

            } catch (TaskCanceledException)
            {
                tokenSource = null;
            }            
        }
    }

    
}
