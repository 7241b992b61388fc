/*
 * Maps one survey-to-site pairing, keyed by a caller-set id, with the site's name and address
 * copied into the row.
 */
using SQLite;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("SurveySiteLink")]
    public class SurveySiteLink
    {
        [PrimaryKey]
        public long SurveySiteLinkId { get; set; }
        public long SurveyId { get; set; }
        public long SiteId { get; set; }
        public long RvNo { get; set; }
        public int EmpId { get; set; }
        public bool IsActive { get; set; }
        public string SiteAddress { get; set; }
        public string SiteName { get; set; }
    }
}
