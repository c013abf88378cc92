/*
 * A named message table that turns add, query, status-update and delete requests into transaction
 * objects and runs them through a DatabaseManager. OnStart binds the manager and OnInit sets the
 * starting row count. OnTableUpdate adjusts the count by a delta, and OnStop unbinds the manager
 * and zeroes the count. Only Add checks for a missing manager, so every other request must come
 * after OnStart. Capacity is enforced by trimming the oldest rows after an insert.
 */
using System.Collections.Generic;
using System.Runtime;
using System.Text;
using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.Session;

namespace VelriRen.Mes
{
    public class DatabaseTable : IMessageStore
    {
        public string Name { get; }

        /// <summary>
        /// Count is never read from the database here. It is only set through OnInit, OnTableUpdate
        /// and OnStop, and Add's capacity check depends on it.
        /// </summary>
        public int Count { get; private set; }

        public int Capacity { get; set; } = 100;

        /// <summary>
        /// The highest status this table accepts. Add refuses messages above it, and it is passed
        /// to updates as DeleteStatus.
        /// </summary>
        private UserMessage.MesStatus status;
        DatabaseManager db = null;

        public DatabaseTable(string name, UserMessage.MesStatus storeStatus = UserMessage.MesStatus.Read)
        {
            Name = name;
            status = storeStatus;
        }

        /// <summary>
        /// Name is appended directly into the statement. ID is an INTEGER PRIMARY KEY, so SQLite
        /// assigns it on insert, and DataStr holds the JSON form of the message data.
        /// </summary>
        public string CreateSql()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CREATE TABLE ").Append(Name).Append("(");
            sql.Append("ID INTEGER PRIMARY KEY ASC, ");
            sql.Append("Status INTEGER, ");
            sql.Append("Timestamp INTEGER, ");
            sql.Append("Module VARCHAR(64), ");
            sql.Append("Priority INTEGER, ");
            sql.Append("IsError INTEGER, ");
            sql.Append("Category VARCHAR(64), ");
            sql.Append("Event VARCHAR(255), ");
            sql.Append("Content TEXT, ");
            sql.Append("Code INTEGER, ");
            sql.Append("DataStr TEXT)");
            return sql.ToString();
        }

        public void OnStart(DatabaseManager db)
        {
            this.db = db;
        }

        public void OnInit(int rows)
        {
            this.Count = rows;
        }

        public void OnStop()
        {
            this.db = null;
            this.Count = 0;
        }

        public void OnTableUpdate(int delta)
        {
            Count += delta;
        }


        public bool Add(UserMessage item)
        {
            if (db == null)
                return false;

            // A message whose status enum value is greater than the table's status is refused
            // without queueing an insert.
            if(item.Status > status)
                return false;

            DBInsert t = new DBInsert(this);
            t.Item = item;
            db.RunTransaction(t);

            // Check for overflow of Capacity
            if (Count >= Capacity)
            {
                DBDelete dt = new DBDelete(this);
                dt.Oldest = Capacity / 10;
                db.RunTransaction(dt);
            }
            return true;
        }


        /// <summary>
        /// No filter is set and ParseData stays unset, unlike GetActive.
        /// </summary>
        public void GetAll(IQueryListener<List<UserMessage>> listener)
        {
            DBQuery fetcher = new DBQuery(Name);
            fetcher.SetQueryListener(listener);
            db.RunTransaction(fetcher);
        }


        /// <summary>
        /// Only rows with Active status are fetched, and ParseData asks the query to rebuild each
        /// message's data.
        /// </summary>
        public void GetActive(IQueryListener<List<UserMessage>> listener)
        {
            DBQuery fetcher = new DBQuery(Name);
            fetcher.Filter = new MesStatusFilter(UserMessage.MesStatus.Active);
            fetcher.ParseData = true;
            fetcher.SetQueryListener(listener);
            db.RunTransaction(fetcher);
        }


        /// <summary>
        /// Wraps the single item in a one-element list so it follows the same DBUpdate path as the
        /// list overload.
        /// </summary>
        public void UpdateStatus(UserMessage item)
        {
            DBUpdate t = new DBUpdate(this);
            t.Items = new List<UserMessage> { item };
            t.DeleteStatus = status;
            db.RunTransaction(t);
        }


        public void UpdateStatus(IList<UserMessage> items)
        {
            DBUpdate t = new DBUpdate(this);
            t.Items = items;
            t.DeleteStatus = status;
            db.RunTransaction(t);
        }


        /// <summary>
        /// A DBDelete with neither Id nor Oldest set.
        /// </summary>
        public void DeleteAll()
        {
            DBDelete t = new DBDelete(this);
            db.RunTransaction(t);
        }
        

        /// <summary>
        /// The delete targets one row by its ID.
        /// </summary>
        public void Delete(UserMessage item)
        {
            DBDelete t = new DBDelete(this);
            t.Id = item.ID;
            db.RunTransaction(t);
        }

    }

}
