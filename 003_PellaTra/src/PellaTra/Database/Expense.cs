/*
 * Maps the Expense table for sqlite-net: one expense row with an auto-incremented local ExpenseId
 * and a separate RemoteId, plus amount, fee and refund columns.
 */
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
        /// <summary>
        /// sqlite-net declares decimal columns as float, so Value and the other decimal amounts
        /// here pass through floating point when stored and read back.
        /// </summary>
        public decimal Value { get; set; }
        public string Notes { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Nullable, so an expense need not name a site.
        /// </summary>
        public long? SiteId { get; set; }
        public short Status { get; set; }
        /// <summary>
        /// Nullable, as are RefundDate and SiteId, so these values may be absent on a row.
        /// </summary>
        public DateTime? StatusDate { get; set; }
        public long RvNo { get; set; }
        public bool IsInSync { get; set; }
        public decimal AccommodationCost { get; set; }
        public int AccommodationEmpId { get; set; }
        public decimal Amount { get; set; }
        public string CreatedFrom { get; set; }
        public string Currency { get; set; }
        public int EmpId { get; set; }
        public int EmpUnionId { get; set; }
        public int FiscalYear { get; set; }
        public int FiscalYearPeriod { get; set; }
        public bool IsActive { get; set; }
        public decimal Km { get; set; }
        public DateTime LastUpdate { get; set; }
        public decimal OtherCosts { get; set; }
        public string OtherCostsCaption { get; set; }
        public string OtherCurrency { get; set; }
        public decimal ParkingFees { get; set; }
        public decimal RefundAmount { get; set; }
        public string RefundComment { get; set; }
        public DateTime? RefundDate { get; set; }
        public decimal TaxiFees { get; set; }
        public decimal TollFees { get; set; }
    }
}
