/*
 * Row classes that sqlite-net maps to the audit tables named in their Table attributes, plus a
 * one-value GpsStatus enum. Because each class sits in PellaTra.Db and carries [Table],
 * DatabaseHelper creates its table on every new connection. [Preserve(AllMembers = true)] keeps
 * the linker from stripping the properties that sqlite-net finds by reflection.
 */
using SQLite;
using System;

namespace PellaTra.Db
{
    /// <summary>
    /// Has a single member, NOT_FETCHED, which is also its default value 0.
    /// </summary>
    public enum GpsStatus
    {
        NOT_FETCHED
    }

    /// <summary>
    /// Has no [PrimaryKey], so rows are reached by queries rather than by a lookup on a key.
    /// </summary>
    [Preserve(AllMembers = true)]
    [Table("AuditTemplate")]
    public class AuditTemplate
    {
        public int RemoteId { get; set; }
        public int AccountId { get; set; }
        public int StoreId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int AccountObjectTypeId { get; set; }
        public double MinimumStoreScore { get; set; }
        public string StoreTypes { get; set; }
    }

    /// <summary>
    /// The only class in this file whose key SQLite assigns itself.
    /// </summary>
    [Preserve(AllMembers = true)]
    [Table("AuditPreferences")]
    public class AuditPreferences
    {
        /// <summary>
        /// SQLite fills this in on insert, so a new object leaves it at 0 before saving.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int AuditPreferencesId { get; set; }
        public int AccountId { get; set; }
    }

    /// <summary>
    /// Like AuditTemplate, it has no primary key; RemoteId is an ordinary column.
    /// </summary>
    [Preserve(AllMembers = true)]
    [Table("AuditResponsible")]
    public class AuditResponsible
    {
        public int RemoteId { get; set; }
        public int StoreId { get; set; }
        public int AccountId { get; set; }
        public string DisplayPerson { get; set; }
        public int PersonId { get; set; }
    }

    /// <summary>
    /// Holds only the store and account ids as plain columns, with no key.
    /// </summary>
    [Preserve(AllMembers = true)]
    [Table("Store")]
    public class Store
    {
        public int StoreId { get; set; }
        public int AccountId { get; set; }
    }

    [Preserve(AllMembers = true)]
    [Table("AuditItemPath")]
    public class AuditItemPath
    {
        /// <summary>
        /// Not auto-incremented, so the caller must set the id before inserting, and inserting an
        /// id that already exists fails.
        /// </summary>
        [PrimaryKey]
        public int AuditItemPathId { get; set; }
        public string AUID { get; set; }
        public int AuditItemId { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime CreatedUtc { get; set; }
        public bool IsActive { get; set; }
        public string TimeZone { get; set; }
        public string TemplateName { get; set; }
        public string Path { get; set; }
        public bool Checked { get; set; }
    }

    /// <summary>
    /// Has no key column; AuditItemId and AUID are plain values.
    /// </summary>
    [Preserve(AllMembers = true)]
    [Table("AuditItemResponse")]
    public class AuditItemResponse
    {
        public int AuditItemId { get; set; }
        public string AUID { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime CreatedUtc { get; set; }
        public bool IsActive { get; set; }
        public string TimeZone { get; set; }
        public string Response { get; set; }
    }
}
