/*
 * Defines the AppLog table row for sqlite-net; the database assigns AppLogId on insert because the
 * key is auto-incremented.
 */
using System;
using SQLite;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("AppLog")]
    public class AppLog
    {
        [PrimaryKey, AutoIncrement]
        public int AppLogId { get; set; }
        public DateTime LogDate { get; set; }
        public long? EmployeeId { get; set; }
        public string LogType { get; set; }
        public string Context { get; set; }
        public string Message { get; set; }
    }
}
