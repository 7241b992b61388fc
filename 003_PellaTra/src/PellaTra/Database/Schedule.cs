/*
 * Maps the Schedule table for sqlite-net as a Java.Lang.Object subclass, so each row object can
 * also be handed to Android APIs that take Java objects.
 */
using Java.Lang;
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("Schedule")]
    public class Schedule : Java.Lang.Object
    {
        /// <summary>
        /// Caller-assigned key; ScheduleUniqueId carries a separate Guid.
        /// </summary>
        [PrimaryKey]
        public long ScheduleId { get; set; }
        public Guid ScheduleUniqueId { get; set; }
        public long EmployeeId { get; set; }
        /// <summary>
        /// SiteUniqueId, StartTime and EndTime are nullable, so a schedule may lack a site or
        /// times.
        /// </summary>
        public Guid? SiteUniqueId { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string CareType { get; set; }
        public string Notes { get; set; }
        public int MatchedTimeId { get; set; }
        public string FundingCategory { get; set; }
        public string SecondaryPeopleName { get; set; }
        public bool IsInSync { get; set; }
        public bool IsUpdated { get; set; }
        public long RvNo { get; set; }
        public string Name { get; set; }
        public int ProjektId { get; set; }
    }
}
