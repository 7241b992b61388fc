/*
 * Maps one survey question row, keyed by a SurveyItemId the caller sets, and tied to its survey
 * through SurveyId. The Is* flags and the Shown* weekday flags are stored as separate boolean
 * columns. The score helpers work out everything from MinScore and MaxScore.
 */
using Shared.Api;
using SQLite;
using System.Collections.Generic;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("SurveyItem")]
    public class SurveyItem
    {
        [PrimaryKey]
        public long SurveyItemId { get; set; }
        public long SurveyId { get; set; }
        public bool IsActive { get; set; }
        public string Text { get; set; }
        public short Order { get; set; }
        public short MinScore { get; set; }
        public short MaxScore { get; set; }
        public bool IsOptional { get; set; }
        public bool ShownMonday { get; set; }
        public bool ShownTuesday { get; set; }
        public bool ShownWednesday { get; set; }
        public bool ShownThursday { get; set; }
        public bool ShownFriday { get; set; }
        public bool ShownSaturday { get; set; }
        public bool ShownSunday { get; set; }
        public bool IsYesNo { get; set; }
        public bool IsFreeText { get; set; }
        public bool IsRAG { get; set; }
        public bool IsPhoto { get; set; }
        public bool IsMultiSelect { get; set; }
        public string MultiSelectOptions { get; set; }
        public long RvNo { get; set; }
        /// <summary>
        /// True whenever the range is not zero: Min 0 and Max 0 give false, and Min 1 and Max 5
        /// give true.
        /// </summary>
        public virtual bool IsScore { get { return this.MaxScore - this.MinScore == 0 ? false : true; } }
        /// <summary>
        /// A range of 4 or less counts as small, so 1..5 is small and 0..10 is not; a zero or
        /// negative range is small too.
        /// </summary>
        public virtual bool IsSmallScore { get { return this.MaxScore - this.MinScore <= 4; } }
        /// <summary>
        /// The two shorts are promoted to int before subtracting, so the result cannot overflow.
        /// </summary>
        public virtual int ScoreRange { get { return this.MaxScore - this.MinScore; } }
        public int EmpId { get; set; }
        public int OrderNumber { get; set; }
        public string SurveyItemOptions { get; set; }
        /// <summary>
        /// Not a column, so it stays null after a load until the paths are attached.
        /// </summary>
        [Ignore]
        public List<SurveyItemPathData> SurveyItemPaths { get; set; }
    }
}
