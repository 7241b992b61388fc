/*
 * Maps the AuditItem table for sqlite-net and derives score-shape flags from the MinScore and
 * MaxScore columns.
 */
using SQLite;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("AuditItem")]
    public class AuditItem
    {
        /// <summary>
        /// The key is not auto-incremented, so each AuditItemId must be assigned before insert.
        /// </summary>
        [PrimaryKey]
        public int AuditItemId { get; set; }
        public int AuditId { get; set; }
        public string GroupName { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public string ItemText { get; set; }
        public short MinScore { get; set; }
        public short MaxScore { get; set; }
        public bool IsOptional { get; set; }
        public bool IsYesNo { get; set; }
        public bool IsFreeText { get; set; }
        public bool IsRAG { get; set; }
        public bool IsPhoto { get; set; }
        public bool IsSignature { get; set; }
        public long RvNo { get; set; }
        /// <summary>
        /// True whenever the two bounds differ: MinScore 1 and MaxScore 5 give true, equal bounds
        /// give false, and a MaxScore below MinScore still gives true.
        /// </summary>
        public virtual bool IsScore { get { return this.MaxScore - this.MinScore == 0 ? false : true; } }
        /// <summary>
        /// Both short values widen to int before subtracting, so there is no overflow. Bounds 1 and
        /// 5 give 4 and true, bounds 0 and 10 give false, and any negative difference also gives
        /// true.
        /// </summary>
        public virtual bool IsSmallScore { get { return this.MaxScore - this.MinScore <= 4; } }
        /// <summary>
        /// Can be negative when MaxScore is below MinScore.
        /// </summary>
        public virtual int ScoreRange { get { return this.MaxScore - this.MinScore; } }
        public int AuditItemTypeId { get; set; }
        public int AuditTemplateId { get; set; }
        public string Category { get; set; }
        public bool Completed { get; set; }
        public string Description { get; set; }
        public bool DoNotEmailWhenComplete { get; set; }
        public bool Editable { get; set; }
        public bool Flag { get; set; }
        public long InsertedRemoteGid { get; set; }
        public int ItemType { get; set; }
        public int ListOrder { get; set; }
        public bool Mandatory { get; set; }
        public string Name { get; set; }
        public string NotificationEmail { get; set; }
        public int? ParentAuditItemId { get; set; }
        public double Points { get; set; }
        public int AccountId { get; set; }
        public string Question { get; set; }
        public long RemoteGid { get; set; }
        public int Sequence { get; set; }
    }
}
