/*
 * Describes time records: TimeData holds one login-to-logout span with separate in and out sets of
 * site, location, trip action and attributes, TimeXData holds extra data values keyed by
 * transaction, and TimeXDefData defines prompts for that extra data along with a list of choices.
 * Links between them are plain ids rather than object references, and the lowercase and PascalCase
 * fields are filled independently.
 */
using System;
using System.Collections.Generic;

namespace Shared.Api
{
    public class TimeData
    {
        public enum TimeStatuses
        {
            /// <summary>
            /// WaitingApproval takes the implicit value 0.
            /// </summary>
            WaitingApproval
        }

        public long id { get; set; }
        public long peopleid { get; set; }
        /// <summary>
        /// logindatetime and logoutdatetime are strings, so working out order or duration means
        /// parsing them first.
        /// </summary>
        public string logindatetime { get; set; }
        public string logoutdatetime { get; set; }
        public string insiteuniqueid { get; set; }
        public string insiteref { get; set; }
        public string inunknownsitetype { get; set; }
        /// <summary>
        /// intripaction and outtripaction are shorts that mirror each other for the in and out
        /// sides.
        /// </summary>
        public short intripaction { get; set; }
        public string inlocation { get; set; }
        public string inattributes { get; set; }
        public string outsiteuniqueid { get; set; }
        public string outsiteref { get; set; }
        public string outunknownsitetype { get; set; }
        public short outtripaction { get; set; }
        public string outlocation { get; set; }
        public string outattributes { get; set; }
        public string workcodes { get; set; }
        /// <summary>
        /// matchedscheduleid is nullable, so a time record can carry no schedule id.
        /// </summary>
        public long? matchedscheduleid { get; set; }
        public long rvno { get; set; }
        public bool isdeleted { get; set; }
        public bool isautologgedout { get; set; }
        public string uniqueid { get; set; }
        /// <summary>
        /// autologouthours is an int here but a short on PeopleData, so assigning from PeopleData
        /// widens implicitly while the reverse direction needs a cast.
        /// </summary>
        public int autologouthours { get; set; }
    }

    public class TimeXData
    {
        public long id { get; set; }
        public string datacode { get; set; }
        public string datavalue { get; set; }
        /// <summary>
        /// datainout is a short; nothing here limits it to particular values.
        /// </summary>
        public short datainout { get; set; }
        public long transactionid { get; set; }
        public long extradataitemid { get; set; }
        /// <summary>
        /// extradatalistid and excursionid are nullable longs, while ExcursionIdKey below is a
        /// nullable int; they are separate properties.
        /// </summary>
        public long? extradatalistid { get; set; }
        public long? excursionid { get; set; }
        public long rvno { get; set; }
        /// <summary>
        /// The PascalCase members from BatteryLevel on form a second set next to the lowercase one,
        /// for example datavalue beside Value, StringVal and IntVal; none is computed from another.
        /// </summary>
        public int BatteryLevel { get; set; }
        public DateTime? CheckDate { get; set; }
        public DateTime Created { get; set; }
        public string CreatedFrom { get; set; }
        public int EmpId { get; set; }
        public int? ExcursionIdKey { get; set; }
        public int IntVal { get; set; }
        public string LinkValue { get; set; }
        public string MetricsR { get; set; }
        public int ModuleId { get; set; }
        /// <summary>
        /// Progressive is a nullable bool, so it has three states: true, false or unset.
        /// </summary>
        public bool? Progressive { get; set; }
        public int? ProjektIdKey { get; set; }
        public int RelationId { get; set; }
        public string StringVal { get; set; }
        public int? SurveyIdKey { get; set; }
        public int? TimeIdKey { get; set; }
        public string Value { get; set; }
        public string ValueFrom { get; set; }
    }

    public class TimeXDefData
    {
        public long id { get; set; }
        public string datalabel { get; set; }
        public string dataprompt { get; set; }
        public int dataorder { get; set; }
        /// <summary>
        /// datatype is a plain int with no enum here.
        /// </summary>
        public int datatype { get; set; }
        public bool showonlogin { get; set; }
        public bool showonlogout { get; set; }
        public bool showonexcursion { get; set; }
        /// <summary>
        /// minvalue and maxvalue both default to 0, so a definition that sets neither carries a
        /// range of 0 to 0.
        /// </summary>
        public int minvalue { get; set; }
        public int maxvalue { get; set; }
        public string siteuniqueid { get; set; }
        public string peopleuniqueid { get; set; }
        public bool listpromptforvalue { get; set; }
        public string listprompttext { get; set; }
        public bool isactive { get; set; }
        public bool isdeleted { get; set; }
        /// <summary>
        /// filteruniqueid and filtertype are strings; nothing here defines which filter types
        /// exist.
        /// </summary>
        public string filteruniqueid { get; set; }
        public string filtertype { get; set; }
        public long rvno { get; set; }

        /// <summary>
        /// list starts null and must be assigned before it is enumerated.
        /// </summary>
        public List<TimeXDefListData> list { get; set; }
        public int moduleId { get; set; }
        public int projektId { get; set; }
        public int relationId { get; set; }
        public string typeCode { get; set; }
    }

    /// <summary>
    /// TimeXDefListData pairs an int code with its description and rvno.
    /// </summary>
    public class TimeXDefListData
    {
        public long id { get; set; }
        public int code { get; set; }
        public string description { get; set; }
        public long rvno { get; set; }
    }
}
