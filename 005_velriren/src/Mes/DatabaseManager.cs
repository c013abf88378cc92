/*
 * Opens one shared SQLite async connection to a database file in the app data directory and passes
 * queries straight through to it. It also converts a UserMessage's Data to a JSON string in
 * DataStr and back, so message content can be stored in a text column. The constructor hands the
 * name "Mesbox" and the logger to the DataTransMan base. The connection is opened once here and
 * kept for the object's lifetime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using SQLite;

using VelriRen.Session;
using VelriRen.Data;
using VelriRen.Log;
using VelriRen.Data.Node;

namespace VelriRen.Mes
{
    public class TableDef {
        public string name { get; set; }
        public string type { get; set; }
    }

    public class DatabaseManager : DataTransMan
    {
        /// <summary>
        /// The path is rebuilt on every read by joining the platform app data directory with
        /// Filename.
        /// </summary>
        public static String DatabasePath
        {
            get
            {
                var basePath = Xamarin.Essentials.FileSystem.AppDataDirectory;
                return Path.Combine(basePath, Filename);
            }
        }

        public const string Filename = "Mesbox.db3";

        /// <summary>
        /// FullMutex makes SQLite serialize access to the connection, so calls arriving from
        /// several threads run one at a time.
        /// </summary>
        public const SQLiteOpenFlags Flags = 
            // open the database in read/write mode
            SQLiteOpenFlags.ReadWrite |
            // create the database if it doesn't exist
            SQLiteOpenFlags.Create |
            // enable multi-threaded database access
            SQLiteOpenFlags.FullMutex;



        SQLiteAsyncConnection database;

        JsonSerializer jsonSerializer;

        public DatabaseManager(Logger l) : base("Mesbox", l, null)
        {
            // The third argument is sqlite-net's storeDateTimeAsTicks flag, so DateTime values are
            // stored as tick counts.
            database = new SQLiteAsyncConnection(DatabasePath, Flags, true);

            jsonSerializer = new JsonSerializer();
        }

        /// <summary>
        /// The JSON goes through a MemoryStream. The writer must be flushed because StreamWriter
        /// buffers, and the stream must be rewound to position 0, or ReadToEnd returns nothing.
        /// Data is left set alongside the new DataStr.
        /// </summary>
        public void SerializeData(UserMessage item)
        {
            MemoryStream datastr = new MemoryStream();
            var strw = new StreamWriter(datastr);
            jsonSerializer.Serialize(item.Data, strw);
            strw.Flush();
            datastr.Seek(0, SeekOrigin.Begin);
            var strr = new StreamReader(datastr);
            
            item.DataStr = strr.ReadToEnd();
        }

        /// <summary>
        /// Reverses SerializeData by encoding DataStr as UTF-8 and parsing it back into Data.
        /// DataStr is then cleared, so after the call only Data holds the content.
        /// </summary>
        public void DeserializeData(UserMessage item)
        {
            MemoryStream datastr = new MemoryStream(new UTF8Encoding().GetBytes(item.DataStr));
            ParseResult model = jsonSerializer.DeSerialize(new StreamReader(datastr));

            item.Data = model.Data;
            item.DataStr = null;
        }


        // Trying to wrap the connection to allow querying from any connection 
        public Task<List<T>> QueryAsync<T>(string query, params object[] args) where T : new()
        {
            return database.QueryAsync<T>(query, args);
        }

        public Task<int> ExecuteAsync(string query, params object[] args)
        {
            return database.ExecuteAsync(query, args);
        }

        public Task<T> ExecuteScalarAsync<T>(string query, params object[] args)
        {
            return database.ExecuteScalarAsync<T>(query, args);
        }

        /// <summary>
        /// Returns the same connection the pass-through methods use, not a new one.
        /// </summary>
        public SQLiteAsyncConnection GetConnection()
        {
            return database;
        }

    }


}
