/*
 * Maps the Excursion table for sqlite-net; the database assigns ExcursionId on insert, while
 * RemoteId is a separate column.
 */
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("Excursion")]
    public class Excursion
    {
        [PrimaryKey, AutoIncrement]
        public int ExcursionId { get; set; }
        public long RemoteId { get; set; }
        public int TimeId { get; set; }
        public long EmployeeId { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Nullable, so an excursion row can exist with a start date and no end date.
        /// </summary>
        public DateTime? EndDate { get; set; }
        public long RvNo { get; set; }
        public bool IsInSync { get; set; }
        public int EmpId { get; set; }
        public int EndCityId { get; set; }
        public int EndKm { get; set; }
        public bool IsActive { get; set; }
        public DateTime LastUpdate { get; set; }
        public int StartCityId { get; set; }
        public int StartKm { get; set; }
        public int Status { get; set; }
    }
}
