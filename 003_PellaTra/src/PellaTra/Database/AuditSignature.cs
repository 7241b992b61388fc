/*
 * Maps the AuditSignature table for sqlite-net. The database fills in the auto-incremented
 * AuditSignatureId on insert, and the signature is referenced through the FullPath and Filename
 * columns.
 */
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("AuditSignature")]
    public class AuditSignature
    {
        [PrimaryKey, AutoIncrement]
        public int AuditSignatureId { get; set; }
        public int AuditId { get; set; }
        public string FullPath { get; set; }
        public Guid Filename { get; set; }
        public long PeopleId { get; set; }
        public Guid? SiteId { get; set; }
        public DateTime DateTaken { get; set; }
        public Guid AuditVisitId { get; set; }
        public long RemoteAuditVisitId { get; set; }
        public bool IsInSync { get; set; }
    }
}
