/*
 * Lists the messages of one message store for a list view. Refresh passes this object as the query
 * listener to GetAll, and OnQueryData sorts the rows newest first before handing them to the view.
 * Selecting a message delegates to the MesboxController. Clearing deletes all rows and shows an
 * empty list without running a new query.
 */
using System;
using System.Collections.Generic;

using VelriRen.App;
using VelriRen.Session;

namespace VelriRen.Mes
{
    public class MesListVM : DataViewModel<List<UserMessage>>, IQueryListener<List<UserMessage>>,
        ITransactionListener
    {
        private IMessageStore db;
        
        
        public override bool IsActive
        {
            get;
        }

        
        public MesListVM(ModuleController mc, string id, IMessageStore db)
            : base(mc, id)
        {
            this.db = db;
        }


        public override void OnViewShown(IViewGUI view)
        {
            Refresh();
        }


        public override void Refresh()
        {
            if (db != null)
                db.GetAll(this);
        }
        
        public virtual void OnQueryData(String name, List<UserMessage> data)
        {
            // Sorts descending by Timestamp so that the newest message comes first; a null list is
            // passed through unsorted.
            data?.Sort((a, b) => b.Timestamp.CompareTo(a.Timestamp));
            if (listener != null)
                listener.OnViewData(data);
        }
        
        public virtual void OnTransactionStatus(String name, int status)
        {
        }

        
        public void SelectMessage(UserMessage um)
        {
            (Controller as MesboxController).ShowMessage(um);
        }

        
        public void ClearDatabase()
        {
            if (db != null)
            {
                db.DeleteAll();
                Controller.Log.Info("Cleared message database for box $", db.Name);
                if (listener != null)
                    listener.OnViewData(new List<UserMessage>());
            }
        }
    }
}
