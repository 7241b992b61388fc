/*
 * Maps one SurveyItemPath row, keyed by a caller-set id, linking a SurveyItemId and an AnswerValue
 * to an optional NextItemId.
 */
using SQLite;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("SurveyItemPath")]
    public class SurveyItemPath
    {
        [PrimaryKey]
        public long SurveyItemPathId { get; set; }
        public long SurveyItemId { get; set; }
        /// <summary>
        /// Nullable, so a path with no next item stores NULL.
        /// </summary>
        public long? NextItemId { get; set; }
        public string AnswerValue { get; set; }
        public bool IsEndpoint { get; set; }
        public long RvNo { get; set; }
        public bool Checked { get; set; }
        public int PathValue1 { get; set; }
        public int PathValue2 { get; set; }
        public int PathValue3 { get; set; }
        public int PathValue4 { get; set; }
        public string TemplateName { get; set; }
        public string TemplatePath { get; set; }
    }
}
