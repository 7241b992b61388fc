using SQLite;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("TimeX")]
    public class TimeX
    {
        [PrimaryKey, AutoIncrement]
        public int TimeXId { get; set; }
        public long RemoteId { get; set; }
        public int TimeId { get; set; }
        public long TimeXDefId { get; set; }
        public long? TimeXDefListId { get; set; }
        public string DataCode { get; set; }
        public string DataValue { get; set; }
        public short DataInOut { get; set; }
        public int? ExcursionId { get; set; }
        public bool IsInSync { get; set; }
        public long RvNo { get; set; }
    }
}
