/*
 * A ProcessState that builds a Transaction through MakeTransaction, runs it on the owning module's
 * data layer, and maps its status callbacks onto OnSuccess, OnError and OnUpdate.
 */
using System;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.Util;

namespace VelriRen.Session
{
    public class TransactionState : ProcessState, ITransactionListener
    {
        protected ModuleController module;
        protected Transaction trans;
        protected int statusFlags;
        public Func<IDataLayer, Transaction> MakeTransaction;

        /// <summary>
        /// The getter ORs the live transaction's status into the state's own flags. The setter
        /// changes only the state's own flags.
        /// </summary>
        public override int Status { get {
                if (trans == null)
                    return statusFlags;
                return trans.Status | statusFlags;
            }
            set { statusFlags = value; } }

        public TransactionState(int id, string name, ModuleController mc) : base(id, name) { module = mc; }

        public override void Run()
        {
            IDataLayer dl = module.GetDataLayer();

            trans = MakeTransaction(dl);
            trans.SetListener(this);
            dl.RunTransaction(trans);
        }

        /// <summary>
        /// trans must be non-null, so Cancel is valid only after Run.
        /// </summary>
        public override void Cancel()
        {
            trans.SetListener(null);
            trans = null;
            OnCancel?.Invoke(this);
            OnUpdate?.Invoke(this);
        }

        /// <summary>
        /// A callback without the BUSY bit means the transaction has finished: TRANS_ERROR selects
        /// OnError, otherwise OnSuccess. OnUpdate fires on every callback, busy ones included.
        /// </summary>
        public void OnTransactionStatus(string name, int status)
        {
            if ((status & ProcessState.BUSY) == 0)
            {
                if ((status & Transaction.TRANS_ERROR) != 0)
                {
                    OnError?.Invoke(this);
                }
                else
                {
                    OnSuccess?.Invoke(this);
                }
            }
            OnUpdate?.Invoke(this);
        }

    }
}
