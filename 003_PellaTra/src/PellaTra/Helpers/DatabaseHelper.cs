/*
 * Gives each managed thread its own SQLiteConnection to one database file in the app's files
 * folder. A connection is opened and its tables created on the first Connection access from a
 * thread, and then cached by thread id. CloseAllConnections drops cached connections, and the next
 * access on those threads opens new ones. The instance is a process-wide singleton built by the
 * first GetInstance call.
 */
using Android.Content;
using Android.OS;
using SQLite;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace PellaTra.Helpers
{
    public class DatabaseHelper
    {
        /// <summary>
        /// Once set, later GetInstance calls return this instance and ignore their arguments.
        /// </summary>
        private static DatabaseHelper _Instance;
        private readonly Context _Context;
        private readonly string _DbName;
        /// <summary>
        /// Every type in namespace PellaTra.Db that carries [Table], found once by reflection.
        /// </summary>
        private readonly Type[] _Tables;
        /// <summary>
        /// Records the thread id the last time a connection was opened on the main looper; it stays
        /// 0 until then.
        /// </summary>
        private int _UiThreadId;
        private readonly ConcurrentDictionary<int, SQLiteConnection> _Connections = new ConcurrentDictionary<int, SQLiteConnection>();

        private DatabaseHelper(Context context, Assembly assembly, string dbName)
        {
            _Context = context;
            _DbName = dbName;
            _Tables = assembly.GetTypes().Where(t => t.Namespace == "PellaTra.Db" && t.GetCustomAttribute<TableAttribute>() != null).ToArray();
        }

        public static DatabaseHelper GetInstance(Context context, Assembly assembly, string dbName)
        {
            // Only the first call's context, assembly and name are used.
            return _Instance ??= new DatabaseHelper(context, assembly, dbName);
        }

        public SQLiteConnection Connection
        {
            get
            {
                // The path is rebuilt on every access, so if it changes, the cached connection is
                // closed and replaced.
                var path = Path.Combine(_Context.FilesDir.AbsolutePath, _DbName);
                var id = Thread.CurrentThread.ManagedThreadId;
                // On a miss, connection is null, so the Close below is skipped.
                if (_Connections.TryGetValue(id, out var connection) && connection.DatabasePath == path)
                {
                    return connection;
                }
                connection?.Close();
                // Replaces any entry for this thread with the newly opened connection.
                return _Connections[id] = Open(path);
            }
        }

        private SQLiteConnection Open(string path)
        {
            // Marks the main thread so CloseAllConnections(false) can spare its connection.
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                _UiThreadId = Thread.CurrentThread.ManagedThreadId;
            }
            // A busy file makes sqlite-net wait up to 10 seconds for the lock before failing.
            var connection = new SQLiteConnection(path) { BusyTimeout = TimeSpan.FromSeconds(10) };
            foreach (var table in _Tables)
            {
                // CreateTable creates missing tables and adds missing columns, and runs for each
                // table on every new connection.
                connection.CreateTable(table);
            }
            return connection;
        }

        /// <summary>
        /// Empties every mapped table but keeps the schema, using the calling thread's connection.
        /// </summary>
        public void DeleteAll()
        {
            foreach (var table in _Tables)
            {
                Connection.DeleteAll(Connection.GetMapping(table));
            }
        }

        public void CloseAllConnections(bool includingUiThread)
        {
            // The keys are copied to a list first, so removing entries does not disturb the loop.
            // With the UI thread as 1 and workers 5 and 9, false closes 5 and 9 and keeps 1.
            foreach (var id in _Connections.Keys.Where(id => includingUiThread || id != _UiThreadId).ToList())
            {
                // TryRemove skips an id another thread has already removed, so no connection is
                // closed twice.
                if (_Connections.TryRemove(id, out var connection))
                {
                    connection.Close();
                }
            }
        }
    }
}
