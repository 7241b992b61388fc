using SQLite;
using System;
using System.Collections.Generic;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("Survey")]
    public class Survey
    {
        [PrimaryKey]
        public long SurveyId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public bool IsMandatory { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public long RvNo { get; set; }
    }

    public class SurveyComparer : IEqualityComparer<Survey>
    {
        public bool Equals(Survey x, Survey y)
        {
            return x.SurveyId == y.SurveyId;
        }

        public int GetHashCode(Survey obj)
        {
            return obj.SurveyId.GetHashCode();
        }
    }
}
