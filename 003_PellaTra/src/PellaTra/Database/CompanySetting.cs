/*
 * Key/value CompanySetting table for sqlite-net; Key is the primary key, so each key appears once.
 */
using SQLite;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("CompanySetting")]
    public class CompanySetting
    {
        [PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }
        public long RvNo { get; set; }
    }
}
