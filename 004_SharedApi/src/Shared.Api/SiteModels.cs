/*
 * Defines the site record and the survey and audit shapes around it; surveys hold site links, and
 * survey items hold answer paths, through nested List properties. Survey answers travel in
 * SurveyItemResponseData, which points back through surveyitemid. Most classes carry a lowercase
 * field set next to a camelCase or PascalCase set with overlapping names, such as sitename and
 * name; these are independent properties, so code reading one form sees nothing written to the
 * other.
 */
using System;
using System.Collections.Generic;

namespace Shared.Api
{
    public class SiteData
    {
        public long id { get; set; }
        public string siteuniqueid { get; set; }
        public string referenceno { get; set; }
        /// <summary>
        /// latitude and longitude are nullable doubles here but strings on AuditData, so moving
        /// values between the two needs parsing or formatting.
        /// </summary>
        public double? latitude { get; set; }
        public double? longitude { get; set; }
        public string sitename { get; set; }
        /// <summary>
        /// address1, address2 and address, postcode and zipcode, and sitename and name are separate
        /// properties; filling one does not fill its partner.
        /// </summary>
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string postcode { get; set; }
        public string country { get; set; }
        public string clientconditions { get; set; }
        public string idnumber { get; set; }
        public long rvno { get; set; }
        public string contactnumber { get; set; }
        public bool isactive { get; set; }
        public bool isdeleted { get; set; }
        public bool ishidden { get; set; }
        /// <summary>
        /// branchuniqueid, manageruniqueid and regionuniqueid are strings, matching the same-named
        /// fields on PeopleData.
        /// </summary>
        public string branchuniqueid { get; set; }
        public string manageruniqueid { get; set; }
        public string regionuniqueid { get; set; }
        public long rvnoextra { get; set; }
        public string address { get; set; }
        /// <summary>
        /// checkinradius is a non-nullable double, so an unset radius reads as 0.
        /// </summary>
        public double checkinradius { get; set; }
        public string name { get; set; }
        public string sitecode { get; set; }
        public string zipcode { get; set; }
    }

    /// <summary>
    /// updatedat and createdat are non-nullable DateTime values that read as DateTime.MinValue when
    /// unset, while datumTime and datumUtc are nullable and can stay empty.
    /// </summary>
    public class AuditData
    {
        public int auditid { get; set; }
        public string name { get; set; }
        public int companylinkid { get; set; }
        public long siteid { get; set; }
        public bool isactive { get; set; }
        public bool isdeleted { get; set; }
        public DateTime updatedat { get; set; }
        public DateTime createdat { get; set; }
        public long rvno { get; set; }
        public string auid { get; set; }
        public bool billable { get; set; }
        public DateTime? datumTime { get; set; }
        public DateTime? datumUtc { get; set; }
        public string email { get; set; }
        public int empId { get; set; }
        public int empIdManager { get; set; }
        public string empUUID { get; set; }
        public int loginTypeId { get; set; }
        public int logoutTypeId { get; set; }
        public int status { get; set; }
        public int timeCheckId { get; set; }
        public int timeId { get; set; }
        /// <summary>
        /// remoteid is a long among int ids, so it can hold values above the int limit of
        /// 2147483647, such as 3000000000.
        /// </summary>
        public long remoteid { get; set; }
        public string assetno { get; set; }
        /// <summary>
        /// latitude and longitude are strings here, so a value such as "51.5" stays text and gets
        /// no numeric check.
        /// </summary>
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string remarks { get; set; }
    }

    public class SurveyData
    {
        public long id { get; set; }
        public string surveyname { get; set; }
        public bool isactive { get; set; }
        public bool isdeleted { get; set; }
        public bool ismandatory { get; set; }
        /// <summary>
        /// startdate and enddate are strings, while lastUpdate is a DateTime; nothing here orders
        /// the start before the end.
        /// </summary>
        public string startdate { get; set; }
        public string enddate { get; set; }
        public long rvno { get; set; }
        public int auditLocId { get; set; }
        public string auditLocName { get; set; }
        public string auditTemplateName { get; set; }
        public string auditTemplateUID { get; set; }
        public string comments { get; set; }
        public int empId { get; set; }
        public bool hesSurvey { get; set; }
        public string kalenderUID { get; set; }
        public DateTime lastUpdate { get; set; }
        public int lastUpdateEmp { get; set; }
        public long locId { get; set; }
        public int moduleIds { get; set; }
        public string objects { get; set; }
        public bool paused { get; set; }
        /// <summary>
        /// surveySites is not initialised, so it is null until assigned and needs a null check
        /// before looping.
        /// </summary>
        public List<SurveySiteLinkData> surveySites { get; set; }
        public string title { get; set; }
    }

    /// <summary>
    /// AuditItemData holds both audititemid and Id as separate ints, so setting one leaves the
    /// other at 0.
    /// </summary>
    public class AuditItemData
    {
        public int audititemid { get; set; }
        public int auditid { get; set; }
        public int companylinkid { get; set; }
        public string groupname { get; set; }
        public bool isactive { get; set; }
        public bool isdeleted { get; set; }
        public string itemtext { get; set; }
        /// <summary>
        /// minscore and maxscore are shorts, so each is limited to -32768 to 32767.
        /// </summary>
        public short minscore { get; set; }
        public short maxscore { get; set; }
        public bool isoptional { get; set; }
        /// <summary>
        /// The is* answer-type flags are independent bools, so more than one can be true at the
        /// same time.
        /// </summary>
        public bool isyesno { get; set; }
        public bool isfreetext { get; set; }
        public bool israg { get; set; }
        public bool isphoto { get; set; }
        public bool issignature { get; set; }
        public DateTime updatedat { get; set; }
        public DateTime createdat { get; set; }
        public long rvno { get; set; }
        public bool Completed { get; set; }
        /// <summary>
        /// DateTimeValue is a nullable int, not a DateTime.
        /// </summary>
        public int? DateTimeValue { get; set; }
        public string Description { get; set; }
        public bool DoNotEmailWhenComplete { get; set; }
        public bool Editable { get; set; }
        public bool Flag { get; set; }
        public int Id { get; set; }
        public int ItemType { get; set; }
        public int ListOrder { get; set; }
        public bool Mandatory { get; set; }
        public string NotificationEmail { get; set; }
        public int? ParentAuditItemId { get; set; }
        public long PeopleId { get; set; }
        public string Question { get; set; }
        public long RemoteGid { get; set; }
        public string Trigger { get; set; }
        /// <summary>
        /// UpdatedGMT is a string beside the DateTime updatedat; the two are not linked.
        /// </summary>
        public string UpdatedGMT { get; set; }
        public string VerifiedBy { get; set; }
    }

    public class SurveyItemPathData
    {
        public long id { get; set; }
        public long surveyitemid { get; set; }
        /// <summary>
        /// nextitemid is nullable, so a path can carry no following item id; isendpoint is a
        /// separate bool set independently of it.
        /// </summary>
        public long? nextitemid { get; set; }
        public string answer { get; set; }
        public bool isdeleted { get; set; }
        public bool isendpoint { get; set; }
        public long rvno { get; set; }
        public bool Checked { get; set; }
        /// <summary>
        /// PathValue1 to PathValue4 are plain ints that read 0 when not set.
        /// </summary>
        public int PathValue1 { get; set; }
        public int PathValue2 { get; set; }
        public int PathValue3 { get; set; }
        public int PathValue4 { get; set; }
        public int SurveyItemPathId { get; set; }
        public string TemplateName { get; set; }
        public string TemplatePath { get; set; }
    }

    public class SurveyItemData
    {
        public long id { get; set; }
        public long surveyid { get; set; }
        public bool isactive { get; set; }
        public bool isdeleted { get; set; }
        public string text { get; set; }
        /// <summary>
        /// order is a short and OrderNumber an int; they are separate, and order can go no higher
        /// than 32767.
        /// </summary>
        public short order { get; set; }
        public short minscore { get; set; }
        public short maxscore { get; set; }
        public bool isoptional { get; set; }
        /// <summary>
        /// The seven shown* bools default to false, so an item built without setting them has all
        /// seven false.
        /// </summary>
        public bool shownmonday { get; set; }
        public bool showntuesday { get; set; }
        public bool shownwednesday { get; set; }
        public bool shownthursday { get; set; }
        public bool shownfriday { get; set; }
        public bool shownsaturday { get; set; }
        public bool shownsunday { get; set; }
        public bool isyesno { get; set; }
        public bool isfreetext { get; set; }
        public bool israg { get; set; }
        public bool isphoto { get; set; }
        public bool ismultiselect { get; set; }
        /// <summary>
        /// multiselectoptions and SurveyItemOptions are both strings; the layout of options inside
        /// them is not defined here.
        /// </summary>
        public string multiselectoptions { get; set; }
        public long rvno { get; set; }
        public int OrderNumber { get; set; }
        public string SurveyItemOptions { get; set; }
        /// <summary>
        /// SurveyItemPaths is null until assigned.
        /// </summary>
        public List<SurveyItemPathData> SurveyItemPaths { get; set; }
    }

    public class SurveyItemResponseData
    {
        public long id { get; set; }
        public long surveyitemid { get; set; }
        public long peopleid { get; set; }
        public long siteid { get; set; }
        public long transactionid { get; set; }
        /// <summary>
        /// score is a string, unlike the short minscore and maxscore on SurveyItemData.
        /// </summary>
        public string score { get; set; }
    }

    /// <summary>
    /// SurveySiteLinkData has both isdeleted and isActive; neither is derived from the other.
    /// </summary>
    public class SurveySiteLinkData
    {
        public long id { get; set; }
        public long surveyid { get; set; }
        public long siteid { get; set; }
        public bool isdeleted { get; set; }
        public long rvno { get; set; }
        public int empId { get; set; }
        public bool isActive { get; set; }
        public string siteAddress { get; set; }
        public string siteName { get; set; }
    }
}
