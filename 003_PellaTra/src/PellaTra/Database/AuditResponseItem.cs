/*
 * Maps the AuditResponseItem table for sqlite-net under its own Guid key. It also stores an
 * AuditResponseUniqueId Guid and an AuditItemId that point at related rows by value only; no
 * foreign keys are declared.
 */
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("AuditResponseItem")]
    public class AuditResponseItem
    {
        /// <summary>
        /// Caller-assigned Guid key; sqlite-net does not generate it.
        /// </summary>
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
        public int AccountId { get; set; }
        public int AuditId { get; set; }
        public int AuditItemTypeId { get; set; }
        public string Comment { get; set; }
        public string Description { get; set; }
        public DateTime DeviceCreated { get; set; }
        public DateTime DeviceUpdated { get; set; }
        public long InsertedRemoteGid { get; set; }
        public string Name { get; set; }
        public long RemoteGid { get; set; }
        /// <summary>
        /// The typed Response fields are each nullable, so a row can fill one of them and leave the
        /// rest null.
        /// </summary>
        public bool? ResponseBoolean { get; set; }
        public DateTime? ResponseDateTime { get; set; }
        public decimal? ResponseDecimal { get; set; }
        public int? ResponseInt { get; set; }
        public int? ResponseList { get; set; }
        public string ResponseText { get; set; }
        public int Sequence { get; set; }
    }
}
