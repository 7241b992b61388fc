/*
 * Maps the Message table for sqlite-net; the database assigns MessageId on insert. The nullable
 * sender, receiver, site and related-record ids let a message leave out any of them.
 */
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("Message")]
    public class Message
    {
        [PrimaryKey, AutoIncrement]
        public int MessageId { get; set; }
        public long RemoteId { get; set; }
        public Guid GroupUniqueId { get; set; }
        public string MessageTypeName { get; set; }
        public short ReplyTypeId { get; set; }
        public long? SenderEmployeeId { get; set; }
        public long? ReceiverEmployeeId { get; set; }
        public long? SiteId { get; set; }
        public string SenderName { get; set; }
        public string Text { get; set; }
        public long? RelatedRecordId { get; set; }
        public string RelatedRecordType { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// ReadAt and RepliedAt stay null until set, so null marks a message with no recorded read
        /// or reply time.
        /// </summary>
        public DateTime? ReadAt { get; set; }
        public DateTime? RepliedAt { get; set; }
        public long RvNo { get; set; }
        public bool IsInSync { get; set; }
        public DateTime LastUpdate { get; set; }
        public string MessageText { get; set; }
        public string Subtitle { get; set; }
        public string Title { get; set; }
    }
}
