/*
 * Holds message, NFC tag, company setting and phone command shapes; MessageData keeps lowercase
 * and camelCase fields side by side, such as text and messageText or createdatdatetime and
 * createdAt, and none is filled from another.
 */
using System;

namespace Shared.Api
{
    public class MessageData
    {
        public long id { get; set; }
        public Guid groupuniqueid { get; set; }
        public string messagetypename { get; set; }
        public short replytypeid { get; set; }
        public string sendername { get; set; }
        /// <summary>
        /// The sender, receiver, site and related-record ids are nullable, so a message can leave
        /// any of them unset.
        /// </summary>
        public long? senderpeopleid { get; set; }
        public long? receiverpeopleid { get; set; }
        public long? siteid { get; set; }
        public string text { get; set; }
        public long? relatedrecordid { get; set; }
        public string relatedrecordtype { get; set; }
        /// <summary>
        /// The three *datetime fields are unparsed strings, unlike createdAt, which is a DateTime.
        /// </summary>
        public string createdatdatetime { get; set; }
        public string readatdatetime { get; set; }
        public string repliedatdatetime { get; set; }
        public long rvno { get; set; }
        public bool isdeleted { get; set; }
        public bool isurgent { get; set; }
        public string subject { get; set; }
        public DateTime createdAt { get; set; }
        public string messageText { get; set; }
        public string subtitle { get; set; }
        public string title { get; set; }
    }

    public class NfcTagData
    {
        public string nfctagid { get; set; }
        public string siteuniqueid { get; set; }
    }

    public class CompanySettingData
    {
        public string key { get; set; }
        public string value { get; set; }
        public long rvno { get; set; }
    }

    /// <summary>
    /// OEMPhoneCommandData has the same command, args, data, hasrun and rvno members as ServiceData
    /// and differs only in its id name.
    /// </summary>
    public class OEMPhoneCommandData
    {
        public long oemphonecommandid { get; set; }
        public string command { get; set; }
        public string args { get; set; }
        public string data { get; set; }
        public bool hasrun { get; set; }
        public long rvno { get; set; }
    }
}
