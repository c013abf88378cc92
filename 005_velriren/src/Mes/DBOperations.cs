/*
 * Runs the message-box database operations as transaction objects. DBInit reconciles the
 * configured tables with those already in the SQLite file. DBInsert, DBUpdate and DBDelete change
 * rows in one table, and DBQuery reads rows back. Each operation takes its DatabaseManager from
 * the inherited manager field, so it has to run after that field is set. Each writing operation
 * reports the change in row count through DatabaseTable.OnTableUpdate: a positive count for
 * inserts and a negative count for deletes, which lets the table keep its message count without
 * re-counting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using SQLite;

using VelriRen.Data;
using VelriRen.App;
using VelriRen.Log;
using VelriRen.Session;

namespace VelriRen.Mes
{
    public class DBDelete : Transaction
    {
        /// <summary>
        /// The table this operation works on; its Name is put directly into the SQL text.
        /// </summary>
        private DatabaseTable table;

        /// <summary>
        /// ID of a single message to delete; -1 means none is chosen.
        /// </summary>
        public int Id = -1;

        /// <summary>
        /// Number of oldest messages to delete; this takes precedence over Id when it is above
        /// zero.
        /// </summary>
        public int Oldest = -1;

        public DBDelete(DatabaseTable t)
            : base("Delete_" + t.Name)
        {
            Cacheable = CACHE_NEVER;
            table = t;
        }

        /// <summary>
        /// Picks one of three modes: Oldest &gt; 0 trims the oldest rows, else a set Id deletes one
        /// row, else every row is deleted. For example, Oldest = 3 deletes the three rows with the
        /// smallest Timestamp, ExecuteAsync returns 3, and the table gets OnTableUpdate(-3).
        /// </summary>
        public async override Task<LogEvent> Execute(Logger log)
        {
            int i;
            DatabaseManager db = manager as DatabaseManager;

            if (Oldest > 0)
            {
                log.Debug("Delete # oldest messages from box $", table.Name, Oldest);
                i = await db.ExecuteAsync(String.Format("DELETE FROM {0} WHERE ID IN(SELECT ID FROM {1} ORDER BY Timestamp ASC LIMIT {2})", table.Name, table.Name, Oldest));
            }
            else if (Id != -1)
            {
                log.Debug("Delete message # from box $", table.Name, Id);
                i = await db.ExecuteAsync(String.Format("DELETE FROM {0} WHERE ID = {1}", table.Name, Id));
            }
            else
            {
                log.Debug("Delete all messages from box $", table.Name, 0);
                i = await db.ExecuteAsync("DELETE FROM " + table.Name);
            }

            Timestamp = DateTime.UtcNow.Ticks;
            // ExecuteAsync returns the number of rows removed, so negating it turns the result
            // into a decrease in the table's count.
            table.OnTableUpdate(i * -1);

            return new LogEvent(null, null, "Delete completed", RESULT_OK);
        }
    }


    public class DBInit : Transaction
    {
        private IList<DatabaseTable> tables;

        public DBInit(IList<DatabaseTable> tabs) 
            : base("DBInit")
        {
            Cacheable = CACHE_NEVER;
            tables = tabs;
        }

        public async override Task<LogEvent> Execute(Logger log)
        {
            DatabaseManager db = manager as DatabaseManager;

            // Reads the names of all tables that already exist, so each configured table is either
            // counted or created.
            List<TableDef> extTables = await db.QueryAsync<TableDef>("SELECT name FROM sqlite_master WHERE type = 'table'");
            if (extTables == null)
                extTables = new List<TableDef>();

            log.Info("Database opened, has # tables", null, extTables.Count);
            foreach (DatabaseTable t in tables)
            {
                int i = -1;
                // Keeps the index of the matching existing table. If more than one name matches,
                // the last match wins.
                for (int j = 0; j < extTables.Count; j++)
                {
                    if (extTables[j].name == t.Name)
                        i = j;
                }

                if (i > -1)
                {
                    int count = await db.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM " + t.Name);
                    log.Info("Found table for topic $ with # messages", t.Name, count);
                    // Removing the match leaves only the tables in extTables that no configured
                    // topic uses, and the loop below handles those.
                    extTables.RemoveAt(i);
                    t.OnInit(count);
                }
                else
                {
                    log.Info("No table found for topic $, will create", t.Name);
                    i = await db.ExecuteAsync(t.CreateSql());
                    // A table that was just created starts with zero messages.
                    t.OnInit(0);
                }
            }

            foreach (TableDef d in extTables)
            {
                // Only the legacy UserMessage table is dropped; any other leftover table is only
                // logged.
                if (d.name == "UserMessage")
                {
                    log.Debug("Found old table UserMessage - will delete");
                    await db.ExecuteAsync("DROP TABLE UserMessage");
                }
                else
                    log.Debug("Message database has non-topic table $", d.name);
            }

            return new LogEvent(null, null, "Init completed", RESULT_OK);
        }
    }


    public class DBInsert : Transaction
    {
        private DatabaseTable table;

        public UserMessage Item;

        public DBInsert(DatabaseTable t) 
            : base("Insert_" + t.Name)
        {
            Cacheable = CACHE_NEVER;
            table = t;
        }

        public async override Task<LogEvent> Execute(Logger log)
        {
            log.Debug("Insert new message # in DB for topic $", table.Name, Item.ID);
            DatabaseManager db = manager as DatabaseManager;

            // Data is passed to SerializeData before the insert, whose bound values include
            // DataStr.
            if (Item.Data != null)
                db.SerializeData(Item);

            StringBuilder b = new StringBuilder();
            b.Append("INSERT INTO ").Append(table.Name);
            b.Append("(ID, Status, Timestamp, Module, Priority, IsError, Category, Event, Content, Code, DataStr)");
            b.Append("VALUES(?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");

            // The values are bound to the ? placeholders in the same order as the column list
            // above, so a column added there needs a value at the same position here.
            int i = await db.ExecuteAsync(b.ToString(), 
                Item.ID, (int)Item.Status, Item.Timestamp, Item.Module, Item.Priority, Item.IsError, 
                Item.Category, Item.Event, Item.Content, Item.Code, Item.DataStr);

            Timestamp = DateTime.UtcNow.Ticks;
            // Passes the number of inserted rows, normally 1, as a positive change.
            table.OnTableUpdate(i);
            return new LogEvent(null, null, "Insert completed", RESULT_OK);
        }
    }


    public class DBQuery : DataQuery<List<UserMessage>>
    {
        private string table;

        /// <summary>
        /// When set, this selects one message by ID and the Filter is ignored.
        /// </summary>
        public int MesId = -1;

        public IUserMesFilter Filter;

        /// <summary>
        /// When true, each row with a DataStr is passed to DeserializeData after the query.
        /// </summary>
        public bool ParseData;

        public DBQuery(string tableName) 
            : base("Get_" + tableName)
        {
            Cacheable = CACHE_NEVER;
            table = tableName;
        }

        protected async override Task<LogEvent> ExecuteQuery(Logger log)
        {
            DatabaseManager db = manager as DatabaseManager;

            StringBuilder b = new StringBuilder();
            b.Append("SELECT * FROM ").Append(table);
            // With neither MesId nor Filter set, the query returns the whole table.
            if (MesId != -1)
            {
                b.Append(" WHERE ID = ").Append(MesId);
            }
            else if (Filter != null)
            {
                b.Append(" WHERE ");
                // The filter appends its own condition after the WHERE added here.
                Filter.GetSql(b);
            }

            Data = await db.QueryAsync<UserMessage>(b.ToString());

            if (Data != null && ParseData)
            {
                foreach (UserMessage m in Data)
                {
                    if (m.DataStr != null)
                        db.DeserializeData(m);
                }
            }

            Timestamp = DateTime.UtcNow.Ticks;
            // The result is pushed to the listener under DataName, which is where callers such as
            // list views receive the rows.
            if (queryListener != null)
                queryListener.OnQueryData(DataName, Data);
            return new LogEvent(null, null, "Query completed", RESULT_OK);
        }
    }


    public class DBUpdate : Transaction
    {
        private DatabaseTable table;

        public IList<UserMessage> Items;

        /// <summary>
        /// Messages whose Status ranks above this value are deleted rather than updated. The
        /// comparison uses the enum's numeric order.
        /// </summary>
        public UserMessage.MesStatus DeleteStatus = UserMessage.MesStatus.Read;

        public DBUpdate(DatabaseTable t)
            : base("Update_" + t.Name)
        {
            Cacheable = CACHE_NEVER;
            table = t;
        }

        public async override Task<LogEvent> Execute(Logger log)
        {
            int count = 0;
            DatabaseManager db = manager as DatabaseManager;

            foreach (UserMessage m in Items)
            {
                // For example, with the default Read, a message whose Status ranks after Read is
                // deleted and one at Read or below has its Status written back.
                if (m.Status > DeleteStatus)
                {
                    int i = count;
                    int j = await db.ExecuteAsync(String.Format("DELETE FROM {0} WHERE ID = {1}", table.Name, m.ID));
                    // Subtracts the rows deleted. For example, two deletions of one row each leave
                    // count at -2, while status updates leave count unchanged.
                    count = i - j;
                }
                else
                    await db.ExecuteAsync(String.Format("UPDATE {0} SET Status = {1} WHERE ID = {2}", table.Name, (int)m.Status, m.ID));
            }

            Timestamp = DateTime.UtcNow.Ticks;
            table.OnTableUpdate(count);

            return new LogEvent(null, null, "Update completed", RESULT_OK);
        }
    }
}
