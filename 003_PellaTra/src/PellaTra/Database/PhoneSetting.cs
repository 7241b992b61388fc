/*
 * Key/value PhoneSetting table for sqlite-net; Key is the primary key, so each key is unique.
 */
using SQLite;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("PhoneSetting")]
    public class PhoneSetting
    {
        [PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }
        public long RvNo { get; set; }
    }
}
