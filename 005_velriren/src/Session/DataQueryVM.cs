/*
 * Runs a data query and passes its result to the view listener unchanged, keeping the last result
 * in Data. On show it first republishes the held result, then builds, registers and runs a fresh
 * query from the controller's data layer. Hiding the view detaches and drops the query, and
 * Refresh always cancels and reruns it.
 */
using VelriRen.App;
using VelriRen.Log;
using VelriRen.Util;

namespace VelriRen.Session
{
    public abstract class DataQueryVM<T> : DataViewModel<T>, IQueryListener<T>, ITransactionListener
    {
        protected DataQuery<T> query;

        /// <summary>
        /// Outlives the query, so a reshown view gets the previous result at once.
        /// </summary>
        public T Data { get; set; }

        public override bool IsActive 
        { 
            get
            { 
                if (query != null) 
                { 
                    return query.IsActive();
                }

                return false; 
            }
        }

        public DataQueryVM(ModuleController mc, string id) : base(mc, id)
        {
        }

        protected virtual void UpdateQuery(DataQuery<T> q)
        {
        }

        protected abstract DataQuery<T> GetQuery(IDataLayer dl);

        public override void OnViewShown(IViewGUI view)
        {
            // Publishing the held result before the query runs gives the view something to display
            // while the new run is pending.
            if (Data != null) 
            {            
               listener?.OnViewData(Data);
            }
            
            IDataLayer dl = Controller.GetDataLayer();

            if (dl != null) 
            {
                query = GetQuery(dl);

                if (query != null) 
                {
                    query.SetQueryListener(this);
                    UpdateQuery(query);
                    query.Run();
                }
            }     
        }

        public override void OnViewHidden()
        {
            // Detaching also cancels the query, since DataQuery.SetQueryListener cancels on null.
            if (query != null) 
            {
                query.SetQueryListener(null);  // Stop sending messages to us
            }
            
            query = null;
        }

        public override void Refresh()
        {
            if (query == null)
            {
                Controller.Log.Warn("DataQueryVM $ does not have a query in Refresh", ViewId, 0);
                return;
            }

            if (query != null)
            {
                query.Cancel(false);
                UpdateQuery(query);
                query.Run();
            }
        }

        public virtual void OnQueryData(string name, T data)
        { 
            Data = data;

            if (listener != null)
            {
                listener.OnViewData(data);
            }
        }

        public virtual void OnTransactionStatus(string name, int status)
        {
            if (listener != null)
            {
                // Only the low byte of status is passed on; the WORKING bit marks the view as
                // updating.
                bool updating = (status & ProcessState.WORKING) != 0;
                listener.OnViewStatus(ServiceStatus.StatusCatFromFlags((byte) status), updating);
            }
        }
    }
}
