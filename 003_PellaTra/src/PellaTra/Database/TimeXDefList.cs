/*
 * Maps one list entry, keyed by a caller-set id, that belongs to a TimeXDef through TimeXDefId.
 */
using SQLite;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("TimeXDefList")]
    public class TimeXDefList
    {
        [PrimaryKey]
        public long TimeXDefListId { get; set; }
        public long TimeXDefId { get; set; }
        public string Text { get; set; }
        public int Value { get; set; }
    }
}
