// Stand-in for SQLiteNetExtensions.Extensions.WriteOperations: inserts the object itself (no callers mark child lists).
using SQLite;

namespace SQLiteNetExtensions.Extensions
{
    public static class WriteOperations
    {
        public static int InsertWithChildren(this SQLiteConnection connection, object element)
        {
            return connection.Insert(element);
        }

        public static int InsertOrReplaceWithChildren(this SQLiteConnection connection, object element)
        {
            return connection.InsertOrReplace(element);
        }
    }
}
