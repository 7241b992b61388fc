/*
 * Reads and writes survey items, item responses, response photos and item paths in the local
 * SQLite store. Item reads keep only active rows that are flagged for the weekday of
 * CommonLogic.Fixed(DateTime.Now). The two sync methods apply a batch of server records inside one
 * transaction: they insert, update or delete rows, track the highest rvno seen, and store it under
 * the resource key through SetLast. Responses and photos are linked by the local response id. When
 * a response is saved with a RemoteId, that id is copied onto its photos, and this is what makes
 * them show up in the valid-unsynced photo query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;
using PellaTra.Db;
using PellaTra.Helpers;
using SQLite;
using Shared.Api;
using System.Threading;

namespace PellaTra.Logic
{
    public static partial class DbLogic
    {

        #region SurveyItems

        /// <summary>
        /// Returns the active items of one survey that are flagged for today, ordered by Order. For
        /// example, on a Tuesday an active item with ShownTuesday false is left out.
        /// </summary>
        public static JavaList<SurveyItem> GetActiveSurveyItemsForSurvey(long surveyId)
        {
            DateTime fixedNow = CommonLogic.Fixed(DateTime.Now);
            // Sorting and the active filter run in SQL. The weekday filter then runs in memory on
            // the materialised list and keeps the Order sequence.
            List<SurveyItem> lst = Helper.Connection.Table<SurveyItem>().Where(x => x.SurveyId == surveyId && x.IsActive).OrderBy(x => x.Order).ToList();
            switch (fixedNow.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return new JavaList<SurveyItem>(lst.Where(x => x.ShownMonday));
                case DayOfWeek.Tuesday:
                    return new JavaList<SurveyItem>(lst.Where(x => x.ShownTuesday));
                case DayOfWeek.Wednesday:
                    return new JavaList<SurveyItem>(lst.Where(x => x.ShownWednesday));
                case DayOfWeek.Thursday:
                    return new JavaList<SurveyItem>(lst.Where(x => x.ShownThursday));
                case DayOfWeek.Friday:
                    return new JavaList<SurveyItem>(lst.Where(x => x.ShownFriday));
                case DayOfWeek.Saturday:
                    return new JavaList<SurveyItem>(lst.Where(x => x.ShownSaturday));
                case DayOfWeek.Sunday:
                    return new JavaList<SurveyItem>(lst.Where(x => x.ShownSunday));
                // DayOfWeek defines only the seven named days, so this branch is reached only for
                // a value outside that range.
                default:
                    return null;
            }
        }

        public static SurveyItem GetSurveyItem(long surveyItemId)
        {
            return Helper.Connection.Table<SurveyItem>().FirstOrDefault(x => x.SurveyItemId == surveyItemId);
        }

        /// <summary>
        /// Same weekday and active rules as GetActiveSurveyItemsForSurvey, applied to one item.
        /// Returns null when the item is missing, inactive or not shown today.
        /// </summary>
        public static SurveyItem GetSurveyItemIfAvailable(long surveyItemId)
        {
            SurveyItem surveyItem = Helper.Connection.Table<SurveyItem>().FirstOrDefault(x => x.SurveyItemId == surveyItemId);
            if (surveyItem == null) return null;
            if (!surveyItem.IsActive) 
                return null;
            DateTime fixedNow = CommonLogic.Fixed(DateTime.Now);
            switch (fixedNow.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return surveyItem.ShownMonday ? surveyItem : null;
                case DayOfWeek.Tuesday:
                    return surveyItem.ShownTuesday ? surveyItem : null;
                case DayOfWeek.Wednesday:
                    return surveyItem.ShownWednesday ? surveyItem : null;
                case DayOfWeek.Thursday:
                    return surveyItem.ShownThursday ? surveyItem : null;
                case DayOfWeek.Friday:
                    return surveyItem.ShownFriday ? surveyItem : null;
                case DayOfWeek.Saturday:
                    return surveyItem.ShownSaturday ? surveyItem : null;
                case DayOfWeek.Sunday:
                    return surveyItem.ShownSunday ? surveyItem : null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Applies server changes to SurveyItem rows. An empty or null batch returns before
        /// SetLast, so the stored position is left unchanged.
        /// </summary>
        public static void SyncSurveyItems(JavaList<SurveyItemData> myData, CancellationToken token, string resource)
        {
            // Holds the highest rvno in the batch. For example, rvnos 5, 9, 7 leave maxLast at 9,
            // and SetLast stores that value.
            long maxLast = NoLatestRv;
            if (myData is null || myData.Count == 0) return;

            try
            {
                // Opens a transaction, or a savepoint, so that the whole batch is committed or
                // rolled back together.
                Helper.Connection.SaveTransactionPoint();
                // Preloads every existing local row that matches an incoming id, so the loop can
                // look each one up in memory instead of querying per record.
                List<SurveyItem> surveyItemList = myData.Select(
                    x => x == null ? null : GetSurveyItem(x.id)).Where(myRec => myRec != null).ToList();
                
                foreach (var myItem in myData)
                {
                    // On cancellation the loop stops early. Rows already processed are still
                    // committed, and maxLast covers only the records read before the break.
                    if (token.IsCancellationRequested) break;

                    if (maxLast < myItem.rvno) maxLast = myItem.rvno;

                    var surveyItem = surveyItemList.FirstOrDefault(p => p.SurveyItemId == myItem.id);
                    // No local row exists. A record that is new but already deleted is skipped;
                    // otherwise the row is inserted with all fields.
                    if (surveyItem == null)
                    {
                        // Don't save deleted items
                        if (myItem.isdeleted) continue;
                        surveyItem = new SurveyItem
                        {
                            SurveyItemId = myItem.id,
                            SurveyId = myItem.surveyid,
                            IsActive = myItem.isactive,
                            Text = myItem.text,
                            Order = myItem.order,
                            MinScore = myItem.minscore,
                            MaxScore = myItem.maxscore,
                            IsOptional = myItem.isoptional,
                            ShownMonday = myItem.shownmonday,
                            ShownTuesday = myItem.showntuesday,
                            ShownWednesday = myItem.shownwednesday,
                            ShownThursday = myItem.shownthursday,
                            ShownFriday = myItem.shownfriday,
                            ShownSaturday = myItem.shownsaturday,
                            ShownSunday = myItem.shownsunday,
                            IsYesNo = myItem.isyesno,
                            IsFreeText = myItem.isfreetext,
                            IsRAG = myItem.israg,
                            IsPhoto = myItem.isphoto,
                            IsMultiSelect = myItem.ismultiselect,
                            MultiSelectOptions = myItem.multiselectoptions,
                            RvNo = myItem.rvno
                        };
                        // After this insert, the new row also passes through the update branch
                        // below, which writes the same values a second time.
                        Helper.Connection.Insert(surveyItem);
                    }
                    // A record that exists locally and is flagged deleted removes the local row.
                    if (myItem.isdeleted)
                    {
                        Helper.Connection.Delete(surveyItem);
                    }
                    else
                    {
                        surveyItem.SurveyId = myItem.surveyid;
                        surveyItem.IsActive = myItem.isactive;
                        surveyItem.Text = myItem.text;
                        surveyItem.Order = myItem.order;
                        surveyItem.MinScore = myItem.minscore;
                        surveyItem.MaxScore = myItem.maxscore;
                        surveyItem.IsOptional = myItem.isoptional;
                        surveyItem.ShownMonday = myItem.shownmonday;
                        surveyItem.ShownTuesday = myItem.showntuesday;
                        surveyItem.ShownWednesday = myItem.shownwednesday;
                        surveyItem.ShownThursday = myItem.shownthursday;
                        surveyItem.ShownFriday = myItem.shownfriday;
                        surveyItem.ShownSaturday = myItem.shownsaturday;
                        surveyItem.ShownSunday = myItem.shownsunday;
                        surveyItem.IsYesNo = myItem.isyesno;
                        surveyItem.IsFreeText = myItem.isfreetext;
                        surveyItem.IsRAG = myItem.israg;
                        surveyItem.IsPhoto = myItem.isphoto;
                        surveyItem.IsMultiSelect = myItem.ismultiselect;
                        surveyItem.MultiSelectOptions = myItem.multiselectoptions;
                        surveyItem.RvNo = myItem.rvno;
                        Helper.Connection.Update(surveyItem);
                    }
                }
                // Commits everything written in the loop. After this, IsInTransaction is false, so
                // the finally block does nothing.
                Helper.Connection.Commit();
            }
            finally
            {
                // Rolls back only when an exception left the transaction open. The exception then
                // propagates, and SetLast is never reached.
                if (Helper.Connection.IsInTransaction) Helper.Connection.Rollback();
            }
            // Runs only after a successful commit, so the stored position never moves ahead of the
            // data actually saved.
            SetLast(resource, maxLast);
        }
        #endregion

        #region SurveyItemResponse

        public static SurveyItemResponse GetSurveyItemResponseByRemoteId(long remoteId)
        {
            return Helper.Connection.Table<SurveyItemResponse>().FirstOrDefault(x => x.RemoteId == remoteId);
        }

        /// <summary>
        /// An id of 0 marks an unsaved response, which is inserted first. Update then runs for both
        /// new and existing rows.
        /// </summary>
        public static void SaveSurveyItemResponse(SurveyItemResponse myItem)
        {
            if (myItem.SurveyItemResponseId == 0)
            {
                Helper.Connection.Insert(myItem);
            }
            Helper.Connection.Update(myItem);

            // A nonzero RemoteId means the server already knows this response. Its photos are
            // found by the local SurveyItemResponseId, so this step relies on Insert having filled
            // that id.
            if (myItem.RemoteId != 0)
            {
                // update the photo remote id
                UpdateSurveyItemResponsePhotoLink(myItem.RemoteId, myItem.SurveyItemResponseId);
            }
        }

        public static void DeleteSurveyItemResponse(SurveyItemResponse myItem)
        {
            if (myItem is null) return;
            Helper.Connection.Delete(myItem);
        }

        /// <summary>
        /// Deletes every response recorded against the given timeId. Nothing else about the rows is
        /// checked.
        /// </summary>
        public static void ClearInvalidSurveyItemResponses(int timeId)
        {
            List<SurveyItemResponse> lst =
                Helper.Connection.Table<SurveyItemResponse>().Where(x => x.TimeId == timeId).ToList();
            foreach (SurveyItemResponse sr in lst)
            {
                Helper.Connection.Delete(sr);
            }
        }

        /// <summary>
        /// Responses still waiting to be uploaded, in table order.
        /// </summary>
        public static JavaList<SurveyItemResponse> GetUnSyncedSurveyItemResponses()
        {
            return
            new JavaList<SurveyItemResponse>(Helper.Connection.Table<SurveyItemResponse>().Where(x => x.IsInSync == false));
        }

        public static SurveyItemResponse GetSurveyItemResponse(int responseId)
        {
            return Helper.Connection.Table<SurveyItemResponse>().FirstOrDefault(x => x.SurveyItemResponseId == responseId);
        }

        #endregion

        #region SurveyItemResponsePhotos

        /// <summary>
        /// Same insert-then-update pattern as SaveSurveyItemResponse, but nothing is propagated to
        /// other rows.
        /// </summary>
        public static void SaveSurveyItemResponsePhoto(SurveyItemResponsePhoto myItem)
        {
            if (myItem.SurveyItemResponsePhotoId == 0)
            {
                Helper.Connection.Insert(myItem);
            }
            Helper.Connection.Update(myItem);
        }

        /// <summary>
        /// Stamps the server response id onto every photo of the local response. Zero photos means
        /// no writes.
        /// </summary>
        public static void UpdateSurveyItemResponsePhotoLink(long remoteSurveyItemResponseId, long surveyItemResponseId)
        {
            foreach (SurveyItemResponsePhoto ph in Helper.Connection.Table<SurveyItemResponsePhoto>()
                .Where(x => x.SurveyItemResponseId == surveyItemResponseId))
            {
                // Once this is nonzero, the photo qualifies for
                // GetUnSyncedValidSurveyItemResponsePhotos.
                ph.RemoteSurveyItemResponseId = remoteSurveyItemResponseId;
                Helper.Connection.Update(ph);
            }
        }

        /// <summary>
        /// Includes photos whose response has no server id yet, unlike the valid variant below.
        /// </summary>
        public static JavaList<SurveyItemResponsePhoto> GetUnsyncedSurveyItemResponsePhotos()
        {
            return new JavaList<SurveyItemResponsePhoto>(Helper.Connection.Table<SurveyItemResponsePhoto>().Where(x => x.IsInSync == false));
        }

        /// <summary>
        /// A photo whose RemoteSurveyItemResponseId is 0 belongs to a response that has not been
        /// synced yet, so it is excluded.
        /// </summary>
        public static JavaList<SurveyItemResponsePhoto> GetUnSyncedValidSurveyItemResponsePhotos()
        {
            // unsynced and linked to a synced response
            return new JavaList<SurveyItemResponsePhoto>(Helper.Connection.Table<SurveyItemResponsePhoto>().Where(x => x.IsInSync == false && x.RemoteSurveyItemResponseId != 0));
        }

        public static void DeleteSurveyItemResponsePhoto(SurveyItemResponsePhoto myItem)
        {
            if (myItem is null) return;
            Helper.Connection.Delete(myItem);
        }

        /// <summary>
        /// Looks up by local response id, not by photo id, and returns only the first match when a
        /// response has several photos.
        /// </summary>
        public static SurveyItemResponsePhoto GetSurveyItemResponsePhoto(long responseId)
        {
            return Helper.Connection.Table<SurveyItemResponsePhoto>().FirstOrDefault(x => x.SurveyItemResponseId == responseId);
        }

        #endregion

        #region SurveyItemPaths

        /// <summary>
        /// Applies server changes to SurveyItemPath rows, using the same transaction, cancellation
        /// and SetLast rules as SyncSurveyItems.
        /// </summary>
        public static void SyncSurveyItemPaths(JavaList<SurveyItemPathData> myData, CancellationToken token,
            string resource)
        {
            long maxLast = NoLatestRv;
            if (myData == null || myData.Count == 0) return;
            try
            {
                Helper.Connection.SaveTransactionPoint();
                // Existing paths are preloaded straight from the table, since there is no
                // single-path getter here. Null records are skipped.
                List<SurveyItemPath> list = myData.Select(x => x == null ? null : Helper.Connection.Table<SurveyItemPath>().FirstOrDefault(p => p.SurveyItemPathId == x.id))
                    .Where(myRec => myRec != null).ToList();
                

                foreach (var myItem in myData)
                {
                    if (token.IsCancellationRequested) break;
                    if (maxLast < myItem.rvno) maxLast = myItem.rvno;
                    var surveyItemPath = list.FirstOrDefault(p => p.SurveyItemPathId == myItem.id);
                    if (surveyItemPath == null)
                    {
                        // Don't save deleted items
                        if (myItem.isdeleted) continue;
                        // A new path is inserted with only its id. The update branch below then
                        // fills the remaining fields and writes them.
                        surveyItemPath = new SurveyItemPath { SurveyItemPathId = myItem.id };
                        Helper.Connection.Insert(surveyItemPath);
                    }
                    if (myItem.isdeleted)
                    {
                        Helper.Connection.Delete(surveyItemPath);
                    }
                    else
                    {
                        surveyItemPath.SurveyItemId = myItem.surveyitemid;
                        surveyItemPath.NextItemId = myItem.nextitemid;
                        // The server field answer maps onto AnswerValue. Together with
                        // SurveyItemId, NextItemId and IsEndpoint, it describes where a given
                        // answer leads.
                        surveyItemPath.AnswerValue = myItem.answer;
                        surveyItemPath.IsEndpoint = myItem.isendpoint;
                        surveyItemPath.RvNo = myItem.rvno;
                        Helper.Connection.Update(surveyItemPath);
                    }
                }
                // Commits the batch, so the rollback check in finally is skipped on success.
                Helper.Connection.Commit();
            }
            finally
            {
                if (Helper.Connection.IsInTransaction) Helper.Connection.Rollback();
            }
            // Records the highest path rvno seen under this resource key. It is reached only when
            // no exception occurred.
            SetLast(resource, maxLast);
        }
         #endregion
    }
}
