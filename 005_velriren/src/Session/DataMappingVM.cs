/*
 * Runs a query that returns a list of source records, maps each record to a view item and pushes
 * the sorted result to the view listener. OnViewShown builds the query from the controller's data
 * layer, registers this object as its listener and runs it. OnQueryData receives the results, and
 * OnViewHidden detaches. Refresh reuses the mapped list while the query reports its data as still
 * valid, and otherwise reruns the query.
 */
using System;
using System.Collections.Generic;
using VelriRen.App;
using VelriRen.Util;

namespace VelriRen.Session
{
    public abstract class DataMappingVM<Q, T> : DataViewModel<IList<T>>, IQueryListener<IList<Q>>, ITransactionListener
    {
        protected DataQuery<IList<Q>> query;
        protected IList<T> data;

        public override bool IsActive
        {
            get
            {
                // Reads as inactive whenever no query is held, for example before the view is
                // shown or after it is hidden.
                if (query != null) 
                { 
                    return query.IsActive();
                }

                return false;
            }
        }

        public DataMappingVM(ModuleController mc, string id) : base(mc, id)
        {
        }

        /// <summary>
        /// Hook called before every run, both on show and on refresh, so subclasses can set query
        /// parameters. The base version does nothing.
        /// </summary>
        protected virtual void UpdateQuery(DataQuery<IList<Q>> q)
        {
        }

        protected abstract DataQuery<IList<Q>> GetQuery(IDataLayer dl);

        protected abstract T CreateItem(Q source);

        public override void OnViewShown(IViewGUI view)
        {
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

            // Reached when there is no data layer or GetQuery returned null. The view then gets no
            // data, and Refresh will only warn.
            if (query == null) 
            {
                Controller.Log.Warn("DataMappingVM $ does not have a query in SetView", ViewId, 0);
            }
        }

        public override void OnViewHidden()
        {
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
                Controller.Log.Warn("DataMappingVM $ does not have a query in Refresh", ViewId, 0);
                return;
            }

            UpdateQuery(query);

            // Both checks are needed: the query's data can still be valid while no mapping has run
            // yet, which leaves data null.
            if (query.IsDataValid() && data != null) 
            {            
                listener?.OnViewData(data);
                OnTransactionStatus(query.DataName, query.Status);
            }
            else
            {
                query.Cancel(false);
                query.Run();
            }
        }

        /// <summary>
        /// Default method of mapping results, there maybe a more efficient way!
        /// </summary>
        /// <param name="qdata"></param>
        public virtual void OnQueryData(string name, IList<Q> qdata)
        {
            List<T> cData = new List<T>();

            // A null result still publishes an empty list.
            if (qdata != null)
            {
                foreach (Q s in qdata)
                {
                    // Records that map to null are dropped, so the view list can be shorter than
                    // the query result.
                    T row = CreateItem(s);
                    if (row != null) cData.Add(row);
                }

                // The sort uses the default comparison of T, so item order comes from T rather
                // than from the query.
                cData.Sort();
            }

            data = cData;
            listener?.OnViewData(data);
        }

        public virtual void OnTransactionStatus(string name, int status)
        {
            if (listener != null)
            {
                // The WORKING bit marks a run in progress. Only the low byte of status reaches
                // StatusCatFromFlags.
                bool updating = (status & ProcessState.WORKING) != 0;
                listener.OnViewStatus(ServiceStatus.StatusCatFromFlags((byte) status), updating);
            }
        }
    }
}
