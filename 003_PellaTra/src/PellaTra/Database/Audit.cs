/*
 * Maps the Audit table for sqlite-net and supplies a comparer that treats two Audit objects as
 * equal when their AuditId values match, whatever their other columns hold. The comparer lets LINQ
 * operators such as Distinct, Union or Except, or a HashSet, collapse audits by key.
 */
using SQLite;
using System;
using System.Collections.Generic;

namespace PellaTra.Db
{
    /// <summary>
    /// Preserve with AllMembers keeps every property through linker trimming, since sqlite-net
    /// finds columns by reflection and would not see stripped accessors.
    /// </summary>
    [Preserve(AllMembers = true)]
    [Table("Audit")]
    public class Audit
    {
        /// <summary>
        /// There is no AutoIncrement here, so the caller must set AuditId before inserting; a
        /// second row with the same id violates the primary key.
        /// </summary>
        [PrimaryKey]
        public int AuditId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public long SiteId { get; set; }
        public long RvNo { get; set; }
        public string AUID { get; set; }
        public int AccountId { get; set; }
        public string AssetNo { get; set; }
        public double AssortmentScore { get; set; }
        public DateTime AuditDate { get; set; }
        public int AuditTemplateId { get; set; }
        public bool Billable { get; set; }
        public bool Completed { get; set; }
        public DateTime? DatumTime { get; set; }
        public DateTime? DatumUtc { get; set; }
        public DateTime? DeletedTime { get; set; }
        public string Email { get; set; }
        public int EmpId { get; set; }
        public int EmpIdManager { get; set; }
        public string EmpUUID { get; set; }
        public double EmployeeScore { get; set; }
        public bool IsDone { get; set; }
        public string Latitude { get; set; }
        public int LoginTypeId { get; set; }
        public int LogoutTypeId { get; set; }
        public string Longitude { get; set; }
        public string OrganisationName { get; set; }
        public string OrganisationNumberRaw { get; set; }
        public long PeopleId { get; set; }
        public int PeopleInStore { get; set; }
        public string Remarks { get; set; }
        public int RemoteAuditId { get; set; }
        public long RemoteGid { get; set; }
        public int RemoteId { get; set; }
        public int RemoteTimeInId { get; set; }
        public int RemoteTimeOutId { get; set; }
        public int Status { get; set; }
        public string StoreAddress { get; set; }
        public string StoreId { get; set; }
        public string StoreName { get; set; }
        public int StoreResponsibleDisplayPersonId { get; set; }
        public string StoreResponsibleEmployeeCodeId { get; set; }
        public int TimeCheckId { get; set; }
        public int TimeId { get; set; }
        public DateTime TimeIn { get; set; }
        public int TimeInId { get; set; }
        public DateTime TimeOut { get; set; }
        public int TimeOutId { get; set; }
        public double TotalScore { get; set; }
        public double VisualScore { get; set; }
    }

    /// <summary>
    /// Both Equals and GetHashCode read only AuditId, which keeps them consistent: audits with ids
    /// 5, 5 and 7 reduce to two entries under Distinct, keeping the first id-5 object.
    /// </summary>
    public class AuditComparer : IEqualityComparer<Audit>
    {
        public bool Equals(Audit x, Audit y)
        {
            // Both arguments must be non-null, because their AuditId is read without a check.
            if (x.AuditId == y.AuditId)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public int GetHashCode(Audit obj)
        {
            return obj.AuditId.GetHashCode();
        }
    }
}
