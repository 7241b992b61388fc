/*
 * Maps one Survey row, keyed by a SurveyId that the caller sets rather than SQLite. SurveyComparer
 * treats two surveys as equal when their ids match, whatever their other fields hold, so LINQ set
 * operations and dictionaries can merge lists of surveys by id.
 */
using Shared.Api;
using SQLite;
using System;
using System.Collections.Generic;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("Survey")]
    public class Survey
    {
        /// <summary>
        /// Not auto-incremented, so inserting an id already present fails.
        /// </summary>
        [PrimaryKey]
        public long SurveyId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public bool IsMandatory { get; set; }
        /// <summary>
        /// Nullable, so a survey with no start or end date stores NULL.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public long RvNo { get; set; }
        public int AuditLocId { get; set; }
        public string AuditLocName { get; set; }
        public string AuditTemplateName { get; set; }
        public string AuditTemplateUID { get; set; }
        public string Comments { get; set; }
        public int EmpId { get; set; }
        public bool HesSurvey { get; set; }
        public string KalenderUID { get; set; }
        public DateTime LastUpdate { get; set; }
        public int LastUpdateEmp { get; set; }
        public double Lat { get; set; }
        public long LocId { get; set; }
        public double Long { get; set; }
        public int ModuleIds { get; set; }
        public string Objects { get; set; }
        public bool Paused { get; set; }
        public long SurveyItems { get; set; }
        /// <summary>
        /// Never stored, so it is null after a load until code fills it from the SurveySiteLink
        /// rows.
        /// </summary>
        [Ignore]
        public List<SurveySiteLinkData> SurveySites { get; set; }
        public string Title { get; set; }
    }

    public class SurveyComparer : IEqualityComparer<Survey>
    {
        /// <summary>
        /// Compares ids only and dereferences both arguments, so a null survey throws.
        /// </summary>
        public bool Equals(Survey x, Survey y)
        {
            return x.SurveyId == y.SurveyId;
        }

        /// <summary>
        /// Hashes the id alone, in step with Equals, so equal surveys land in the same bucket.
        /// </summary>
        public int GetHashCode(Survey obj)
        {
            return obj.SurveyId.GetHashCode();
        }
    }
}
