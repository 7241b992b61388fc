/*
 * Defines a schedule entry that carries its task list, with start and end times stored as strings.
 */
using System.Collections.Generic;

namespace Shared.Api
{

    public class ScheduleData
    {
        public long id { get; set; }
        public string scheduleuniqueid { get; set; }
        public long peopleid { get; set; }
        public string siteuniqueid { get; set; }
        public string starttime { get; set; }
        public string endtime { get; set; }
        public string caretype { get; set; }
        public string notes { get; set; }
        public string fundingcategory { get; set; }
        public string secondarypeoplename { get; set; }
        public bool isdeleted { get; set; }
        public long rvno { get; set; }
        public long rvnoextra { get; set; }

        /// <summary>
        /// list is not initialised, so it stays null until assigned and must be checked before it
        /// is enumerated.
        /// </summary>
        public List<ScheduleTaskData> list { get; set; }
        public string name { get; set; }
        public int projektId { get; set; }
    }

    /// <summary>
    /// ScheduleTaskData holds only an id, a description and rvno; it has no schedule id of its own,
    /// so its owner is known only from the list it sits in.
    /// </summary>
    public class ScheduleTaskData
    {
        public long id { get; set; }
        public string description { get; set; }
        public long rvno { get; set; }
    }
}
