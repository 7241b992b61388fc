/*
 * Maps the ExpenseType lookup table for sqlite-net; ExpenseTypeId is caller-assigned and each id
 * may appear only once.
 */
using SQLite;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("ExpenseType")]
    public class ExpenseType
    {
        [PrimaryKey]
        public int ExpenseTypeId { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public long RvNo { get; set; }
        public bool Active { get; set; }
        public string Name { get; set; }
    }
}
