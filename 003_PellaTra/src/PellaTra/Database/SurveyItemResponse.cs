using SQLite;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("SurveyItemResponse")]
    public class SurveyItemResponse
    {
        [PrimaryKey, AutoIncrement]
        public int SurveyItemResponseId { get; set; }
        public long RemoteId { get; set; }
        public long SurveyItemId { get; set; }
        public int TimeId { get; set; }
        public long SiteId { get; set; }
        public long PeopleId { get; set; }
        public string Response { get; set; }
        public bool IsInSync { get; set; }
    }
}
