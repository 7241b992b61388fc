using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("AuditResponse")]
    public class AuditResponse
    {
        [PrimaryKey]
        public Guid AuditResponseUniqueId { get; set; }
        public int AuditId { get; set; }
        public long PeopleId { get; set; }
        public long SiteId { get; set; }
        public long TransactionId { get; set; }
        public int TimeId { get; set; }
        public bool Completed { get; set; }
        public bool IsInSync { get; set; }
        public long RvNo { get; set; }
        public long RemoteId { get; set; }
    }
}
