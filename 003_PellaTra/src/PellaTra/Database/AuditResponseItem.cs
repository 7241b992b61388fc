using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("AuditResponseItem")]
    public class AuditResponseItem
    {
        [PrimaryKey]
        public Guid AuditResponseItemUniqueId { get; set; }
        public long AuditResponseId { get; set; }
        public Guid AuditResponseUniqueId { get; set; }
        public int AuditItemId { get; set; }
        public string Response { get; set; }
        public string FullPath { get; set; }
        public Guid Filename { get; set; }
        public bool IsInSync { get; set; }
        public long RemoteId { get; set; }
    }
}
