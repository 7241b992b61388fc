/*
 * Stores downloaded audits with their templates, responsible persons, responses and response
 * items, and rebuilds the same tree from local tables for upload. InsertAudit drives the download:
 * it saves the template and store persons, then the Audit row, then each response, which saves its
 * items. Responses must come after the Audit, because they resolve their local AuditId through the
 * audit's RemoteAuditId. GetAuditsData walks the tree the other way. The scoring and lookup
 * helpers read the same tables to total item points, read a people count and list one item per
 * category.
 */
using PellaTra.Db;
using Shared.Api.Account;
using Shared.Api.Account.Audit;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        /// <summary>
        /// Store persons are matched by DisplayPersonId and storeId together, so a person is kept
        /// once per store. The storeId argument, not the data object, decides the store.
        /// </summary>
        public static AuditResponsible InsertAuditResponsible(AuditResponsibleData myAuditResponsible, int storeId)
        {
            var auditResponsible = Helper.Connection.Table<AuditResponsible>().FirstOrDefault(p => p.RemoteId == myAuditResponsible.DisplayPersonId && p.StoreId == storeId);

            if (auditResponsible == null)
            {
                auditResponsible = new AuditResponsible();
                Helper.Connection.Insert(auditResponsible);
            }

            auditResponsible.AccountId = myAuditResponsible.AccountId;
            auditResponsible.RemoteId = myAuditResponsible.DisplayPersonId;
            auditResponsible.DisplayPerson = myAuditResponsible.DisplayPerson;
            auditResponsible.PersonId = myAuditResponsible.PersonId;
            auditResponsible.StoreId = storeId;

            Helper.Connection.Update(auditResponsible);

            return auditResponsible;
        }

        public static AuditTemplate InsertAuditTemplate(AuditTemplateData myAuditTemplate)
        {
            // A template is identified by remote id, account and store together, so the same
            // remote template on two stores gives two local rows.
            var auditTemplate = Helper.Connection.Table<AuditTemplate>().FirstOrDefault(p => p.RemoteId == myAuditTemplate.id && p.AccountId == myAuditTemplate.AccID && p.StoreId == myAuditTemplate.StoreId);
            if (auditTemplate == null)
            {
                auditTemplate = new AuditTemplate();

                Helper.Connection.Insert(auditTemplate);
            }

            auditTemplate.AccountId = myAuditTemplate.AccID;
            auditTemplate.RemoteId = myAuditTemplate.id;
            auditTemplate.Code = myAuditTemplate.code;
            auditTemplate.Name = myAuditTemplate.name;
            auditTemplate.AccountObjectTypeId = myAuditTemplate.AccountObjectTypeId;
            auditTemplate.MinimumStoreScore = myAuditTemplate.minimumStoreScore;
            auditTemplate.StoreTypes = myAuditTemplate.storeTypes;
            auditTemplate.StoreId = myAuditTemplate.StoreId;

            Helper.Connection.Update(auditTemplate);

            return auditTemplate;
        }


        /// <summary>
        /// Returns null when the account has no preferences row.
        /// </summary>
        public static AuditPreferences GetAuditPreference(int accountId)
        {
            return Helper.Connection.Table<AuditPreferences>().FirstOrDefault(p => p.AccountId == accountId);
        }

        public static int InsertAuditPreference(AuditPreferences myItem, int accountId)
        {
            // The account id is written onto the caller's object before the lookup, so the caller
            // sees it after the call.
            myItem.AccountId = accountId;

            var storedItem = GetAuditPreference(accountId);
            // The stored row only decides between Insert and Update. Update writes myItem by its
            // own AuditPreferencesId, so a caller updating existing preferences must pass an
            // object that carries that row's key.
            if (storedItem == null)
            {
                Helper.Connection.Insert(myItem);
            }
            else
            {
                Helper.Connection.Update(myItem);
            }

            return myItem.AuditPreferencesId;
        }

        /// <summary>
        /// Saves one downloaded audit together with everything attached to it, and returns the
        /// dataAccount it was given, not the stored Audit.
        /// </summary>
        public static AuditDataAccount InsertAudit(AuditDataAccount dataAccount, TimexIdType timexType)
        {
            InsertAuditTemplate(dataAccount.AuditTemplate);

            foreach (var aStorePerson in dataAccount.StorePersons)
            {
                // StoreId arrives as a string and is parsed here. A non-numeric value makes
                // int.Parse throw before the Audit row is written, after the template has already
                // been saved.
                InsertAuditResponsible(aStorePerson, int.Parse(dataAccount.StoreId));
            }

            // Commit
            var myAudit = Helper.Connection.Table<Audit>().FirstOrDefault(p => p.AccountId == dataAccount.AccountId && p.RemoteAuditId == dataAccount.id && p.StoreId == dataAccount.StoreId);

            // The Audit is found by account, remote audit id and store string. The text StoreId
            // kept here is what GetAuditsData later compares with
            // AuditResponsible.StoreId.ToString().
            if (myAudit == null)
            {
                myAudit = new Audit();

                Helper.Connection.Insert(myAudit);
            }

            myAudit.AccountId = dataAccount.AccountId;
            myAudit.RemoteAuditId = dataAccount.id;
            myAudit.AuditTemplateId = dataAccount.AuditTemplate.id;
            myAudit.StoreId = dataAccount.StoreId;
            myAudit.StoreName = dataAccount.StoreName;
            myAudit.StoreAddress = dataAccount.StoreAddress;

            // The direction decides which half of the time pair is filled. Out stores the out id
            // and date, and resets TimeInId to 0 and TimeIn to DateTime.MinValue; In does the
            // reverse. Both record dataAccount.id as their remote time id. Any other TimexIdType
            // value leaves every time field as it was.
            switch (timexType)
            {
                case TimexIdType.Out:
                    myAudit.TimeOutId = dataAccount.TimeOutId;
                    myAudit.TimeInId = 0;
                    myAudit.RemoteTimeOutId = dataAccount.id;
                    myAudit.TimeOut = dataAccount.Date;
                    myAudit.TimeIn = DateTime.MinValue;
                    break;

                case TimexIdType.In:
                    myAudit.TimeInId = dataAccount.TimeInId;
                    myAudit.TimeOutId = 0;
                    myAudit.RemoteTimeInId = dataAccount.id;
                    myAudit.TimeOut = DateTime.MinValue;
                    myAudit.TimeIn = dataAccount.Date;
                    break;
            }

            myAudit.PeopleInStore = dataAccount.Peoples;
            myAudit.VisualScore = dataAccount.VisualScore;
            myAudit.EmployeeScore = dataAccount.EmployeeScore;
            myAudit.AssortmentScore = dataAccount.AssortmentScore;
            myAudit.TotalScore = dataAccount.TotalScore;
            myAudit.StoreResponsibleDisplayPersonId = dataAccount.StoreResponsibleDisplayPersonId;
            myAudit.StoreResponsibleEmployeeCodeId = dataAccount.StoreResponsibleEmployeeCodeId;

            // Every save marks the audit as not done, even when the row already existed with
            // IsDone set.
            myAudit.IsDone = false;

            Helper.Connection.Update(myAudit);

            // Responses are saved only after the Update above, because InsertAuditResponse finds
            // this Audit by RemoteAuditId to fill its local AuditId. Before that write, a new row
            // does not yet carry the remote id.
            if (dataAccount.AuditResponses != null)
            {
                foreach (AuditResponseData item in dataAccount.AuditResponses)
                {
                    InsertAuditResponse(item);
                }
            }

            return dataAccount;
        }

        public static AuditResponse InsertAuditResponse(AuditResponseData item)
        {
            // Responses are keyed by AuditResponseUniqueId, so saving the same response again
            // updates it in place.
            AuditResponse myAuditResponse = Helper.Connection.Table<AuditResponse>().FirstOrDefault(p => p.AuditResponseUniqueId == item.AuditResponseUniqueId);

            if (myAuditResponse == null)
            {
                myAuditResponse = new AuditResponse { AuditResponseUniqueId = item.AuditResponseUniqueId };

                Helper.Connection.Insert(myAuditResponse);
            }

            myAuditResponse.RemoteId = item.auditId;
            // The response is linked to the local Audit through the remote audit id. When that
            // audit is not stored yet, AuditId becomes 0, and GetAuditsData, which selects
            // responses by local AuditId, will not find the response.
            myAuditResponse.AuditId = Helper.Connection.Table<Audit>().FirstOrDefault(p => p.RemoteAuditId == item.auditId)?.AuditId ?? 0;
            myAuditResponse.AuditResponseUniqueId = item.AuditResponseUniqueId;
            myAuditResponse.TemplateCode = item.TemplateCode;
            myAuditResponse.TemplateName = item.TemplateName;
            // A missing createdDate is stored as DateTime.MinValue rather than left null.
            myAuditResponse.CreatedDate = item.createdDate ?? DateTime.MinValue;
            myAuditResponse.AccountId = item.AccountId;

            Helper.Connection.Update(myAuditResponse);

            if (item.AuditResponseItems != null)
            {
                foreach (AuditResponseItemData myAuditResponseItem in item.AuditResponseItems)
                {
                    // Each item data object gets the response's AccountId before it is saved,
                    // which changes the caller's object, so items always share their response's
                    // account.
                    myAuditResponseItem.AccountId = item.AccountId;
                    InsertAuditResponseItem(myAuditResponseItem);
                }
            }

            return myAuditResponse;
        }

        public static AuditResponseItem InsertAuditResponseItem(AuditResponseItemData myAuditResponseItem)
        {
            // Items are matched by RemoteId. The local AuditResponseItemUniqueId is a fresh Guid
            // made only when the row is first inserted, and it stays the same on later updates.
            var auditResponseItem = Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(p => p.RemoteId == myAuditResponseItem.RemoteId);

            if (auditResponseItem == null)
            {
                auditResponseItem = new AuditResponseItem { AuditResponseItemUniqueId = Guid.NewGuid() };

                Helper.Connection.Insert(auditResponseItem);
            }

            auditResponseItem.AuditResponseUniqueId = myAuditResponseItem.AuditResponseUniqueId;
            auditResponseItem.AuditItemId = myAuditResponseItem.AuditItemId;
            auditResponseItem.RemoteId = myAuditResponseItem.RemoteId;
            auditResponseItem.Response = myAuditResponseItem.Response;
            auditResponseItem.Comment = myAuditResponseItem.Comment;
            auditResponseItem.AccountId = myAuditResponseItem.AccountId;

            Helper.Connection.Update(auditResponseItem);

            return auditResponseItem;
        }

        /// <summary>
        /// Returns a deferred query that runs only when enumerated. It includes only audits of the
        /// given accounts that are not deleted and have a non-empty OrganisationNumberRaw.
        /// </summary>
        public static IEnumerable<Audit> GetAudits(int[] accountId)
        {
            return Helper.Connection.Table<Audit>()
                .Where(p => Enumerable.Contains(accountId, p.AccountId) && p.DeletedTime == null &&
                            !string.IsNullOrEmpty(p.OrganisationNumberRaw));
        }

        /// <summary>
        /// Builds the upload tree from local tables; a null accountId gives an empty list.
        /// </summary>
        public static List<AuditDataAccount> GetAuditsData(int[] accountId)
        {
            List<AuditDataAccount> auditUploadData = new List<AuditDataAccount>();

            if (accountId != null)
            {
                foreach (int account in accountId)
                {
                    // Audits are read for the AccountId of the user person found for each account,
                    // not for the loop value itself.
                    var userPerson = DbLogic.GetUserPerson(account);

                    foreach (Audit audit in DbLogic.GetAudits(new[] { userPerson.AccountId }))
                    {
                        // The template is looked up by remote id alone, without account or store;
                        // when none is found, the upload carries template id 0.
                        AuditTemplate myAuditTemplate =
                            Helper.Connection.Table<AuditTemplate>()
                                .FirstOrDefault(p => p.RemoteId == audit.AuditTemplateId);

                        // The upload object uses RemoteAuditId as its id, so the receiver sees its
                        // own audit id rather than the local key.
                        AuditDataAccount auditData = new AuditDataAccount
                        {
                            AccountId = userPerson.AccountId,
                            id = audit.RemoteAuditId,
                            AuditTemplate = new AuditTemplateData
                            {
                                id = myAuditTemplate?.RemoteId ?? 0
                            },
                            StoreId = audit.StoreId,
                            OrganisationName = audit.OrganisationName ?? "",
                            OrganisationNumberRaw = audit.OrganisationNumberRaw ?? "",
                            StoreName = audit.StoreName,
                            StoreAddress = audit.StoreAddress,
                            AuditDate = audit.AuditDate,
                            RemoteTimeOutId = audit.RemoteTimeOutId,
                            RemoteTimeInId = audit.RemoteTimeInId,
                            TimeOutId = audit.TimeOutId,
                            TimeInId = audit.TimeInId,
                            TimeOut = audit.TimeOut,
                            TimeIn = audit.TimeIn,
                            AssortmentScore = audit.AssortmentScore,
                            StoreResponsibleDisplayPersonId = audit.StoreResponsibleDisplayPersonId,
                            StoreResponsibleEmployeeCodeId = audit.StoreResponsibleEmployeeCodeId
                        };

                        // Store Persons
                        IEnumerable<AuditResponsible> storePersons =
                            Helper.Connection.Table<AuditResponsible>().ToList().Where(p => p.StoreId.ToString() == audit.StoreId);

                        // The whole AuditResponsible table is loaded and filtered in memory by
                        // comparing StoreId.ToString() with the audit's string StoreId, so store
                        // 42 matches "42" but not "042". Where never yields null, so this branch
                        // always runs and StorePersons is at least an empty list.
                        if (storePersons != null)
                        {
                            auditData.StorePersons = new List<AuditResponsibleData>();

                            foreach (AuditResponsible storePerson in storePersons)
                            {
                                AuditResponsibleData auditResponsibleData = new AuditResponsibleData
                                {
                                    AccountId = storePerson.AccountId,
                                    DisplayPersonId = storePerson.RemoteId,
                                    DisplayPerson = storePerson.DisplayPerson,
                                    PersonId = storePerson.PersonId
                                };

                                // Duplicates are left out only as far as the data type's Equals
                                // recognises two instances as equal; the same holds for the later
                                // Contains checks.
                                if (!auditData.StorePersons.Contains(auditResponsibleData))
                                {
                                    auditData.StorePersons.Add(auditResponsibleData);
                                }
                            }
                        }

                        // AuditResponses
                        SQLite.TableQuery<AuditResponse> auditResponses =
                            Helper.Connection.Table<AuditResponse>().Where(p => p.AuditId == audit.AuditId);

                        // Responses are found by local AuditId, so a response saved while its
                        // audit was missing, with AuditId 0, is left out. The query is never null,
                        // so AuditResponses is always assigned.
                        if (auditResponses != null)
                        {
                            auditData.AuditResponses = new List<AuditResponseData>();

                            foreach (AuditResponse auditResponse in auditResponses)
                            {
                                // auditId is set back to the remote audit id, the reverse of the
                                // mapping InsertAuditResponse makes on download.
                                AuditResponseData auditResponseData = new AuditResponseData
                                {
                                    AccountId = auditResponse.AccountId,
                                    auditId = audit.RemoteAuditId,
                                    AuditResponseUniqueId = auditResponse.AuditResponseUniqueId,
                                    TemplateCode = auditResponse.TemplateCode,
                                    TemplateName = auditResponse.TemplateName,
                                    createdDate = auditResponse.CreatedDate
                                };

                                // AuditResponseItems
                                SQLite.TableQuery<AuditResponseItem> auditResponseItems =
                                    Helper.Connection.Table<AuditResponseItem>().Where(p => p.AuditResponseUniqueId == auditResponse.AuditResponseUniqueId);

                                if (auditResponseItems != null)
                                {
                                    auditResponseData.AuditResponseItems = new List<AuditResponseItemData>();

                                    foreach (var auditResponseItem in auditResponseItems)
                                    {
                                        AuditResponseItemData auditResponseItemData = new AuditResponseItemData
                                        {
                                            RemoteId = auditResponseItem.RemoteId,
                                            AuditResponseUniqueId = auditResponseItem.AuditResponseUniqueId,
                                            AccountId = auditResponseItem.AccountId,
                                            AuditItemId = auditResponseItem.AuditItemId,
                                            Comment = auditResponseItem.Comment,
                                            AuditId = audit.RemoteAuditId,
                                            Response = auditResponseItem.Response
                                        };

                                        if (auditResponseData.AuditResponseItems.Contains(auditResponseItemData) == false)
                                        {
                                            auditResponseData.AuditResponseItems.Add(auditResponseItemData);
                                        }
                                    }
                                }

                                if (auditData.AuditResponses.Contains(auditResponseData) == false)
                                {
                                    auditData.AuditResponses.Add(auditResponseData);
                                }
                            }
                        }

                        if (auditUploadData.Contains(auditData) == false)
                        {
                            auditUploadData.Add(auditData);
                        }
                    }
                }
            }

            return auditUploadData;
        }

        /// <summary>
        /// Totals, over all given responses, the Points of template items answered with the exact
        /// string "1". Each response is tied to its Audit by local AuditId, and that audit's
        /// template selects the items from allAuditItems. Example: items worth 2, 3 and 5 answered
        /// "1", "0" and not at all give 2 for one response; two such responses give 4.
        /// </summary>
        public static double AuditScore(IEnumerable<AuditResponse> auditResponses, IEnumerable<AuditItem> allAuditItems)
        {
            double scorePoints = 0;

            foreach (AuditResponse auditResponse in auditResponses)
            {
                Audit myAudit = Helper.Connection.Table<Audit>().FirstOrDefault(p => p.AuditId == auditResponse.AuditId);

                IEnumerable<AuditItem> currentAuditItems = allAuditItems.Where(p => p.AuditTemplateId == myAudit?.AuditTemplateId);

                // One query runs per item per response to find the response item by item id and
                // response Guid. A missing item or any other answer text adds nothing.
                double selectedPoints = (from myAuditItem in currentAuditItems
                                         let myAuditResponseItem = Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(p => p.AuditItemId == myAuditItem.AuditItemId
                                                                && p.AuditResponseUniqueId == auditResponse.AuditResponseUniqueId)
                                         where myAuditResponseItem?.Response == "1"
                                         select myAuditItem.Points).Sum();

                System.Diagnostics.Debug.WriteLine("SelectedPoints: " + selectedPoints);

                scorePoints = scorePoints + selectedPoints;
            }

            return scorePoints;
        }

        /// <summary>
        /// Sums, once per response, the Points of the mandatory items, meaning those that are not
        /// optional, are active and are worth more than 0, and that belong to the audit's template
        /// and the response's AccountId. Whether an item was answered does not change the sum.
        /// Example: mandatory items worth 4 and 6 with two responses on that template give 20.
        /// </summary>
        public static double MandatoryAuditScore(IEnumerable<AuditResponse> auditResponses, IEnumerable<AuditItem> allAuditItems)
        {
            double mandatoryScorePoints = 0;

            var myMandatoryAuditItems = from mandatoryItem in allAuditItems where mandatoryItem.IsOptional == false && mandatoryItem.IsActive && mandatoryItem.Points > 0 select mandatoryItem;

            // With no responses, DefaultIfEmpty supplies one blank AuditResponse. The loop then
            // still runs once with the default AuditId and AccountId, and the result depends on
            // whether an Audit is stored under that default id.
            foreach (AuditResponse auditResponse in auditResponses.DefaultIfEmpty(new AuditResponse()))
            {
                Audit myAudit = Helper.Connection.Table<Audit>().FirstOrDefault(p => p.AuditId == auditResponse.AuditId);

                IEnumerable<AuditItem> myMandatoryAuditItemList = myMandatoryAuditItems.Where(p => p.AuditTemplateId == myAudit?.AuditTemplateId && p.AccountId == auditResponse.AccountId);

                double selectedPoints = (from myAuditItem in myMandatoryAuditItemList
                                         let myAuditResponseItem = Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(p => p.AuditItemId == myAuditItem.AuditItemId
                                                                && p.AuditResponseUniqueId == auditResponse.AuditResponseUniqueId)
                                         select myAuditItem.Points).Sum();

                System.Diagnostics.Debug.WriteLine("Mandatory points for AuditResponseUniqueId: " + auditResponse.AuditResponseUniqueId + " is: " + selectedPoints);

                mandatoryScorePoints = mandatoryScorePoints + selectedPoints;
            }

            return mandatoryScorePoints;
        }

        /// <summary>
        /// Returns the Response of the first response item stored for the given Guid, parsed as an
        /// int: "12" gives 12, while "abc", null or no items at all give null. Later items are
        /// never looked at, so which item counts depends on the order the table returns them in.
        /// </summary>
        public static int? GetPeopleInStore(Guid auditResponseUniqueId)
        {
            foreach (AuditResponseItem myAuditResponseItem in from myAuditResponseItem in Helper.Connection.Table<AuditResponseItem>().Where(p => p.AuditResponseUniqueId == auditResponseUniqueId) let myAuditItem = Helper.Connection.Table<AuditItem>().FirstOrDefault(p => p.AuditItemId == myAuditResponseItem.AuditItemId) select myAuditResponseItem)
            {
                return int.TryParse(myAuditResponseItem.Response, out var response) ? response : null;
            }

            return null;
        }

        /// <summary>
        /// Builds a list headed by a placeholder item whose Question is allAuditItemsTitle,
        /// followed by the first item of each Category among the items of the given template, in
        /// input order. Example: categories A, A and B give the placeholder, the first A and then
        /// B.
        /// </summary>
        public static List<AuditItem> GetAuditItemsWithSubCategory(IEnumerable<AuditItem> auditItems, AuditResponse auditResponse, int auditItemTemplateId, string allAuditItemsTitle)
        {
            var myAuditCategories = from listAuditItem in auditItems where auditItemTemplateId == listAuditItem.AuditTemplateId select listAuditItem;

            List<AuditItem> myAuditItems = new List<AuditItem>();
            {
                AuditItem mydummyAuditItem = new AuditItem
                {
                    Question = allAuditItemsTitle
                };
                if (myAuditItems.Contains(mydummyAuditItem) == false)
                {
                    myAuditItems.Add(mydummyAuditItem);
                }
            }

            // The let is evaluated lazily as the foreach pulls each item, so every Add is seen by
            // the next check and only one item per category gets through. The placeholder's
            // Category is left at its default, so items whose Category equals that default are
            // never added.
            foreach (AuditItem auditItem in from auditItem in myAuditCategories let existingAuditItem = myAuditItems.FirstOrDefault(p => p.Category == auditItem.Category) where existingAuditItem == null select auditItem)
            {
                myAuditItems.Add(auditItem);
            }

            return myAuditItems;
        }

        /// <summary>
        /// Returns null when the response has no item for that audit item id.
        /// </summary>
        public static AuditResponseItem GetAuditResponseItem(Guid auditResponseUniqueId, int MyAuditItemId)
        {
            return Helper.Connection.Table<AuditResponseItem>().FirstOrDefault(p => p.AuditItemId == MyAuditItemId
                && p.AuditResponseUniqueId == auditResponseUniqueId);
        }

        public static Store GetStore(int storeId, int accountId)
        {
            return Helper.Connection.Table<Store>().FirstOrDefault(p => p.StoreId == storeId && p.AccountId == accountId);
        }

        /// <summary>
        /// Matches on the same remote id, account and store triple that InsertAuditTemplate uses.
        /// </summary>
        public static AuditTemplate FindAuditTemplate(int id, int accountId, int storeId)
        {
            return Helper.Connection.Table<AuditTemplate>().FirstOrDefault(t => t.RemoteId == id && t.AccountId == accountId && t.StoreId == storeId);
        }
    }
}
