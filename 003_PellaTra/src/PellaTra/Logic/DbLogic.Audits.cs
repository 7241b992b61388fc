/*
 * Keeps the device's SQLite store of audits, audit items, responses, response items, photos,
 * attachment templates and sites, all through the shared Helper.Connection. Each CreateResponse
 * call writes a new AuditResponse header and one AuditResponseItem linked to it by the response's
 * unique id. Later lookups find that item again by the response id plus the audit item's
 * RemoteGid. Read helpers turn stored answers into display text or typed defaults, and IsAnswered,
 * CanStartSurvey and the comment rules decide whether an item still needs input.
 * MarkSurveyAsCompleted flags the open response so GetAuditResponsesReadyToSend returns it, and
 * the attachment methods copy downloaded bytes into rows that already exist.
 */
using Android.Runtime;
using Java.Lang;
using SQLite;
using SQLiteNetExtensions.Extensions;
using PellaTra.Db;
using Shared.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using Exception = System.Exception;
using String = System.String;


namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        #region Building Data

        /// <summary>
        /// Finds or creates the path row keyed by the survey item id and all four path values, and
        /// returns both its id and the row read back by that id. A match needs all five values to
        /// be equal, so changing any one of them creates a separate row.
        /// </summary>
        public static void GetSurveyItemPath(int surveyItemId, int pathValue1, int pathValue2, int pathValue3, int pathValue4, out int surveyItemPathId, out SurveyItemPath surveyItemPath)
        {
            var myItem = new SurveyItemPathData
            {
                surveyitemid = surveyItemId,
                PathValue1 = pathValue1,
                PathValue2 = pathValue2,
                PathValue3 = pathValue3,
                PathValue4 = pathValue4
            };

            // The lookup reads the SurveyItemPath table, while a new row is built as a
            // SurveyItemPathData object, so both types have to keep the same five key columns.
            var dataItem = Helper.Connection.Table<SurveyItemPath>().FirstOrDefault(x =>
                x.SurveyItemId == surveyItemId
                && x.PathValue1 == pathValue1
                && x.PathValue2 == pathValue2
                && x.PathValue3 == pathValue3
                && x.PathValue4 == pathValue4);

            if (dataItem == null)
            {
                var result = Helper.Connection.InsertWithChildren(myItem);
                // The id is read back from the object that was just inserted. It is taken before
                // the result is checked, so it is assigned on both branches.
                surveyItemPathId = myItem.SurveyItemPathId;
                // Any nonzero insert result goes down the failure path. The caller then gets a
                // new, empty SurveyItemPath and the id read above, and no Find is run.
                if (result != 0)
                {
                    CommonLogic.ApplyNotification("Creation of SurveyItemPath failed.",
                        NotificationTypeEnum.LongBottomRed);
                    surveyItemPath = new SurveyItemPath();
                    return;
                }
            }
            else
            {
                surveyItemPathId = (int)dataItem.SurveyItemPathId;
            }

            // Both the found and the newly inserted case end here. The returned row is fetched
            // again by id rather than taken from the object built above.
            surveyItemPath = Helper.Connection.Find<SurveyItemPath>(surveyItemPathId);
        }
        #endregion

        #region Audit
        /// <summary>
        /// Returns the audit id that was passed in when a row with that id already exists or the
        /// insert result is zero. It returns -1 only when an insert was needed and its result was
        /// nonzero.
        /// </summary>
        public static int GetAuditDraft(int auditId)
        {
            var myItem = new AuditData
            {
                auditid = auditId,
            };
            
            var dataItem = Helper.Connection.Table<Audit>().FirstOrDefault(x => x.AuditId == auditId);

            if (dataItem == null)
            {
                var result = Helper.Connection.InsertWithChildren(myItem);
                if (result != 0)
                {
                    CommonLogic.ApplyNotification("Creation of Audit failed.",
                        NotificationTypeEnum.LongBottomRed);
                    return -1;
                }
            }

            return myItem.auditid;
        }

        /// <summary>
        /// Returns true only when a row with this remote id exists and every one of the supplied
        /// fields equals the stored value. The defaults compare against empty strings and false, so
        /// a row whose fields are null counts as different.
        /// </summary>
        private static bool ExtendAudit(long remoteId, int auditId,long employeeId, string assetNo = "", string latitude = "", string longitude = "", string remarks = "", bool completed = false)
        {
            var dataItem = Helper.Connection.Table<Audit>().FirstOrDefault(x => x.RemoteGid == remoteId);

            if (dataItem == null
                    || dataItem.AuditId != auditId
                    || dataItem.PeopleId != employeeId
                    || dataItem.AssetNo != assetNo
                    || dataItem.Latitude != latitude
                    || dataItem.Longitude != longitude
                    || dataItem.Remarks != remarks
                    || dataItem.Completed != completed)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Audit Items

        /// <summary>
        /// Returns the insert result unchanged, leaving callers to read it.
        /// </summary>
        public static int AddAuditItem(AuditItemData myItem)
        {
            return Helper.Connection.InsertWithChildren(myItem);
        }

        /// <summary>
        /// Builds a full AuditItemData from the arguments and updates the row with the matching
        /// primary key. Every column is taken from the arguments, so any value not passed here is
        /// written as whatever the new object holds.
        /// </summary>
        public static void UpdateAuditItem(int remoteId, int auditItemId, int auditId, int parentAuditItemId, int peopleId, int? dateTimeValue, string description, string verifiedBy, string notificationEmail, bool doNotEmailWhenComplete, string trigger, bool completed, string updatedGMT)
        {
            var myAuditItem = new AuditItemData()
            {
                audititemid = auditItemId,
                RemoteGid = remoteId,
                auditid = auditId,
                ParentAuditItemId =   parentAuditItemId,
                PeopleId =  peopleId,
                DateTimeValue =   dateTimeValue,
                Description =  description,
                VerifiedBy =  verifiedBy,
                NotificationEmail =  notificationEmail,
                DoNotEmailWhenComplete =   doNotEmailWhenComplete,
                Trigger =   trigger,
                Completed =   completed,
                UpdatedGMT =   updatedGMT
            };

            try
            {
                var result = Helper.Connection.Update(myAuditItem);
                // An update that does not touch exactly one row, such as a primary key that is not
                // found, only raises a notification. The method returns normally in that case.
                if (result != 1)
                {
                    CommonLogic.ApplyNotification("Update of AuditItem failed.",
                        NotificationTypeEnum.LongBottomRed);
                    
                }
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed after the same notification, so callers never see the
                // failure.
                CommonLogic.ApplyNotification("Update of AuditItem failed.",
                    NotificationTypeEnum.LongBottomRed);
            }
        }

        /// <summary>
        /// Returns false when no item matches. In that case completed keeps the caller's value,
        /// because it is passed by ref and only written when a row is found. The two out values
        /// fall back to false and an empty string.
        /// </summary>
        public static bool GetAuditItemInfo(int auditItemId, ref bool completed, out bool doNotEmailWhenComplete, out string notificationEmail)
        {
            var dataItem = Helper.Connection.Table<AuditItem>().FirstOrDefault(x => x.AuditItemId == auditItemId);
            
            if (dataItem != null)
            {
                // Comparing with true maps a stored null to false.
                completed = dataItem.Completed == true;
                doNotEmailWhenComplete = dataItem.DoNotEmailWhenComplete == true;
                notificationEmail = dataItem.NotificationEmail;
                return true;
            }

            doNotEmailWhenComplete =false;
            notificationEmail = string.Empty;
            return false;
        }

        #endregion

        #region Audit Responses
        /// <summary>
        /// Text answers go through this overload, which first refreshes the local audit from the
        /// server through SetAuditDetails. The other overloads skip that step.
        /// </summary>
        public static Guid CreateResponse(int auditId, long employeeId, AuditItem item, string responseText)
        {
            SetAuditDetails(item);

            var answer = new AuditResponse()
            {
                AuditId = auditId,
                PeopleId = employeeId,
                Completed = false
            };

            // A fresh header is written on every call. The item below is tied to it through the
            // unique id the header holds after this write.
            var result = Helper.Connection.InsertOrReplaceWithChildren(answer);

            // The copied RemoteGid is the key that GetResponseDescription, GetResponseText and the
            // Existing* readers later use to find this answer again.
            var myItem = new AuditResponseItem()
            {
                AuditResponseItemUniqueId = Guid.NewGuid(),
                AuditResponseUniqueId = answer.AuditResponseUniqueId,
                AuditId = auditId,
                RemoteGid = item.RemoteGid,
                Name = item.Name,
                Description = item.Description,
                AuditItemTypeId = item.AuditItemTypeId,
                ResponseText = responseText,
                Sequence = item.Sequence,
                InsertedRemoteGid = item.InsertedRemoteGid,
                DeviceCreated = DateTime.UtcNow,
                DeviceUpdated = DateTime.UtcNow
            };

            result = Helper.Connection.InsertWithChildren(myItem);

            return answer.AuditResponseUniqueId;
        }

        /// <summary>
        /// Same two-row write as the text overload, storing the answer in ResponseBoolean and
        /// without the server refresh.
        /// </summary>
        public static Guid CreateResponse(int auditId, long employeeId, AuditItem item, bool responseBoolean)
        {
            var answer = new AuditResponse()
            {
                AuditId = auditId,
                PeopleId = employeeId,
                Completed = false
            };

            var result = Helper.Connection.InsertOrReplaceWithChildren(answer);

            var myItem = new AuditResponseItem()
            {
                AuditResponseItemUniqueId = Guid.NewGuid(),
                AuditResponseUniqueId = answer.AuditResponseUniqueId,
                AuditId = auditId,
                RemoteGid = item.RemoteGid,
                Name = item.Name,
                Description = item.Description,
                AuditItemTypeId = item.AuditItemTypeId,
                ResponseBoolean = responseBoolean,
                Sequence = item.Sequence,
                InsertedRemoteGid = item.InsertedRemoteGid,
                DeviceCreated = DateTime.UtcNow,
                DeviceUpdated = DateTime.UtcNow
            };

            result = Helper.Connection.InsertWithChildren(myItem);

            return answer.AuditResponseUniqueId;
        }

        /// <summary>
        /// Same two-row write, storing a possibly null integer in ResponseInt.
        /// </summary>
        public static Guid CreateResponse(int auditId, long employeeId, AuditItem item, int? responseInt)
        {
            var answer = new AuditResponse()
            {
                AuditId = auditId,
                PeopleId = employeeId,
                Completed = false
            };

            var result = Helper.Connection.InsertOrReplaceWithChildren(answer);

            var myItem = new AuditResponseItem()
            {
                AuditResponseItemUniqueId = Guid.NewGuid(),
                AuditResponseUniqueId = answer.AuditResponseUniqueId,
                AuditId = auditId,
                RemoteGid = item.RemoteGid,
                Name = item.Name,
                Description = item.Description,
                AuditItemTypeId = item.AuditItemTypeId,
                ResponseInt = responseInt,
                Sequence = item.Sequence,
                InsertedRemoteGid = item.InsertedRemoteGid,
                DeviceCreated = DateTime.UtcNow,
                DeviceUpdated = DateTime.UtcNow
            };

            result = Helper.Connection.InsertWithChildren(myItem);

            return answer.AuditResponseUniqueId;
        }

        /// <summary>
        /// Same two-row write, storing a possibly null decimal in ResponseDecimal.
        /// </summary>
        public static Guid CreateResponse(int auditId, long employeeId, AuditItem item, decimal? responseDecimal)
        {
            var answer = new AuditResponse()
            {
                AuditId = auditId,
                PeopleId = employeeId,
                Completed = false
            };

            var result = Helper.Connection.InsertOrReplaceWithChildren(answer);

            var myItem = new AuditResponseItem()
            {
                AuditResponseItemUniqueId = Guid.NewGuid(),
                AuditResponseUniqueId = answer.AuditResponseUniqueId,
                AuditId = auditId,
                RemoteGid = item.RemoteGid,
                Name = item.Name,
                Description = item.Description,
                AuditItemTypeId = item.AuditItemTypeId,
                ResponseDecimal = responseDecimal,
                Sequence = item.Sequence,
                InsertedRemoteGid = item.InsertedRemoteGid,
                DeviceCreated = DateTime.UtcNow,
                DeviceUpdated = DateTime.UtcNow
            };

            result = Helper.Connection.InsertWithChildren(myItem);

            return answer.AuditResponseUniqueId;
        }

        /// <summary>
        /// Same two-row write, storing the chosen list value together with accompanying text.
        /// </summary>
        public static Guid CreateResponse(int auditId, long employeeId, AuditItem item, int? responseList, string responseText)
        {
            var answer = new AuditResponse()
            {
                AuditId = auditId,
                PeopleId = employeeId,
                Completed = false
            };

            var result = Helper.Connection.InsertOrReplaceWithChildren(answer);

            var myItem = new AuditResponseItem()
            {
                AuditResponseItemUniqueId = Guid.NewGuid(),
                AuditResponseUniqueId = answer.AuditResponseUniqueId,
                AuditId = auditId,
                RemoteGid = item.RemoteGid,
                Name = item.Name,
                Description = item.Description,
                AuditItemTypeId = item.AuditItemTypeId,
                ResponseList = responseList,
                ResponseText = responseText,
                Sequence = item.Sequence,
                InsertedRemoteGid = item.InsertedRemoteGid,
                DeviceCreated = DateTime.UtcNow,
                DeviceUpdated = DateTime.UtcNow
            };

            result = Helper.Connection.InsertWithChildren(myItem);

            return answer.AuditResponseUniqueId;
        }

        /// <summary>
        /// Takes the audit id from the item, else from the fallback, else 0. It merges server data
        /// for that audit into the local row, but only when a cached location is available.
        /// </summary>
        private static void SetAuditDetails(AuditItem item = null, int? fallbackAuditId = null)
        {
            var auditId = item?.AuditId ?? fallbackAuditId.GetValueOrDefault();
            // Waits synchronously on the cached location task. Without a location, nothing is
            // fetched or changed.
            if (LocationLogic.CachedLocation().Result == null)
            {
                return;
            }
            // The server call uses an uncancellable token and also waits synchronously.
            var auditData = new ApiLogic(default(System.Threading.CancellationToken)).GetAuditData(auditId);
            var existingItem = Helper.Connection.Table<Audit>().FirstOrDefault(x => x.AuditId == auditId);
            if (auditData != null && existingItem != null)
            {
                // Checks whether another local audit already holds the remote id that the server
                // returned. Copying the id without this check would leave two audits sharing one
                // remote id.
                var otherAudit = Helper.Connection.Table<Audit>().FirstOrDefault(x => x.RemoteGid == auditData.remoteid && x.AuditId != auditId);
                if (otherAudit == null)
                {
                    // No conflict exists, so the server's remote id, asset number, coordinates and
                    // remarks are copied onto the local audit.
                    existingItem.RemoteGid = auditData.remoteid;
                    existingItem.AssetNo = auditData.assetno;
                    existingItem.Latitude = auditData.latitude;
                    existingItem.Longitude = auditData.longitude;
                    existingItem.Remarks = auditData.remarks;
                    Helper.Connection.Update(existingItem);
                }
                else
                {
                    // In the conflict case, each response item belonging to the other audit's
                    // items is re-pointed at this audit. Only the first matching response item per
                    // audit item is moved.
                    foreach (var auditItem in Helper.Connection.Table<AuditItem>().Where(x => x.AuditId == otherAudit.AuditId))
                    {
                        var responseItem = Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(x => x.AuditId == auditItem.AuditId && x.RemoteGid == auditItem.RemoteGid);
                        if (responseItem != null)
                        {
                            responseItem.AuditId = existingItem.AuditId;
                            Helper.Connection.Update(responseItem);
                        }
                    }

                    // Open responses of the other audit also move to this audit. Completed ones
                    // keep the old audit id, which is deleted just below.
                    foreach (var openResponse in Helper.Connection.Table<AuditResponse>().Where(x => x.AuditId == otherAudit.AuditId && x.Completed == false))
                    {
                        openResponse.AuditId = auditId;
                        Helper.Connection.Update(openResponse);
                    }

                    Helper.Connection.Delete(otherAudit);
                }
                // Re-reads the audit after the merge and copies the server fields again. In the
                // conflict case this is the only place the local row receives the remote id.
                var existingAudit = Helper.Connection.Table<Audit>().FirstOrDefault(x => x.AuditId == auditId);
                if (existingAudit != null)
                {
                    existingAudit.RemoteGid = auditData.remoteid;
                    existingAudit.AssetNo = auditData.assetno;
                    existingAudit.Latitude = auditData.latitude;
                    existingAudit.Longitude = auditData.longitude;
                    existingAudit.Remarks = auditData.remarks;
                    Helper.Connection.Update(existingAudit);
                }
            }
            
        }

        /// <summary>
        /// Attaches a photo record to the response item whose response id matches and whose
        /// AuditItemTypeId equals the auditItemId argument. If none is found, the method returns
        /// without doing anything.
        /// </summary>
        public static void AddPhotoToAuditResponseItem(Guid responseId, int auditItemId, string photoFilePath, string photoName, Guid photoUniqueId)
        {
            var existingItem = Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(x => x.AuditResponseUniqueId == responseId && x.AuditItemTypeId == auditItemId);

            if (existingItem == null) return;

            var myAuditResponseItemPhoto = new AuditResponseItemPhoto
            {
                ResponsePhotoUniqueId = Guid.NewGuid(),
                AuditResponseItemId = existingItem.AuditResponseItemUniqueId,
                PhotoUniqueId = photoUniqueId,
                PhotoFileName = photoName,
                PhotoFilePath = photoFilePath
            };

            Helper.Connection.Insert(myAuditResponseItemPhoto);
        }

        /// <summary>
        /// Creates a bare response item holding only its ids under the given response, then
        /// attaches the photo to it. Name, sequence and RemoteGid stay unset.
        /// </summary>
        public static void AddPhotoToNewAuditResponseItem(Guid responseId, int auditItemId, string photoFilePath, string photoName, Guid photoUniqueId)
        {
            var newAuditItem = new AuditResponseItem()
            {
                AuditResponseItemUniqueId = Guid.NewGuid(),
                AuditResponseUniqueId = responseId,
                AuditItemTypeId = auditItemId
            };

            var result = Helper.Connection.InsertOrReplaceWithChildren(newAuditItem);

            var myAuditResponseItemPhoto = new AuditResponseItemPhoto
            {
                ResponsePhotoUniqueId = Guid.NewGuid(),
                AuditResponseItemId = newAuditItem.AuditResponseItemUniqueId,
                PhotoUniqueId = photoUniqueId,
                PhotoFileName = photoName,
                PhotoFilePath = photoFilePath
            };

            Helper.Connection.Insert(myAuditResponseItemPhoto);
        }
        #endregion

        #region Completing Survey

        /// <summary>
        /// Completes the first open response of the signed-in employee for this audit, stamping the
        /// time and battery level. It returns Guid.Empty when no open response exists.
        /// </summary>
        public static Guid MarkSurveyAsCompleted(int auditId, DateTime completedTime, float batteryLevel)
        {
            var myResponse = Helper.Connection.Table<AuditResponse>().FirstOrDefault(x => x.AuditId == auditId && x.PeopleId == AuthorisationLogic.EmployeeId && x.Completed == false);
            
            if (myResponse != null)
            {
                myResponse.Completed = true;
                myResponse.CompletedTime = completedTime;
                myResponse.SolutionBatteryPercentage = batteryLevel;
                Helper.Connection.Update(myResponse);
            }
            return myResponse?.AuditResponseUniqueId ?? Guid.Empty;
        }

        #endregion

        #region Sending Surveys

        /// <summary>
        /// Only completed responses whose RemoteSent is null or false are returned, so setting
        /// RemoteSent to true removes a response from later sends.
        /// </summary>
        public static List<AuditResponse> GetAuditResponsesReadyToSend()
        {
            return Helper.Connection.Table<AuditResponse>().Where(x => x.Completed == true && (x.RemoteSent == null || x.RemoteSent == false)).ToList();
        }

        #endregion 

        #region Surveys

        /// <summary>
        /// Only top-level items count, meaning those with no parent item. An item counts as
        /// answered when GetResponseDescription returns non-empty text.
        /// </summary>
        public static bool CanStartSurvey(int auditId, int employeeId)
        {
            var auditItems = Helper.Connection.Table<AuditItem>().Where(x => x.AuditId == auditId && x.ParentAuditItemId == null);
            var myItems = new List<ItemPair<AuditItem, string>>();
            
            foreach (var item in auditItems)
            {
                myItems.Add(new ItemPair<AuditItem, string>(item, GetResponseDescription(auditId, employeeId, item)));
            }

            // TrueForAll on an empty list is true, so an audit with no top-level items can always
            // be started.
            return myItems.TrueForAll(x => x.e2 != string.Empty);
        }

        #endregion

        #region NEW STUFF

        /// <summary>
        /// Returns display text for the item's answer within the employee's open response, or an
        /// empty string. For example, a stored ResponseInt of 7 on an integer-type item gives
        /// "[Answer] 7".
        /// </summary>
        public static string GetResponseDescription(int auditId, long employeeId, AuditItem item)
        {
            // When no open response exists, a new, unsaved AuditResponse stands in. The lookup
            // below then searches with that placeholder's id.
            var existingItems = Helper.Connection.Table<AuditResponse>().Where(x => x.AuditId == auditId && x.PeopleId == employeeId && x.Completed == false).DefaultIfEmpty(new AuditResponse());
            // The group join pairs each response with the item's audit record and falls back to
            // the item itself when nothing matches. Because the response side comes from the list
            // above, the pair keeps whichever response is first.
            var existingItem = (from x in existingItems
                                join y in Helper.Connection.Table<AuditItem>() on new { x.AuditId, x.RemoteGid } equals new { AuditId = item.AuditId, RemoteGid =  y.RemoteGid } into yr
                                from y in yr.DefaultIfEmpty(item)
                                select new JoinedPair<AuditItem, AuditResponse>(y, x)).FirstOrDefault(x => x.e2 != null);
            

            if (existingItem == null)
            {
                return string.Empty;
            }
            var response = Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(x => x.AuditResponseUniqueId == existingItem.e2.AuditResponseUniqueId && x.RemoteGid == item.RemoteGid);

            // The checks run in a fixed order: list, boolean, integer, decimal, then text. A typed
            // item whose typed column is null falls through to the ResponseText description.
            return (response == null)
                ? string.Empty
                : (IsListItem(existingItem.e1) && response.ResponseList != null)
                    ? GetListText((int)response.ResponseList)
                    : (IsBooleanItem(existingItem.e1) && response.ResponseBoolean != null)
                        ? GetBooleanDescription((bool)response.ResponseBoolean)
                        : (IsIntegerItem(existingItem.e1) && response.ResponseInt != null)
                            ? GetIntegerDescription((int)response.ResponseInt)
                            : (IsDecimalItem(existingItem.e1) && response.ResponseDecimal != null)
                                ? GetDecimalDescription((decimal)response.ResponseDecimal)
                                : GetTextDescription(response.ResponseText);
        }

        /// <summary>
        /// Type ids 106, 204 and 205 count as boolean answers.
        /// </summary>
        private static bool IsBooleanItem(AuditItem item)
        {
            return item.AuditItemTypeId == 106 ||
                   item.AuditItemTypeId == 204 || item.AuditItemTypeId == 205;
        }

        /// <summary>
        /// Type ids 1, 2, 3, 103, 104 and 105 count as integer answers.
        /// </summary>
        private static bool IsIntegerItem(AuditItem item)
        {
            return item.AuditItemTypeId == 1 || item.AuditItemTypeId == 2 || item.AuditItemTypeId == 3 || item.AuditItemTypeId == 103 ||
                item.AuditItemTypeId == 104 || item.AuditItemTypeId == 105;
        }

        /// <summary>
        /// Only type id 4 counts as a decimal answer.
        /// </summary>
        private static bool IsDecimalItem(AuditItem item)
        {
            return item.AuditItemTypeId == 4;
        }

        /// <summary>
        /// Type ids 201 to 203 count as list selections, which GetListText turns into text.
        /// </summary>
        private static bool IsListItem(AuditItem item)
        {
            return item.AuditItemTypeId == 201 || item.AuditItemTypeId == 202 || item.AuditItemTypeId == 203;
        }

        private static string GetBooleanDescription(bool answer)
        {

            return (answer)
                ? "[Answer] Yes"
                : "[Answer] No";
        }

        private static string GetIntegerDescription(int answer)
        {
            return "[Answer] " + answer.ToString();
        }

        private static string GetDecimalDescription(decimal answer)
        {
            return "[Answer] " + answer.ToString();
        }

        /// <summary>
        /// Reads the first response for the item's audit, whatever its employee or completion
        /// state. It reports Unknown when there is none, Blank when no signature is stored, and
        /// Provided otherwise.
        /// </summary>
        public static string GetSignatureDescription(AuditItem item)
        {
            var existingItem = Helper.Connection.Table<AuditResponse>().FirstOrDefault(x =>
                 x.AuditId == item.AuditId);

            if (existingItem == null)
            {
                return "[Signature:Unknown]";
            }
            if (string.IsNullOrEmpty(existingItem.SignatureBase64))
            {
                return "[Signature:Blank]";
            }

            return "[Signature:Provided]";
        }

        /// <summary>
        /// Returns the employee's open responses for the audit, or a single unsaved placeholder
        /// when there are none, so the sequence is never empty.
        /// </summary>
        public static IEnumerable<AuditResponse> GetAuditResponses(AuditItem item, int auditId, long employeeId)
        {
            return Helper.Connection.Table<AuditResponse>().Where(x =>
                 x.AuditId == auditId && x.PeopleId == employeeId && x.Completed == false).DefaultIfEmpty(new AuditResponse());
        }

        /// <summary>
        /// Uses the same join as GetResponseDescription but without a fallback item. It returns the
        /// first response's unique id, which is the placeholder's id when the employee has no open
        /// response.
        /// </summary>
        public static Guid? GetResponseUniqueId(AuditItem item, int auditId, long employeeId)
        {
            var existingCommentItems = Helper.Connection.Table<AuditResponse>().Where(x =>
                 x.AuditId == auditId && x.PeopleId == employeeId && x.Completed == false).DefaultIfEmpty(new AuditResponse());
            var existingItem = (from x in existingCommentItems
                                join y in Helper.Connection.Table<AuditItem>() on new { x.AuditId, x.RemoteGid } equals new { AuditId = item.AuditId, RemoteGid =  y.RemoteGid } into yr
                                from y in yr.DefaultIfEmpty()
                                select new JoinedPair<AuditItem, AuditResponse>(y, x)).FirstOrDefault(x => x.e2 != null);
            return existingItem?.e2.AuditResponseUniqueId;
        }

        /// <summary>
        /// Returns the stored text prefixed with "[Comment] ", or an empty string when no matching
        /// response item or text exists.
        /// </summary>
        public static string GetResponseText(AuditItem item, Guid responseId)
        {
            var existingItem = Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(x =>
                 x.AuditResponseUniqueId == responseId && x.RemoteGid == item.RemoteGid);

            return (existingItem?.ResponseText != null)
                ? "[Comment] " + existingItem.ResponseText
                : string.Empty;
        }

        /// <summary>
        /// True only when the item has not been responded to and the position is not the first one.
        /// For example, (false, 2) gives true, while (false, 0) and (true, 2) give false.
        /// </summary>
        public static bool IsCompleted(bool respondedTo, int currentAuditItemPosition)
        {
            return !respondedTo && currentAuditItemPosition != 0;
        }

        /// <summary>
        /// With a null or empty response id, a blank placeholder is used, so the result is false.
        /// The result is true only when the stored ResponseBoolean is true.
        /// </summary>
        public static bool ExistingBoolean(AuditItem item, Guid? responseId)
        {
            var existingBoolean = (responseId != null && responseId != Guid.Empty) ? Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(x =>
                x.AuditResponseUniqueId == responseId && x.RemoteGid == item.RemoteGid): new AuditResponseItem();

            return existingBoolean != null && existingBoolean.ResponseBoolean == true;
        }

        /// <summary>
        /// A null or empty response id yields the non-null placeholder, so this returns true. With
        /// a real id, it returns true only when a matching response item exists.
        /// </summary>
        public static bool ExistingEditBoolean(AuditItem item, Guid? responseId)
        {
            var existingEditBoolean = (responseId != null && responseId != Guid.Empty)? Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(x =>
                x.AuditResponseUniqueId == responseId && x.RemoteGid == item.RemoteGid): new AuditResponseItem();

            return existingEditBoolean != null;
        }


        /// <summary>
        /// Returns 0 when there is no id, no matching row, or no stored integer.
        /// </summary>
        public static int ExistingInteger(AuditItem item, Guid? responseId)
        {
            var existingInteger = (responseId != null && responseId != Guid.Empty) ? Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(x =>
                 x.AuditResponseUniqueId == responseId && x.RemoteGid == item.RemoteGid): new AuditResponseItem();

            return (existingInteger != null && existingInteger.ResponseInt != null) ? (int)existingInteger.ResponseInt : 0;
        }

        /// <summary>
        /// Returns 0 when there is no id, no matching row, or no stored decimal.
        /// </summary>
        public static decimal ExistingDecimal(AuditItem item, Guid? responseId)
        {
            var existingDecimal = (responseId != null && responseId != Guid.Empty) ? Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(x =>
                x.AuditResponseUniqueId == responseId && x.RemoteGid == item.RemoteGid): new AuditResponseItem();

            return (existingDecimal?.ResponseDecimal != null) ? (decimal)existingDecimal.ResponseDecimal : 0;
        }

        /// <summary>
        /// Returns an empty list when the response id is null. Otherwise item must be supplied,
        /// because its RemoteGid is read inside the query.
        /// </summary>
        public static List<AuditResponseItemPhoto> GetPhotos(Guid? responseUniqueId, AuditItem item = null)
        {
            // When no response item matches, the placeholder's id is used to search photos, so the
            // result is simply whatever photos carry that id.
            return responseUniqueId != null ?
                 (from responseItem in Helper.Connection.Table<AuditResponseItem>().Where(x => x.AuditResponseUniqueId == responseUniqueId
                 && x.RemoteGid == item.RemoteGid).DefaultIfEmpty(new AuditResponseItem())
                  from photo in Helper.Connection.Table<AuditResponseItemPhoto>()
                      .Where(x => x.AuditResponseItemId == responseItem.AuditResponseItemUniqueId)
                  select photo).ToList()
                : new List<AuditResponseItemPhoto>();
        }

        /// <summary>
        /// Each typed lookup only finds rows whose relevant column is non-null. Without a usable
        /// response id, the lookups fall back to non-null placeholders, which count as present.
        /// </summary>
        public static bool IsAnswered(bool respondedTo, AuditItem item, int auditId, Guid? responseId)
        {
            var existingBoolean = (responseId != null && responseId != Guid.Empty) ? Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(x =>
                x.ResponseBoolean != null && x.AuditResponseUniqueId == responseId && x.RemoteGid == item.RemoteGid)
                : new AuditResponseItem();
            var existingComment = Helper.Connection.Table<AuditResponse>().FirstOrDefault(x => x.AuditResponseUniqueId == responseId && x.Completed == false);
            var existingInt = (responseId != null && responseId != Guid.Empty)
                ? Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(x =>
                     x.ResponseInt != null && x.AuditResponseUniqueId == responseId && x.RemoteGid == item.RemoteGid)
                : new AuditResponseItem();
            var existingDec = (responseId != null && responseId != Guid.Empty)
            ? Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(x =>
                x.ResponseDecimal != null && x.AuditResponseUniqueId == responseId && x.RemoteGid == item.RemoteGid)
            : new AuditResponseItem();
            var existingExplanation = (responseId != null && responseId != Guid.Empty) ? Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(x =>
                x.AuditResponseUniqueId == responseId && x.RemoteGid == item.RemoteGid) : new AuditResponseItem();
            var existingSelection = (responseId != null && responseId != Guid.Empty)
            ? Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(x =>
                x.ResponseList != null && x.AuditResponseUniqueId == responseId && x.RemoteGid == item.RemoteGid)
            : new AuditResponseItem();
            // Photos are null rather than empty when there is no usable response id, and the type
            // 107 case treats null as unanswered.
            var photos = (responseId != null && responseId != Guid.Empty ) ? GetPhotos(responseId, item) : null;
            var existingDateTime = (responseId != null && responseId != Guid.Empty)
            ? Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(x =>
                 x.ResponseDateTime != null && x.AuditResponseUniqueId == responseId && x.RemoteGid == item.RemoteGid)
            : new AuditResponseItem();


            // Only the listed type ids can return false, each when its own evidence is missing.
            // For example, type 107 with zero photos gives false, and any unlisted type id always
            // gives true.
            return item.AuditItemTypeId switch
            {
                106 when existingBoolean == null => false,
                105 when existingComment == null => false,
                103 when existingInt == null => false,
                4 when existingDec == null => false,
                102 when existingExplanation == null => false,
                201 or 202 or 203 when existingSelection == null => false,
                107 when photos == null || photos.Count == 0 => false,
                _ => true
            };
        }

        /// <summary>
        /// Treats a yesResponse of 1 as YES and any other value as NO. Comments are mandatory only
        /// when commentsMandatory ends with that word and commentMandatory is 1. For example,
        /// yesResponse 0, commentsMandatory "NO", commentMandatory 1, empty textKeyValues and
        /// responseCount 0 give true.
        /// </summary>
        public static bool IsEditResponseRequired(int responseCount, string commentsMandatory, int yesResponse, string textKeyValues, int noResponse, int commentMandatory)
        {
            var boolType = "";
            var mustBeAnswered = 1;

            if (yesResponse == 1)
                boolType = "YES";
            else
                boolType = "NO";

            if (commentsMandatory.EndsWith(boolType))
                mustBeAnswered = commentMandatory;
            else
                mustBeAnswered = 0;

            // Any existing text makes this false, and so does a responseCount that equals neither
            // 0 nor one of the two response values.
            return textKeyValues.Length == 0 && (responseCount == 0 || responseCount == yesResponse || responseCount == noResponse) && mustBeAnswered == 1;
        }

        /// <summary>
        /// Checks run in order, and the first one that matches returns true. A hide setting ending
        /// with the current YES or NO word comes first, then a capture flag equal to EnumOption.No
        /// for the answer given. Last comes the commentsMandatory suffix test.
        /// </summary>
        public static bool CommentMandatory(string hideResponseIfNoMandatory, int captureYes, int captureNo, string commentsMandatory, int yesResponse, int commentMandatory)
        {
            var boolType = "";
            var blnMandatory = 1;

            if (yesResponse == 1)
                boolType = "YES";
            else
                boolType = "NO";

            // A null hide setting skips this check. commentsMandatory gets no such guard and must
            // be non-null.
            if (hideResponseIfNoMandatory != null)
                if (hideResponseIfNoMandatory.EndsWith(boolType))
                    return true;

            if (yesResponse == (int)EnumOption.Yes)
            {
                if (captureYes == (int)EnumOption.No)
                    return true;
            }
            else if (yesResponse == (int)EnumOption.No)
                if (captureNo == (int)EnumOption.No)
                    return true;

            if (commentsMandatory.EndsWith(boolType))
                blnMandatory = commentMandatory;
            else
                blnMandatory = 0;

            // When the suffix does not match, blnMandatory is 0. The result then depends on
            // whether 0 equals EnumOption.No.
            return blnMandatory == (int)EnumOption.No;
        }

        /// <summary>
        /// Deletes the AuditResponse whose primary key equals the argument. A notification follows
        /// when no row was deleted.
        /// </summary>
        public static void ResetCurrentResponse(long remoteId)
        {
            var myResult = Helper.Connection.Delete<AuditResponse>(remoteId);
            if (myResult < 1)
            {
                CommonLogic.ApplyNotification("Resetting Response failed",
                    NotificationTypeEnum.LongBottomRed);
            }
        }

        /// <summary>
        /// Rewrites the stored response found by id with its children. It returns Guid.Empty when
        /// no row matches, and otherwise returns the id even after a failure notification.
        /// </summary>
        public static Guid SaveResponse(AuditItem item, long employeeId, int auditId, Guid? responseId)
        {
            var myAuditResponse = Helper.Connection.Table<AuditResponse>().FirstOrDefault(x => x.AuditResponseUniqueId == responseId);
            if (myAuditResponse == null) return Guid.Empty;
            var myResult = Helper.Connection.InsertOrReplaceWithChildren(myAuditResponse);
            // A nonzero write result is treated as failure here, the same convention the other
            // write paths in this file follow.
            if (myResult != 0)
            {
                CommonLogic.ApplyNotification("Save of Response failed",
                    NotificationTypeEnum.LongBottomRed);
            }
            return myAuditResponse.AuditResponseUniqueId;

        }

        #endregion

        #region ATTACHMENTS

        /// <summary>
        /// Any photo whose PhotoDownloadNotCompleted holds anything other than false counts as a
        /// pending download.
        /// </summary>
        public static bool AttachmentDownloadPending()
        {
            return Helper.Connection.Table<AuditResponseItemPhoto>().Count(x => x.PhotoDownloadNotCompleted != false) > 0;
        }

        public static List<AuditResponse> GetAllAttachmentTemplates()
        {
            // Lists responses that still have no file data and are not yet flagged as missing on
            // the server.
            return Helper.Connection.Table<AuditResponse>().Where(x => x.FileData == null && x.FileNotFound == false).ToList();
        }

        /// <summary>
        /// Lists photos whose bytes have arrived but have not been sent yet.
        /// </summary>
        public static List<AuditResponseItemPhoto> GetAllDownloadedAttachments()
        {
            return Helper.Connection.Table<AuditResponseItemPhoto>().Where(x => x.PhotoBytes != null && x.PhotoSent == false)
                .ToList();
        }

        /// <summary>
        /// Stores a downloaded template on the response whose unique id equals the download's
        /// attachment id. Unknown ids are ignored without any notification.
        /// </summary>
        public static void AddAttachmentTemplate(DownloadAttachmentTemplateResult item)
        {
            var myResponse = Helper.Connection.Table<AuditResponse>().FirstOrDefault(x => x.AuditResponseUniqueId == item.GetBo.AttachmentUniqueId);

            if (myResponse != null)
            {
                myResponse.FileData = item.Data;
                myResponse.FileNotFound = item.FileNotFound;

                var update = Helper.Connection.InsertOrReplaceWithChildren(myResponse);
                if (update != 0)
                {
                    CommonLogic.ApplyNotification("Update of Template failed",
                        NotificationTypeEnum.LongBottomRed);
                }
                else
                {
                    CommonLogic.ApplyNotification($"{myResponse.FileName} Added",
                        NotificationTypeEnum.LongBottomGreen);
                }
            }
        }

        /// <summary>
        /// Stores downloaded photo bytes and type details on the photo record matching the
        /// download's PhotoUniqueId. It carries the not-completed flag over so
        /// AttachmentDownloadPending can see it.
        /// </summary>
        public static void AddAttachmentPhoto(DownloadAttachmentPhotoResult item)
        {
            var myResponseItem = Helper.Connection.Table<AuditResponseItemPhoto>().FirstOrDefault(x => x.PhotoUniqueId == item.GetBo.PhotoUniqueId);

            if (myResponseItem != null)
            {
                myResponseItem.PhotoBytes = item.Data;
                myResponseItem.PhotoFileTypeDescription = item.FileType;
                myResponseItem.PhotoFileTypeMimetype = item.ContentType;
                myResponseItem.PhotoDownloadNotCompleted = item.NotCompleted;

                var update = Helper.Connection.InsertOrReplaceWithChildren(myResponseItem);
                if (update != 0)
                {
                    CommonLogic.ApplyNotification("Update of Photo failed",
                        NotificationTypeEnum.LongBottomRed);
                }
                else
                {
                    CommonLogic.ApplyNotification("Photo Updated", NotificationTypeEnum.LongBottomGreen);
                }
            }
        }
        #endregion

        #region SITE

        /// <summary>
        /// Wraps the full site list in a JavaList so it can be handed to Android components.
        /// </summary>
        public static JavaList<Site> GetSites()
        {
            return new JavaList<Site>(Helper.Connection.Table<Site>().ToList());
        }

        public static bool SiteExists(long remoteId)
        {
            return Helper.Connection.Table<Site>().Any(x => x.RemoteGid == remoteId);
        }

        /// <summary>
        /// Without a cached location, returns the first MAX_NEARBY_SITES sites in table order.
        /// Otherwise sites are sorted by straight-line distance in kilometres from that location.
        /// </summary>
        public static List<Site> GetNearbySites()
        {
            var allSites = Helper.Connection.Table<Site>().ToList();
            // Blocks on the location task until it completes.
            var location = LocationLogic.CachedLocation().Result;

            if (location == null)
            {
                return allSites.Take(SettingLogic.MAX_NEARBY_SITES).ToList();
            }
            return allSites.OrderBy(x =>
                    GeoLogic.CoordinateDistance(x.SiteLatitude, x.SiteLongitude, location.Latitude, location.Longitude,
                        UnitOfLength.Kilometers)).Take(SettingLogic.MAX_NEARBY_SITES).ToList();
        }
        #endregion
    }
}
