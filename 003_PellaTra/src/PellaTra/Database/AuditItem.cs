using SQLite;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("AuditItem")]
    public class AuditItem
    {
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
        public virtual bool IsScore { get { return this.MaxScore - this.MinScore == 0 ? false : true; } }
        public virtual bool IsSmallScore { get { return this.MaxScore - this.MinScore <= 4; } }
        public virtual int ScoreRange { get { return this.MaxScore - this.MinScore; } }
    }
}
