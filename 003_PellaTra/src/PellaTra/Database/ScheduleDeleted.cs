/*
 * Maps the ScheduleDeleted table for sqlite-net, keyed by ScheduleId. It derives from
 * Java.Lang.Object so instances can pass into Android APIs that expect Java objects.
 */
using Java.Lang;
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("ScheduleDeleted")]
    public class ScheduleDeleted : Java.Lang.Object
    {
        [PrimaryKey]
        public long ScheduleId { get; set; }
        public long EmployeeId { get; set; }
        public Guid? SiteUniqueId { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string SecondaryCarerName { get; set; }
    }
}
