/*
 * Maps the AuditResponse table for sqlite-net, one row per response keyed by a Guid, with optional
 * file bytes and a signature string carried in the same row.
 */
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("AuditResponse")]
    public class AuditResponse
    {
        /// <summary>
        /// The Guid key is not generated here; a caller must assign a fresh value, since rows left
        /// at Guid.Empty would collide.
        /// </summary>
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
        public int AccountId { get; set; }
        public DateTime CompletedTime { get; set; }
        public DateTime CreatedDate { get; set; }
        public byte[] FileData { get; set; }
        public string FileName { get; set; }
        public bool FileNotFound { get; set; }
        public long RemoteGid { get; set; }
        /// <summary>
        /// Nullable, so a row can show this flag was never set, apart from false.
        /// </summary>
        public bool? RemoteSent { get; set; }
        public string SignatureBase64 { get; set; }
        public float SolutionBatteryPercentage { get; set; }
        public string TemplateCode { get; set; }
        public string TemplateName { get; set; }
    }
}
