/*
 * Base for queries that keep their last result in Data and treat it as fresh for DataValidTime
 * milliseconds. Execute hands the held data to the query listener while it is fresh, and otherwise
 * runs the subclass's ExecuteQuery. An error status always forces a fresh run.
 */
using System;
using System.Threading.Tasks;
using VelriRen.App;
using VelriRen.Log;

namespace VelriRen.Session
{
    public abstract class DataQuery<T> : Transaction
    {
        public T Data { get; set; }
        /// <summary>
        /// Freshness window in milliseconds; the default of 10000 is ten seconds.
        /// </summary>
        public int DataValidTime { get; set; } = 10000;
        protected IQueryListener<T> queryListener;
        
        public DataQuery(String name) : base(name)
        {
        }

        public void SetQueryListener(IQueryListener<T> ql)
        {
            // Clearing the listener also cancels the query, so a detached view model stops
            // receiving results.
            if (ql == null)
            {
                Cancel(false);
            }

            listener = ql;
            queryListener = ql;
        }

        public override void SetListener(ITransactionListener l)
        {
            // Routes query listeners through SetQueryListener so that both listener fields stay in
            // step.
            if (l is IQueryListener<T> ql)
            {
                SetQueryListener(ql);
            }
            else
            {
                base.SetListener(l);
            }
        }

        public bool IsDataValid()
        {
            // Age is the tick difference converted to milliseconds. For example, a timestamp 4000
            // ms old gives 4000 < 10000, so the data is valid. A zero timestamp gives a huge age,
            // so the data is invalid.
            return ((DateTime.UtcNow.Ticks - Timestamp) / TimeSpan.TicksPerMillisecond) < DataValidTime;
        }

        public override void Reset()
        {
            base.Reset();
            this.Data = default(T);
        }

        protected abstract Task<LogEvent> ExecuteQuery(Logger log);

        public override async Task<LogEvent> Execute(Logger log)
        {
            if ((Status & TRANS_ERROR) != 0)
            {
                // Zeroing the timestamp makes the age check below fail, so a failed query is never
                // answered from its held data.
                Timestamp = 0L;
            }

            long age = (DateTime.UtcNow.Ticks - Timestamp) / TimeSpan.TicksPerMillisecond;

            if (age < DataValidTime)
            {
                log.Debug("Query $ returning existing data at age # ms", DataName, (int)age);

                if (queryListener != null)
                {
                    queryListener.OnQueryData(DataName, Data);
                }

                return new LogEvent(null, null, "Returned cached data", RESULT_OK);                
            }

            return await ExecuteQuery(log);
        }
    }
}
