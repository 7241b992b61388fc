/*
 * Plain data shapes for audit item answers, saved item paths, attachment download requests and
 * their results, and a login status code. They carry no logic.
 */
using System;

namespace Shared.Api
{
    public class AuditItemResponseData
    {
        public int AuditItemId { get; set; }
        public string Auid { get; set; }
        /// <summary>
        /// Local and UTC creation times are stored separately next to TimeZone, and nothing here
        /// keeps the three consistent.
        /// </summary>
        public DateTime CreatedDateTime { get; set; }
        public DateTime CreatedUtc { get; set; }
        public bool IsActive { get; set; }
        public string TimeZone { get; set; }
        public string Response { get; set; }
    }

    public class AuditItemPathData
    {
        public int id { get; set; }
        public int AuditItemId { get; set; }
        public string Auid { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime CreatedUtc { get; set; }
        public bool IsActive { get; set; }
        public string TimeZone { get; set; }
        public string TemplateName { get; set; }
        public string Path { get; set; }
        public bool Checked { get; set; }
    }

    /// <summary>
    /// Names the attachment and photo by GUID; both default to Guid.Empty when unset.
    /// </summary>
    public class DownloadAttachmentBo
    {
        public Guid AttachmentUniqueId { get; set; }
        public Guid PhotoUniqueId { get; set; }
    }

    public class DownloadAttachmentTemplateResult
    {
        /// <summary>
        /// Each result carries the request object as GetBo along with the downloaded bytes.
        /// </summary>
        public DownloadAttachmentBo GetBo { get; set; }
        public byte[] Data { get; set; }
        /// <summary>
        /// A plain flag separate from Data, so callers must check both.
        /// </summary>
        public bool FileNotFound { get; set; }
    }

    public class DownloadAttachmentPhotoResult
    {
        public DownloadAttachmentBo GetBo { get; set; }
        public byte[] Data { get; set; }
        public string FileType { get; set; }
        public string ContentType { get; set; }
        /// <summary>
        /// Nullable, so it has three states: unset, true and false.
        /// </summary>
        public bool? NotCompleted { get; set; }
    }

    public class TimeInfo
    {
        /// <summary>
        /// A short status code.
        /// </summary>
        public short LoginStatus { get; set; }
    }
}
