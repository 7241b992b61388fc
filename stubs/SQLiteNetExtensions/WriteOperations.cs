// Stand-in for SQLiteNetExtensions.Extensions.WriteOperations: inserts the object itself (no callers mark child lists);
// as its callers read it, 0 means the row was written.
using SQLite;

namespace SQLiteNetExtensions.Extensions
{
    public static class WriteOperations
    {
        /// <summary>
        /// In SQLiteNetExtensions this returns void and also takes a recursive flag.
        /// </summary>
        public static int InsertWithChildren(this SQLiteConnection connection, object element)
        {
            return connection.Insert(element) == 1 ? 0 : 1;
        }

        public static int InsertOrReplaceWithChildren(this SQLiteConnection connection, object element)
        {
            return connection.InsertOrReplace(element) == 1 ? 0 : 1;
        }
    }
}
