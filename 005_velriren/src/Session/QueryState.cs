/*
 * A TransactionState that builds a DataQuery through MakeQuery, runs it on the module's data
 * layer, and forwards each result to OnData. The query is also stored as the base transaction so
 * status reporting covers it.
 */
using System;
using VelriRen.App;
using VelriRen.Util;

namespace VelriRen.Session
{
    public class QueryState<T> : TransactionState,IQueryListener<T>, ITransactionListener
    {
        protected DataQuery<T> query;
        public Func<IDataLayer, DataQuery<T>> MakeQuery;
        public Action<QueryState<T>, T> OnData;

        public QueryState(int id, string name, ModuleController mc) : base(id, name, mc) { }

        /// <summary>
        /// MakeQuery must be set before Run. Assigning the query to trans makes the inherited
        /// Status include the query's flags.
        /// </summary>
        public override void Run()
        {
            IDataLayer dl = module.GetDataLayer();

            query = MakeQuery(dl);
            query.SetQueryListener(this);
            trans = query;
            dl.RunTransaction(query);
        }

        /// <summary>
        /// Detaching the listener stops any late results from reaching OnData after a cancel.
        /// Unlike the base Cancel, this works when Run never ran.
        /// </summary>
        public override void Cancel()
        {
            if (query != null)
                query.SetQueryListener(null);
            query = null;
            trans = null;
            OnCancel?.Invoke(this);
            OnUpdate?.Invoke(this);
        }

        public void OnQueryData(string name, T data) { OnData?.Invoke(this, data); }

    }
}
