/*
 * Groups the shapes for activation, API results, app logging, audit responses, code box results
 * and site documents; none of these classes validate or convert values, so a field that is never
 * set keeps its type default.
 */
using System;

namespace Shared.Api
{
    public class ActivationData
    {
        /// <summary>
        /// encodeddata is held as an opaque string; nothing here decodes it.
        /// </summary>
        public string encodeddata { get; set; }
        public string message { get; set; }
        public bool result { get; set; }
        public int errorcount { get; set; }

    }

    public class ApiResult
    {
        public long id { get; set; }
        public string msg { get; set; }
    }

    public class AppLogData
    {
        public int appid { get; set; }
        public string appversion { get; set; }
        public string logdate { get; set; }
        /// <summary>
        /// peopleid is nullable, so a log entry can be built without a person id.
        /// </summary>
        public long? peopleid { get; set; }
        public string context { get; set; }
        public string logtype { get; set; }
        public string message { get; set; }
        public string os { get; set; }
        public string phonenumber { get; set; }
        public string imei { get; set; }
    }

    public class AuditResponseData
    {
        /// <summary>
        /// The Guid ids are non-nullable, so an unset one holds the Guid default instead of null.
        /// </summary>
        public Guid auditresponseuniqueid { get; set; }
        public int auditid { get; set; }
        public long peopleid { get; set; }
        public long siteid { get; set; }
        public long transactionid { get; set; }
        public long rvno { get; set; }
    }

    public class AuditResponseItemData
    {
        public long auditresponseitemid { get; set; }
        public Guid auditresponseitemuniqueid { get; set; }
        public long auditresponseid { get; set; }
        public int audititemid { get; set; }
        public string response { get; set; }
        /// <summary>
        /// imagedata holds the raw bytes inside the object, so the image travels with the rest of
        /// the item.
        /// </summary>
        public byte[] imagedata { get; set; }
        /// <summary>
        /// companylinkid is an int here, while companyLinkId on SiteDocumentData is a long, so
        /// copying the long into the int needs a cast.
        /// </summary>
        public int companylinkid { get; set; }
    }

    public class CodeboxResult
    {
        /// <summary>
        /// siteuniqueid, devicetime and deviceid are nullable, so a result can carry only an error
        /// string.
        /// </summary>
        public Guid? siteuniqueid { get; set; }
        public DateTime? devicetime { get; set; }
        public int? deviceid { get; set; }
        public string error { get; set; }
    }

    public class SiteDocumentData
    {
        public long siteDocumentId { get; set; }
        public Guid siteDocumentUniqueId { get; set; }
        public Guid siteUniqueId { get; set; }
        public string documentName { get; set; }
        public string documentReference { get; set; }
        public DateTime uploadDate { get; set; }
        public Guid companyUniqueId { get; set; }
        public Byte[] documentContent { get; set; }
        public bool isActive { get; set; }
        public bool isDeleted { get; set; }
        public bool isUnknown { get; set; }
        public long companyLinkId { get; set; }
        public DateTime lastUpdated { get; set; }
        /// <summary>
        /// rv is a byte array kept apart from the long rvNo; nothing here links the two.
        /// </summary>
        public Byte[] rv { get; set; }
        public long rvNo { get; set; }
    }
}
