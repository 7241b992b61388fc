/*
 * Reads audit data for the logged-in employee and login site from the local SQLite connection, and
 * wraps lists in JavaList for Android list adapters. GetAuditDetails and HasUncompletedAudits both
 * resolve the site from the login data and need the application's employee to be set. The two item
 * lookups filter only by audit or item id.
 */
using Android.Runtime;
using PellaTra.Db;
using PellaTra.Helpers;
using static PellaTra.ListAdapters.AuditDetailAdapter;
using SQLite;
using System;
using System.Linq;

namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        public static JavaList<AuditDetail> GetAuditDetails()
        {
            try
            {
                // A null result covers both an unknown site and any exception caught below, so
                // callers must handle null.
                var site = GetSite(AlleriaApplication.LoginData.SiteUniqueId);

                if (site == null)
                    return null;

                var employeeId = AlleriaApplication.Employee.EmployeeId;
                // Non-deleted items are loaded into memory once so the query below can join
                // against them twice. Mandatory means active and not optional.
                var auditItems = Helper.Connection.Table<AuditItem>().Where(item => item.IsDeleted == false).ToList();
                var mandatoryAuditItems = auditItems.Where(item => item.IsOptional == false && item.IsActive).ToList();

                // Each active audit at the site is paired with every open response by this
                // employee. DefaultIfEmpty keeps audits that have no open response as one row.
                // ResponseCount counts that response's answers whose item is mandatory. For
                // example, 3 mandatory items with 2 answered give MandatoryCount 3 and
                // ResponseCount 2. Audits with no non-deleted items are dropped.
                var auditDetails = (from myAudit in Helper.Connection.Table<Audit>().Where(myAudit => myAudit.SiteId == site.SiteId && myAudit.IsActive && myAudit.IsDeleted == false)
                                    join myAuditResponse in Helper.Connection.Table<AuditResponse>().Where(myAuditResponse => myAuditResponse.Completed == false && myAuditResponse.PeopleId == employeeId) on myAudit.AuditId equals myAuditResponse.AuditId into myAuditResponses
                                    join auditItem in auditItems on myAudit.AuditId equals auditItem.AuditId into allAuditItems
                                    join myAuditItem in mandatoryAuditItems on myAudit.AuditId equals myAuditItem.AuditId into myMandatoryAuditItems
                                    from myAuditResponse in myAuditResponses.DefaultIfEmpty(new AuditResponse())
                                    join myAuditResponseItem in mandatoryAuditItems.Join(
                                        Helper.Connection.Table<AuditResponseItem>(),
                                        myAuditItem => myAuditItem.AuditItemId,
                                        myAuditResponseItem => myAuditResponseItem.AuditItemId,
                                        (myAuditItem, myAuditResponseItem) => myAuditResponseItem
                                    ) on myAuditResponse.AuditResponseUniqueId equals myAuditResponseItem.AuditResponseUniqueId into myMandatoryAuditResponseItems
                                    where allAuditItems.Any()
                                    select new AuditDetail
                                    {
                                        AuditId = myAudit.AuditId,
                                        Name = myAudit.Name,
                                        MandatoryCount = myMandatoryAuditItems.Count(),
                                        ResponseCount = myMandatoryAuditResponseItems.Count()
                                    }).ToList();
                return new JavaList<AuditDetail>(auditDetails);

            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "DBLogic.GetAuditItemDetails", ex);
                return null;
            }
        }

        public static bool HasUncompletedAudits()
        {
            var employeeId = AlleriaApplication.Employee.EmployeeId;
            // A missing site id is looked up as Guid.Empty rather than throwing.
            var loginSite = GetSite(AlleriaApplication.LoginData.SiteUniqueId ?? Guid.Empty);
            // The && skips the query when no site is found. The whole response table is read and
            // then filtered in memory.
            return loginSite != null && (from myAuditResponse in Helper.Connection.Table<AuditResponse>().ToList() where myAuditResponse.Completed == false && myAuditResponse.PeopleId == employeeId && myAuditResponse.SiteId == loginSite.SiteId select myAuditResponse).ToList().Any();

        }

        public static AuditItem GetAuditItem(int auditItemId)
        {
            // FirstOrDefault yields null when no item has this id, and that value goes to the
            // sanitizer and back to the caller unchanged.
            var auditItem = Helper.Connection.Table<AuditItem>().FirstOrDefault(x => x.AuditItemId == auditItemId);

            AuditItemHelper.SanitizeAuditItem(auditItem);
            return auditItem;
        }

        public static JavaList<AuditItem> GetActiveAuditItemsForAudit(int auditId)
        {
            // Ordering by IsOptional puts false first, so mandatory items come before optional
            // ones.
            var auditItems = Helper.Connection.Table<AuditItem>().Where(auditItem => auditItem.AuditId == auditId && auditItem.IsActive && auditItem.IsDeleted == false).OrderBy(auditItem => auditItem.IsOptional).ToList();
            return new JavaList<AuditItem>(auditItems);
        }
    }
}
