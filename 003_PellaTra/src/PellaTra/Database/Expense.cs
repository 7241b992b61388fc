using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("Expense")]
    public class Expense
    {
        [PrimaryKey, AutoIncrement]
        public int ExpenseId { get; set; }
        public long RemoteId { get; set; }
        public long EmployeeId { get; set; }
        public int ExpenseTypeId { get; set; }
        public decimal Value { get; set; }
        public string Notes { get; set; }
        public DateTime Date { get; set; }
        public long? SiteId { get; set; }
        public short Status { get; set; }
        public DateTime? StatusDate { get; set; }
        public long RvNo { get; set; }
        public bool IsInSync { get; set; }
    }
}
