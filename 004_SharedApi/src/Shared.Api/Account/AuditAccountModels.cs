/*
 * Plain data shapes for store audits. AuditDataAccount gathers one audit's store details, its
 * template, responsible persons, responses and scores, and each response holds its own list of
 * item answers. The classes have only auto-properties, so values are stored without checks.
 */
using System;
using System.Collections.Generic;

namespace Shared.Api.Account
{
    /// <summary>
    /// With no explicit values, In is 0 and Out is 1.
    /// </summary>
    public enum TimexIdType
    {
        In,
        Out
    }
}

namespace Shared.Api.Account.Audit
{
    /// <summary>
    /// None of the list properties has an initializer, so StorePersons and AuditResponses are null
    /// until assigned.
    /// </summary>
    public class AuditDataAccount
    {
        public int id { get; set; }
        public int AccountId { get; set; }
        public string StoreId { get; set; }
        public string StoreName { get; set; }
        public string StoreAddress { get; set; }
        public AuditTemplateData AuditTemplate { get; set; }
        public List<AuditResponsibleData> StorePersons { get; set; }
        public List<AuditResponseData> AuditResponses { get; set; }
        /// <summary>
        /// These four ids are plain ints, so any that are never set read as 0.
        /// </summary>
        public int TimeOutId { get; set; }
        public int TimeInId { get; set; }
        public int RemoteTimeOutId { get; set; }
        public int RemoteTimeInId { get; set; }
        /// <summary>
        /// These DateTime fields are non-nullable, so an unset value reads as DateTime.MinValue,
        /// unlike the nullable createdDate on responses.
        /// </summary>
        public DateTime TimeOut { get; set; }
        public DateTime TimeIn { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// An integer count; nothing here limits its range.
        /// </summary>
        public int Peoples { get; set; }
        /// <summary>
        /// The four scores are independent doubles, and nothing here computes TotalScore from the
        /// other three.
        /// </summary>
        public double VisualScore { get; set; }
        public double EmployeeScore { get; set; }
        public double AssortmentScore { get; set; }
        public double TotalScore { get; set; }
        public int StoreResponsibleDisplayPersonId { get; set; }
        public string StoreResponsibleEmployeeCodeId { get; set; }
        public string OrganisationName { get; set; }
        public string OrganisationNumberRaw { get; set; }
        public DateTime AuditDate { get; set; }
    }

    public class AuditTemplateData
    {
        public int id { get; set; }
        public int AccID { get; set; }
        /// <summary>
        /// An int here, while AuditDataAccount.StoreId is a string, so copying one to the other
        /// needs a conversion.
        /// </summary>
        public int StoreId { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public int AccountObjectTypeId { get; set; }
        public double minimumStoreScore { get; set; }
        public string storeTypes { get; set; }
    }

    public class AuditResponsibleData
    {
        public int AccountId { get; set; }
        public int DisplayPersonId { get; set; }
        public string DisplayPerson { get; set; }
        public int PersonId { get; set; }
    }

    public class AuditResponseData
    {
        public int AccountId { get; set; }
        public int auditId { get; set; }
        public Guid AuditResponseUniqueId { get; set; }
        public string TemplateCode { get; set; }
        public string TemplateName { get; set; }
        public DateTime? createdDate { get; set; }
        /// <summary>
        /// Null until assigned, like the other lists in these models.
        /// </summary>
        public List<AuditResponseItemData> AuditResponseItems { get; set; }
    }

    public class AuditResponseItemData
    {
        /// <summary>
        /// Declared long, while the other ids in these models are int.
        /// </summary>
        public long RemoteId { get; set; }
        public Guid AuditResponseUniqueId { get; set; }
        public int AccountId { get; set; }
        public int AuditItemId { get; set; }
        public int AuditId { get; set; }
        public string Comment { get; set; }
        public string Response { get; set; }
    }
}
