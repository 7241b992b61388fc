/*
 * Reads and counts rows in local tables through Helper.Connection and applies server sync batches
 * for phone commands and audits. Both sync methods find the highest rvno in their batch and pass
 * it to SetLast under a key, "service" for commands and the caller's resource for audits. A null
 * or empty batch returns before SetLast, so the stored value stays as it was. Audit changes run
 * inside a transaction that is committed at the end of the loop and rolled back if an exception
 * skips the commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Runtime;
using Android.Telephony;
using PellaTra.Db;
using PellaTra.Helpers;
using Newtonsoft.Json;
using Shared.Api;

namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        public static JavaList<SurveyItemPath> GetSurveyItemPaths(long surveyItemId)
        {
            return new JavaList<SurveyItemPath>(Helper.Connection.Table<SurveyItemPath>().Where(x => x.SurveyItemId == surveyItemId).ToList());
        }

        public static int GetPathCountForSurvey(long surveyId)
        {
            var myCount = 0;

            var myItems = GetActiveSurveyItemsForSurvey(surveyId);
            // A null item list from GetActiveSurveyItemsForSurvey gives a count of 0.
            if (myItems != null)
            {
                // Counts active items that have at least one path, not the total number of paths:
                // with items A (two paths), B (one) and C (none) the result is 2. Each item runs
                // its own Any query.
                myCount += myItems.Count(mySurveyItem => Helper.Connection.Table<SurveyItemPath>().Any(x => x.SurveyItemId == mySurveyItem.SurveyItemId));
            }

            return myCount;
        }

        public static void SyncCommands(JavaList<ServiceData> myData)
        {
            long lastData = NoLatestRv;

            if (myData == null || myData.Count == 0)
            {
                return;
            }
            try
            {
                // Replaces the in-memory command list with the whole batch; nothing is written to
                // the database here.
                AlleriaApplication.PhoneCommands = myData;

                foreach (var myItem in myData)
                {
                    if (lastData < myItem.rvno)
                    {
                        lastData = myItem.rvno;
                    }
                }
            }
            finally
            {
                // Runs even if the loop throws, storing the highest rvno reached so far, or
                // NoLatestRv if none was read.
                DbLogic.SetLast("service", lastData);
            }
        }

        public static int GetAppLogCount()
        {
            return Helper.Connection.Table<AppLog>().Count();
        }

        public static int GetSiteCount()
        {
            return Helper.Connection.Table<Db.Site>().Count();
        }

        public static int GetTimeCount()
        {
            return Helper.Connection.Table<Time>().Count();
        }

        public static int GetTimeXCount()
        {
            return Helper.Connection.Table<TimeX>().Count();
        }

        public static int GetTimeXDefCount()
        {
            return Helper.Connection.Table<TimeXDef>().Count();
        }

        public static int GetTimeXDefListCount()
        {
            return Helper.Connection.Table<TimeXDefList>().Count();
        }

        public static int GetEmployeeCount()
        {
            return Helper.Connection.Table<Employee>().Count();
        }

        public static int GetScheduleCount()
        {
            return Helper.Connection.Table<Schedule>().Count();
        }

        public static int GetMessageCount()
        {
            return Helper.Connection.Table<Message>().Count();
        }

        public static int GetExpenseCount()
        {
            return Helper.Connection.Table<Expense>().Count();
        }

        public static int GetExcursionCount()
        {
            return Helper.Connection.Table<Excursion>().Count();
        }

        public static int GetSurveyCount()
        {
            return Helper.Connection.Table<Db.Survey>().Count();
        }

        public static int GetAuditCount()
        {
            return Helper.Connection.Table<Audit>().Count();
        }

        public static JavaList<Employee> GetLoggedInTeam()
        {
            // Drops the current employee from the logged-in list, so AlleriaApplication.Employee
            // must be set before this is called.
            return new JavaList<Employee>(GetLoggedInEmployees().Where(p => p.EmployeeId != AlleriaApplication.Employee.EmployeeId));
        }

        public static Audit GetAudit(int auditId)
        {
            // Returns null when no audit has this id.
            return Helper.Connection.Table<Audit>().FirstOrDefault(x => x.AuditId == auditId);
        }

        public static void SyncAudits(JavaList<AuditData> myData, CancellationToken token, string resource)
        {
            long lastData = NoLatestRv;

            if (myData == null || myData.Count == 0)
            {
                return;
            }
            try
            {
                // Opens the transaction that the Commit below closes; the finally block checks
                // IsInTransaction so it rolls back only when Commit was not reached.
                Helper.Connection.SaveTransactionPoint();
                // Converts each incoming item with RetrieveFromJson, dropping null items and
                // failed conversions; the lookup below searches this converted list by AuditId.
                List<Audit> myResult = myData.Select(x => x?.RetrieveFromJson())
                    .Where(myRec => myRec != null).ToList();

                foreach (var myItem in myData)
                {
                    // Cancellation stops the loop, but the items already handled are still
                    // committed, and SetLast stores the highest rvno among them.
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    if (lastData < myItem.rvno)
                    {
                        lastData = myItem.rvno;
                    }

                    var myAudit = myResult.FirstOrDefault(p => p.AuditId == myItem.auditid);
                    if (myAudit == null)
                    {
                        // A deleted item with no match is skipped, so nothing is inserted only to
                        // be removed.
                        if (myItem.isdeleted == true)
                        {
                            continue;
                        }

                        myAudit = new Audit
                        {
                            AuditId = myItem.auditid,
                            Name = myItem.name,
                            IsActive = myItem.isactive,
                            IsDeleted = myItem.isdeleted,
                            SiteId = myItem.siteid,
                            RvNo = myItem.rvno
                        };
                        Helper.Connection.Insert(myAudit);
                    }

                    // A matched deleted item is removed and gets no update.
                    if (myItem.isdeleted == true)
                    {
                        Helper.Connection.Delete(myAudit);
                        continue;
                    }

                    // Copies the incoming fields onto the audit, including one just inserted, and
                    // writes them back.
                    myAudit.Name = myItem.name;
                    myAudit.IsActive = myItem.isactive;
                    myAudit.IsDeleted = myItem.isdeleted;
                    myAudit.SiteId = myItem.siteid;
                    myAudit.RvNo = myItem.rvno;
                    Helper.Connection.Update(myAudit);
                }
                Helper.Connection.Commit();
            }
            finally
            {
                if (Helper.Connection.IsInTransaction)
                {
                    Helper.Connection.Rollback();
                }
            }
            // Sits outside the finally block, so an exception that escapes the loop leaves the
            // stored rvno unchanged.
            SetLast(resource, lastData);
        }
    }
}
