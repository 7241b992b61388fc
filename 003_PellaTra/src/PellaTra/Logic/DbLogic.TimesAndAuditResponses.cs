/*
 * Reads and writes the local database for time records, sites, audit items, audit responses and
 * their items and photos. Each Sync method merges a server batch inside one transaction and keeps
 * the highest rvno seen. It stores that value with SetLast only when the loop ends without
 * throwing, and it leaves local rows with unsynced edits untouched. Local changes to times and
 * audit data set IsInSync to false, so the GetUnSynced queries pick them up. Audit responses,
 * items and photos are linked by AuditResponseUniqueId and AuditItemId. Remote ids are copied down
 * this chain once known, which decides when photos count as ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Runtime;
using PellaTra.Db;
using PellaTra.ListAdapters;
using Shared.Api;

namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        #region Time

        public static Time GetTime(int timeId)
        {
            return Helper.Connection.Table<Time>().FirstOrDefault(p => p.TimeId == timeId);
        }

        public static Time GetTimeByRemoteId(long remoteId)
        {
            return Helper.Connection.Table<Time>().FirstOrDefault(p => p.RemoteId == remoteId);
        }

        public static Time GetOpenTime(long employeeId)
        {
            // Several open rows can exist, and the one with the latest login is returned.
            return Helper.Connection.Table<Time>().Where(p => p.EmployeeId == employeeId && p.LogoutDateTime == null).OrderByDescending(p => p.LoginDateTime).FirstOrDefault();
        }

        public static Time GetOpenAutoLogoutTime(long employeeId)
        {
            // No ordering is applied, so if several rows match, the query does not decide which
            // one comes back.
            return Helper.Connection.Table<Time>().FirstOrDefault(p => p.EmployeeId == employeeId && p.IsAutoLoggedOut && !p.IsAutoLogoutHandled);
        }

        public static void SaveTime(Time myTime)
        {
            // TimeId 0 marks a row not yet stored, so it is inserted first. The update then runs
            // in both cases.
            if (myTime.TimeId == 0)
            {
                Helper.Connection.Insert(myTime);
            }
            Helper.Connection.Update(myTime);
        }

        public static JavaList<Time> GetUnSyncedTime()
        {
            // Rows are returned in TimeId order.
            return new JavaList<Time>(Helper.Connection.Table<Time>().Where(p => p.IsInSync == false).OrderBy(p => p.TimeId));
        }

        public static void DeleteOldTime()
        {
            // Keeps what the timesheet can still show: from the start of the week it pages back to (TimesheetController.MaxPrevious, one week).
            var oldest = zalbeRex.Common.StartOfWeek(DateTime.Now.Date, (DayOfWeek)GetCompanySetting(zalbeRex.Constants.COMPANY_SETTINGS_START_DAY_OF_WEEK, (int)DayOfWeek.Monday)).AddDays(-7);
            // Only rows that are synced and signed out are removed, so pending uploads and an open
            // shift stay whatever their age.
            foreach (var time in Helper.Connection.Table<Time>().Where(p => p.IsInSync && p.LogoutDateTime != null && p.LoginDateTime < oldest).ToList())
            {
                Helper.Connection.Delete(time);
            }
        }

        public static void SignOut(Time myTime)
        {
            myTime.LogoutDateTime = CommonLogic.Fixed(DateTime.Now);
            // Marking the row unsynced makes GetUnSyncedTime return it with its new logout time.
            myTime.IsInSync = false;
            SaveTime(myTime);
        }

        public static void SyncTimes(JavaList<TimeData> myData, CancellationToken token, string resource)
        {
            long last = NoLatestRv;
            // A null or empty batch returns before SetLast, so the stored watermark is unchanged.
            if (myData == null || myData.Count == 0) return;
            try
            {
                // The batch runs in one transaction and commits at the end. The finally block
                // rolls back only when Commit was not reached, and the exception that caused this
                // also skips SetLast.
                Helper.Connection.SaveTransactionPoint();
                foreach (var myItem in myData)
                {
                    // On cancellation the loop stops, but rows handled so far are still committed.
                    // last then holds the highest rvno among them. For example, rvnos 5 and 9
                    // handled before a cancel give 9 even if a later item has 7 or 12.
                    if (token.IsCancellationRequested) break;
                    // The watermark counts every item seen, including skipped and deleted ones.
                    if (last < myItem.rvno) last = myItem.rvno;

                    var myTime = GetTimeByRemoteId(myItem.id);
                    if (myTime == null)
                    {
                        // A deletion for a row never stored locally is ignored. A new row is
                        // inserted empty with its RemoteId, so the update below can fill it.
                        if (myItem.isdeleted) continue;
                        myTime = new Time { RemoteId = myItem.id };
                        Helper.Connection.Insert(myTime);
                    }
                    else if (!myTime.IsInSync)
                    {
                        // A local row with unsynced changes, such as a pending sign-out, is kept
                        // as is. The server copy does not overwrite it.
                        continue;
                    }
                    if (myItem.isdeleted)
                    {
                        Helper.Connection.Delete(myTime);
                        continue;
                    }
                    myTime.EmployeeId = myItem.peopleid;
                    myTime.LoginDateTime = CommonLogic.ParseDate(myItem.logindatetime);
                    myTime.LogoutDateTime = CommonLogic.TryParseDate(myItem.logoutdatetime);
                    // An empty site id becomes null. A non-empty value that is not a GUID makes
                    // new Guid throw, which rolls back the whole batch.
                    myTime.InSiteUniqueId = string.IsNullOrEmpty(myItem.insiteuniqueid) ? null : new Guid(myItem.insiteuniqueid);
                    myTime.InSiteRef = myItem.insiteref;
                    myTime.InUnknownSiteType = myItem.inunknownsitetype;
                    myTime.InTripAction = myItem.intripaction;
                    myTime.InLocation = myItem.inlocation;
                    myTime.InAttributes = myItem.inattributes;
                    myTime.OutSiteUniqueId = string.IsNullOrEmpty(myItem.outsiteuniqueid) ? null : new Guid(myItem.outsiteuniqueid);
                    myTime.OutSiteRef = myItem.outsiteref;
                    myTime.OutUnknownSiteType = myItem.outunknownsitetype;
                    myTime.OutTripAction = myItem.outtripaction;
                    myTime.OutLocation = myItem.outlocation;
                    myTime.OutAttributes = myItem.outattributes;
                    myTime.WorkCodes = myItem.workcodes;
                    myTime.MatchedScheduleId = myItem.matchedscheduleid;
                    myTime.IsAutoLoggedOut = myItem.isautologgedout;
                    // An empty uniqueid is stored as Guid.Empty, not null.
                    myTime.UniqueId = string.IsNullOrEmpty(myItem.uniqueid) ? Guid.Empty : new Guid(myItem.uniqueid);
                    myTime.AutoLogoutHours = myItem.autologouthours;
                    myTime.RvNo = myItem.rvno;
                    myTime.IsInSync = true;
                    Helper.Connection.Update(myTime);
                }
                Helper.Connection.Commit();
            }
            finally
            {
                if (Helper.Connection.IsInTransaction) Helper.Connection.Rollback();
            }
            SetLast(resource, last);
        }

        #endregion

        #region Sites

        public static string GetSiteName(Guid? siteUniqueId)
        {
            return GetSite(siteUniqueId)?.SiteName;
        }

        public static Site GetSiteForSelectedSchedule(long scheduleId)
        {
            var mySchedule = GetSchedule(scheduleId);
            // Returns null when the schedule is missing; otherwise it returns whatever GetSite
            // finds for the schedule's site, which may also be null.
            return mySchedule == null ? null : GetSite(mySchedule.SiteUniqueId);
        }

        public static void SyncSites(JavaList<SiteData> myData, CancellationToken token, string resource)
        {
            long last = NoLatestRv;
            long lastExtra = NoLatestRv;
            if (myData == null || myData.Count == 0) return;
            try
            {
                Helper.Connection.SaveTransactionPoint();
                foreach (var myItem in myData)
                {
                    if (token.IsCancellationRequested) break;
                    if (last < myItem.rvno) last = myItem.rvno;
                    // Sites track a second watermark, rvnoextra, which is saved under resource +
                    // "extra".
                    if (lastExtra < myItem.rvnoextra) lastExtra = myItem.rvnoextra;

                    var mySite = GetSite(myItem.id);
                    if (mySite == null)
                    {
                        // Inactive sites are treated as deleted: they are never inserted, and they
                        // are removed if already stored.
                        if (myItem.isdeleted || !myItem.isactive) continue;
                        mySite = new Site { SiteId = myItem.id };
                        Helper.Connection.Insert(mySite);
                    }
                    if (myItem.isdeleted || !myItem.isactive)
                    {
                        Helper.Connection.Delete(mySite);
                        continue;
                    }
                    // siteuniqueid must be a valid GUID. A null or empty value makes new Guid
                    // throw and rolls back the batch.
                    mySite.SiteUniqueId = new Guid(myItem.siteuniqueid);
                    mySite.ReferenceNo = myItem.referenceno;
                    mySite.Latitude = myItem.latitude;
                    mySite.Longitude = myItem.longitude;
                    mySite.SiteName = myItem.sitename;
                    mySite.Address1 = myItem.address1;
                    mySite.Address2 = myItem.address2;
                    mySite.City = myItem.city;
                    mySite.State = myItem.state;
                    mySite.Postcode = myItem.postcode;
                    mySite.Country = myItem.country;
                    mySite.ClientConditions = myItem.clientconditions;
                    mySite.IdNumber = myItem.idnumber;
                    mySite.ContactNumber = myItem.contactnumber;
                    mySite.RvNo = myItem.rvno;
                    Helper.Connection.Update(mySite);
                }
                Helper.Connection.Commit();
            }
            finally
            {
                if (Helper.Connection.IsInTransaction) Helper.Connection.Rollback();
            }
            SetLast(resource, last);
            SetLast(resource + "extra", lastExtra);
        }

        #endregion

        #region Audit

        public static void SyncAuditItems(JavaList<AuditItemData> myData, CancellationToken token, string resource)
        {
            long last = NoLatestRv;
            if (myData == null || myData.Count == 0) return;
            try
            {
                Helper.Connection.SaveTransactionPoint();
                foreach (var myItem in myData)
                {
                    if (token.IsCancellationRequested) break;
                    if (last < myItem.rvno) last = myItem.rvno;

                    // Audit items are matched directly on the server's audititemid, with no
                    // separate remote id.
                    var myAuditItem = Helper.Connection.Table<AuditItem>().FirstOrDefault(p => p.AuditItemId == myItem.audititemid);
                    if (myAuditItem == null)
                    {
                        if (myItem.isdeleted) continue;
                        myAuditItem = new AuditItem { AuditItemId = myItem.audititemid };
                        Helper.Connection.Insert(myAuditItem);
                    }
                    if (myItem.isdeleted)
                    {
                        Helper.Connection.Delete(myAuditItem);
                        continue;
                    }
                    myAuditItem.AuditId = myItem.auditid;
                    myAuditItem.GroupName = myItem.groupname;
                    myAuditItem.IsActive = myItem.isactive;
                    myAuditItem.IsDeleted = myItem.isdeleted;
                    myAuditItem.ItemText = myItem.itemtext;
                    myAuditItem.MinScore = myItem.minscore;
                    myAuditItem.MaxScore = myItem.maxscore;
                    myAuditItem.IsOptional = myItem.isoptional;
                    myAuditItem.IsYesNo = myItem.isyesno;
                    myAuditItem.IsFreeText = myItem.isfreetext;
                    myAuditItem.IsRAG = myItem.israg;
                    myAuditItem.IsPhoto = myItem.isphoto;
                    myAuditItem.IsSignature = myItem.issignature;
                    myAuditItem.RvNo = myItem.rvno;
                    Helper.Connection.Update(myAuditItem);
                }
                Helper.Connection.Commit();
            }
            finally
            {
                if (Helper.Connection.IsInTransaction) Helper.Connection.Rollback();
            }
            SetLast(resource, last);
        }

        public static JavaList<AuditItemDetailAdapter.AuditItemDetail> GetAuditItemDetails(int auditId)
        {
            var response = GetAuditResponse(auditId);
            // An item counts as completed when a response item exists for it under the employee's
            // open response, whatever that item contains. With no open response, nothing is
            // completed.
            var answered = response == null ? new List<int>() : GetAuditResponseItems(response.AuditResponseUniqueId).Select(p => p.AuditItemId).ToList();
            return new JavaList<AuditItemDetailAdapter.AuditItemDetail>(GetActiveAuditItemsForAudit(auditId).Select(p => new AuditItemDetailAdapter.AuditItemDetail
            {
                Text = p.ItemText,
                AuditItemId = p.AuditItemId,
                GroupName = p.GroupName,
                IsOptional = p.IsOptional,
                Completed = answered.Contains(p.AuditItemId)
            }));
        }

        public static AuditResponse GetAuditResponse(int auditId)
        {
            // Requires a signed-in employee. Only a response that is not yet Completed is
            // returned, so after FinishResponse a later call finds none.
            var employeeId = AlleriaApplication.Employee.EmployeeId;
            return Helper.Connection.Table<AuditResponse>().FirstOrDefault(p => p.AuditId == auditId && p.PeopleId == employeeId && !p.Completed);
        }

        public static AuditResponse CreateAuditResponse(int auditId)
        {
            var myResponse = GetAuditResponse(auditId);
            // An open response is reused, so repeated calls return the same response until it is
            // finished.
            if (myResponse != null) return myResponse;
            var time = GetTime(AlleriaApplication.LoginData.OpenTimeId);
            // SiteId, TimeId and TransactionId fall back to 0 when the login site or open time is
            // not found locally. TransactionId is the time's RemoteId, which
            // SetAuditResponseTransactionIds can fill in later.
            myResponse = new AuditResponse
            {
                AuditResponseUniqueId = Guid.NewGuid(),
                AuditId = auditId,
                PeopleId = AlleriaApplication.Employee.EmployeeId,
                SiteId = GetSite(AlleriaApplication.LoginData.SiteUniqueId)?.SiteId ?? 0,
                TimeId = time?.TimeId ?? 0,
                TransactionId = time?.RemoteId ?? 0
            };
            Helper.Connection.Insert(myResponse);
            return myResponse;
        }

        public static AuditResponse GetAuditResponseByUniqueId(Guid auditResponseUniqueId)
        {
            return Helper.Connection.Table<AuditResponse>().FirstOrDefault(p => p.AuditResponseUniqueId == auditResponseUniqueId);
        }

        public static void FinishResponse(int auditId)
        {
            var myResponse = GetAuditResponse(auditId);
            if (myResponse == null) return;
            // Setting Completed hides the response from GetAuditResponse. Together with IsInSync
            // false, it makes GetUnSyncedAuditResponses list the response.
            myResponse.Completed = true;
            myResponse.IsInSync = false;
            Helper.Connection.Update(myResponse);
        }

        public static void SaveAuditResponse(AuditResponse myResponse)
        {
            Helper.Connection.InsertOrReplace(myResponse);
        }

        public static void DeleteAuditResponse(AuditResponse myResponse)
        {
            Helper.Connection.Delete(myResponse);
        }

        public static JavaList<AuditResponse> GetUnSyncedAuditResponses()
        {
            return new JavaList<AuditResponse>(Helper.Connection.Table<AuditResponse>().Where(p => p.Completed && !p.IsInSync));
        }

        public static void SetAuditResponseTransactionIds(Time myTime)
        {
            // Copies the time's RemoteId to every response linked by the local TimeId, including
            // responses created while that RemoteId was still 0.
            foreach (var myResponse in Helper.Connection.Table<AuditResponse>().Where(p => p.TimeId == myTime.TimeId).ToList())
            {
                myResponse.TransactionId = myTime.RemoteId;
                Helper.Connection.Update(myResponse);
            }
        }

        public static JavaList<AuditResponseItem> GetAuditResponseItems(Guid auditResponseUniqueId)
        {
            return new JavaList<AuditResponseItem>(Helper.Connection.Table<AuditResponseItem>().Where(p => p.AuditResponseUniqueId == auditResponseUniqueId));
        }

        public static AuditResponseItem GetAuditResponseItemByRemoteId(long remoteId)
        {
            return Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(p => p.RemoteId == remoteId);
        }

        public static JavaList<AuditResponseItem> GetUnSyncedAuditResponseItems()
        {
            return new JavaList<AuditResponseItem>(Helper.Connection.Table<AuditResponseItem>().Where(p => !p.IsInSync));
        }

        public static void UpdateAuditResponseItem(int auditItemId, string response, Guid auditResponseUniqueId)
        {
            // GetOrCreateAuditResponseItem only flags the row as unsynced in memory. The Update
            // call here stores that flag along with the new response.
            var myItem = GetOrCreateAuditResponseItem(auditItemId, auditResponseUniqueId);
            myItem.Response = response;
            Helper.Connection.Update(myItem);
        }

        public static void UpdateAuditResponseItemSignature(int auditItemId, string fullPath, Guid filename, Guid auditResponseUniqueId)
        {
            var myItem = GetOrCreateAuditResponseItem(auditItemId, auditResponseUniqueId);
            myItem.FullPath = fullPath;
            myItem.Filename = filename;
            Helper.Connection.Update(myItem);
        }

        /// <summary>
        /// Finds the item for this response and audit item, or inserts one with a new GUID.
        /// IsInSync is set to false but not saved, so callers must update the row afterwards.
        /// </summary>
        static AuditResponseItem GetOrCreateAuditResponseItem(int auditItemId, Guid auditResponseUniqueId)
        {
            var myItem = GetAuditResponseItem(auditResponseUniqueId, auditItemId);
            if (myItem == null)
            {
                myItem = new AuditResponseItem { AuditResponseItemUniqueId = Guid.NewGuid(), AuditResponseUniqueId = auditResponseUniqueId, AuditItemId = auditItemId };
                Helper.Connection.Insert(myItem);
            }
            myItem.IsInSync = false;
            return myItem;
        }

        public static void SaveAuditResponseItem(AuditResponseItem myItem)
        {
            Helper.Connection.InsertOrReplace(myItem);
            // Until the item has a RemoteId, its photos are left as they are. Once it has one,
            // every photo for the same response and audit item gets the item's local and remote
            // ids.
            if (myItem.RemoteId == 0) return;
            foreach (var photo in Helper.Connection.Table<AuditResponseItemPhoto>().Where(p => p.AuditResponseUniqueId == myItem.AuditResponseUniqueId && p.AuditItemId == myItem.AuditItemId).ToList())
            {
                photo.AuditResponseItemId = myItem.AuditResponseItemUniqueId;
                photo.RemoteAuditResponseItemId = myItem.RemoteId;
                Helper.Connection.Update(photo);
            }
        }

        public static void DeleteAuditResponseItem(AuditResponseItem myItem)
        {
            Helper.Connection.Delete(myItem);
        }

        public static void DeleteAuditResponseItemByAuditItem(AuditItem auditItem)
        {
            var myResponse = GetAuditResponse(auditItem.AuditId);
            if (myResponse == null) return;
            // Only the open response is affected. Its photos for this audit item are deleted
            // first, then the response item itself.
            foreach (var photo in Helper.Connection.Table<AuditResponseItemPhoto>().Where(p => p.AuditResponseUniqueId == myResponse.AuditResponseUniqueId && p.AuditItemId == auditItem.AuditItemId).ToList())
            {
                DeleteAuditResponseItemPhoto(photo);
            }
            var myItem = GetAuditResponseItem(myResponse.AuditResponseUniqueId, auditItem.AuditItemId);
            if (myItem != null) DeleteAuditResponseItem(myItem);
        }

        public static bool CheckAuditResponseItemValidation(AuditResponseItem myItem)
        {
            // An item is valid when it has either a text response or a file path, such as a
            // signature with no text.
            return !string.IsNullOrEmpty(myItem.Response) || !string.IsNullOrEmpty(myItem.FullPath);
        }

        public static AuditResponseItemPhoto GetAuditResponseItemPhoto(int auditItemId, Guid auditResponseUniqueId)
        {
            return Helper.Connection.Table<AuditResponseItemPhoto>().FirstOrDefault(p => p.AuditItemId == auditItemId && p.AuditResponseUniqueId == auditResponseUniqueId);
        }

        public static void CreateAuditResponseItemPhoto(AuditResponseItemPhoto myPhoto)
        {
            if (myPhoto == null) return;
            var existing = GetAuditResponseItemPhoto(myPhoto.AuditItemId, myPhoto.AuditResponseUniqueId);
            // Keeps one photo per audit item and response: a different stored photo for the same
            // pair is deleted before the new one is saved.
            if (existing != null && existing.AuditResponseItemPhotoId != myPhoto.AuditResponseItemPhotoId) Helper.Connection.Delete(existing);
            var myItem = GetAuditResponseItem(myPhoto.AuditResponseUniqueId, myPhoto.AuditItemId);
            if (myItem != null)
            {
                // When the response item already exists, the photo is linked to it. Its
                // RemoteAuditResponseItemId may still be 0 until SaveAuditResponseItem copies the
                // remote id.
                myPhoto.AuditResponseItemId = myItem.AuditResponseItemUniqueId;
                myPhoto.RemoteAuditResponseItemId = myItem.RemoteId;
            }
            Helper.Connection.InsertOrReplace(myPhoto);
        }

        public static JavaList<AuditResponseItemPhoto> GetUnSyncedValidAuditResponseItemPhotos()
        {
            // Photos whose item has no remote id yet are held back.
            return new JavaList<AuditResponseItemPhoto>(Helper.Connection.Table<AuditResponseItemPhoto>().Where(p => !p.IsInSync && p.RemoteAuditResponseItemId != 0));
        }

        public static void SaveAuditResponseItemPhoto(AuditResponseItemPhoto myPhoto)
        {
            Helper.Connection.InsertOrReplace(myPhoto);
        }

        public static void DeleteAuditResponseItemPhoto(AuditResponseItemPhoto myPhoto)
        {
            Helper.Connection.Delete(myPhoto);
        }

        #endregion

        #region Audit helpers

        public static AuditResponsible GetUserPerson(int accountId)
        {
            // Returns the first responsible record with this account id, or null.
            return Helper.Connection.Table<AuditResponsible>().FirstOrDefault(p => p.AccountId == accountId);
        }

        static string GetListText(int value)
        {
            // For example, 3 gives "[Answer] 3".
            return "[Answer] " + value;
        }

        static string GetTextDescription(string text)
        {
            // Null or empty text gives an empty string; otherwise, for example, "ok" gives
            // "[Comment] ok".
            return string.IsNullOrEmpty(text) ? string.Empty : "[Comment] " + text;
        }

        #endregion
    }
}
