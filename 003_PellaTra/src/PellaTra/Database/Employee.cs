/*
 * Maps the Employee table for sqlite-net, one row per employee keyed by a caller-assigned
 * EmployeeId, holding name, contact, PIN and permission flags.
 */
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("Employee")]
    public class Employee
    {
        /// <summary>
        /// Not auto-incremented, so EmployeeId must be set before insert and must not repeat.
        /// </summary>
        [PrimaryKey]
        public long EmployeeId { get; set; }
        public Guid PeopleUniqueId { get; set; }
        public string EmployeeName { get; set; }
        /// <summary>
        /// Stored as an int, so any leading zeros of a PIN are not kept.
        /// </summary>
        public int PinNo { get; set; }
        public short AutologoutHours { get; set; }
        public bool IsTripActive { get; set; }
        public bool IsTripInSync { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsBiotouchEnroller { get; set; }
        public bool IsActive { get; set; }
        public long RvNo { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
    }
}
