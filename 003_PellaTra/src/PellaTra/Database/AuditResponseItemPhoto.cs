/*
 * Maps the AuditResponseItemPhoto table for sqlite-net. A photo row may hold the image itself in
 * PhotoBytes as well as file path and name columns.
 */
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("AuditResponseItemPhoto")]
    public class AuditResponseItemPhoto
    {
        /// <summary>
        /// Guid key with no generation, so every photo needs a distinct id set before insert.
        /// </summary>
        [PrimaryKey]
        public Guid AuditResponseItemPhotoId { get; set; }
        public Guid AuditResponseItemId { get; set; }
        public long RemoteAuditResponseItemId { get; set; }
        public int AuditItemId { get; set; }
        public string FullPath { get; set; }
        public Guid Filename { get; set; }
        public DateTime DateTaken { get; set; }
        public Guid AuditResponseUniqueId { get; set; }
        public bool IsInSync { get; set; }
        public DateTime Created_At { get; set; }
        public DateTime Updated_At { get; set; }
        public byte[] PhotoBytes { get; set; }
        /// <summary>
        /// Nullable flag: null is a third state beside true and false.
        /// </summary>
        public bool? PhotoDownloadNotCompleted { get; set; }
        public string PhotoFileName { get; set; }
        public string PhotoFilePath { get; set; }
        public string PhotoFileTypeDescription { get; set; }
        public string PhotoFileTypeMimetype { get; set; }
        public bool PhotoSent { get; set; }
        public Guid PhotoUniqueId { get; set; }
        public Guid ResponsePhotoUniqueId { get; set; }
    }
}
