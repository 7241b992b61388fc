/*
 * Copies audit, audit item, item response and item path records from data objects into local
 * tables, one upsert per method. Each method looks the row up by its key. If no row exists, it
 * inserts one that holds only that key. It then sets every field from the data object, writes the
 * row with Update and returns the stored entity. The methods share only Helper.Connection and do
 * not call one another, so callers can use them in any order.
 */
using System.Linq;
using PellaTra.Db;
using Shared.Api;

namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        public static Audit InsertAudit(AuditData myItem)
        {
            var audit = Helper.Connection.Table<Audit>().FirstOrDefault(p => p.AuditId == myItem.auditid);

            // On first sight the insert writes only the key. The field values reach the table only
            // through the Update below, so between the two calls the row exists with default
            // fields.
            if (audit == null)
            {
                audit = new Audit { AuditId = myItem.auditid };
                Helper.Connection.Insert(audit);
            }

            audit.AUID = myItem.auid;
            audit.EmpId = myItem.empId;
            // A null datumTime or datumUtc keeps the stored value; on a freshly inserted row that
            // is the property's default value.
            audit.DatumTime = myItem.datumTime ?? audit.DatumTime;
            audit.DatumUtc = myItem.datumUtc ?? audit.DatumUtc;
            audit.EmpUUID = myItem.empUUID;
            audit.TimeId = myItem.timeId;
            audit.TimeCheckId = myItem.timeCheckId;
            audit.SiteId = myItem.siteid;
            audit.Email = myItem.email;
            audit.Status = myItem.status;
            audit.EmpIdManager = myItem.empIdManager;
            audit.Billable = myItem.billable;
            audit.IsActive = myItem.isactive;
            audit.LoginTypeId = myItem.loginTypeId;
            audit.LogoutTypeId = myItem.logoutTypeId;
            // RemoteId gets the same auditid that keys the row, so both columns hold one value.
            audit.RemoteId = myItem.auditid;

            Helper.Connection.Update(audit);

            return audit;
        }

        public static AuditItem InsertAuditItem(AuditItemData myItem)
        {
            var auditItem = Helper.Connection.Table<AuditItem>().FirstOrDefault(p => p.AuditItemId == myItem.Id);

            if (auditItem == null)
            {
                auditItem = new AuditItem { AuditItemId = myItem.Id };

                Helper.Connection.Insert(auditItem);
            }

            auditItem.AuditItemId = myItem.Id;
            auditItem.ItemType = myItem.ItemType;
            auditItem.ListOrder = myItem.ListOrder;
            auditItem.Question = myItem.Question;
            auditItem.Mandatory = myItem.Mandatory;
            auditItem.Flag = myItem.Flag;
            auditItem.Editable = myItem.Editable;

            Helper.Connection.Update(auditItem);

            return auditItem;
        }

        public static AuditItemResponse InsertAuditItemResponse(AuditItemResponseData myItem)
        {
            // A response has no id of its own in the data: the row is matched by the pair
            // AuditItemId and AUID, so a second response for the same item and AUID overwrites the
            // first.
            var auditItemResponse = Helper.Connection.Table<AuditItemResponse>().FirstOrDefault(p => p.AuditItemId == myItem.AuditItemId && p.AUID == myItem.Auid);

            if (auditItemResponse == null)
            {
                // The new row starts empty; the matching pair is written into it only by the
                // assignments and the Update that follow.
                auditItemResponse = new AuditItemResponse();

                Helper.Connection.Insert(auditItemResponse);
            }

            auditItemResponse.AUID = myItem.Auid;
            auditItemResponse.AuditItemId = myItem.AuditItemId;
            auditItemResponse.CreatedDateTime = myItem.CreatedDateTime;
            auditItemResponse.CreatedUtc = myItem.CreatedUtc;
            auditItemResponse.IsActive = myItem.IsActive;
            auditItemResponse.TimeZone = myItem.TimeZone;
            auditItemResponse.Response = myItem.Response;

            Helper.Connection.Update(auditItemResponse);

            return auditItemResponse;
        }

        public static AuditItemPath InsertAuditItemPath(AuditItemPathData myItem)
        {
            var auditItemPath = Helper.Connection.Table<AuditItemPath>().FirstOrDefault(p => p.AuditItemPathId == myItem.id);

            if (auditItemPath == null)
            {
                auditItemPath = new AuditItemPath { AuditItemPathId = myItem.id };

                Helper.Connection.Insert(auditItemPath);
            }

            auditItemPath.AUID = myItem.Auid;
            auditItemPath.AuditItemId = myItem.AuditItemId;
            auditItemPath.CreatedDateTime = myItem.CreatedDateTime;
            auditItemPath.CreatedUtc = myItem.CreatedUtc;
            auditItemPath.IsActive = myItem.IsActive;
            auditItemPath.TimeZone = myItem.TimeZone;
            auditItemPath.TemplateName = myItem.TemplateName;
            auditItemPath.Path = myItem.Path;
            auditItemPath.Checked = myItem.Checked;

            Helper.Connection.Update(auditItemPath);

            return auditItemPath;
        }
    }
}
