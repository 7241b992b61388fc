/*
 * Reads and writes excursion, survey and survey-site-link rows through the shared
 * Helper.Connection, and merges batches from the server into those tables. StartExcursion creates
 * open, unsynced excursions that GetUnSyncedExcursions later returns. The three Sync methods share
 * one pattern: they prefetch the local rows that match the batch and then walk the batch,
 * inserting, deleting or updating each row. They then commit, roll back any transaction still
 * open, and record the highest rvno seen via SetLast. GetActiveUncompletedSurveysForSite combines
 * four tables in memory to find the site's current surveys that have no answers for a time entry.
 */
using System;
using Android.Runtime;
using PellaTra.Db;
using PellaTra.Helpers;
using System.Linq;
using Shared.Api;
using System.Threading;

namespace PellaTra.Logic
{
	public static partial class DbLogic
	{
        public static Excursion GetExcursionByTimeId(int timeId)
        {
            // Ordering by ExcursionId before LastOrDefault returns the newest open excursion for
            // the time entry. For example, if open excursions 4 and 9 both have TimeId 3, this
            // returns 9. Returns null when none match.
            return Helper.Connection.Table<Excursion>().Where(p => p.EndDate == null).OrderBy(p => p.ExcursionId).LastOrDefault(p => p.TimeId == timeId);
        }

        public static JavaList<Excursion> GetOpenExcursionsByEmployeeId(long employeeId)
        {
            // Returns open excursions only (no EndDate) in no stated order, and an empty list when
            // there are none.
            return new JavaList<Excursion>(Helper.Connection.Table<Excursion>()
                .Where(p => (p.EmployeeId == employeeId) && (p.EndDate == null)));
        }

        public static void StartExcursion(int timeId, long employeeId)
        {
            // A new excursion has no EndDate, so it counts as open. IsInSync false makes
            // GetUnSyncedExcursions return it.
            var myExcursion = new Excursion()
            {
                StartDate = CommonLogic.Fixed(DateTime.Now),
                TimeId = timeId,
                EmployeeId = employeeId,
                IsInSync = false
            };

            Helper.Connection.Insert(myExcursion);
        }

        public static void SaveExcursion(Excursion myExcursion)
        {
            // An ExcursionId of 0 is taken to mean the row has not been stored yet, so it is
            // inserted first. The Update below runs in both cases.
            if(myExcursion.ExcursionId == 0) {
                Helper.Connection.Insert(myExcursion);
            }
            Helper.Connection.Update(myExcursion);
        }

        public static void DeleteExcursion(Excursion myExcursion)
        {
            // A null excursion is ignored instead of being passed to Delete.
            if (myExcursion == null)
            {
                return;
            }
            Helper.Connection.Delete(myExcursion);
        }

        public static JavaList<Excursion> GetUnSyncedExcursions()
        {
            // Includes locally started excursions until SyncExcursions overwrites them with
            // IsInSync true.
            return new JavaList<Excursion>(Helper.Connection.Table<Excursion>()
                .Where(p => p.IsInSync == false));
        }

        public static void SyncExcursions(JavaList<ExcursionData> myData, CancellationToken token, String resource)
        {
            // Ends as the largest rvno among the items visited before any cancellation, or
            // NoLatestRv if none exceed it.
            Int64 maxRvNo = NoLatestRv;

            // An empty or null batch returns before touching the database, so SetLast is not
            // called either.
            if (myData == null || myData.Count == 0)
            {
                return;
            }
            try
            {
                // Groups every change in the loop so they commit together or are rolled back
                // together.
                Helper.Connection.SaveTransactionPoint();
                // Runs one lookup per incoming item by RemoteId and drops misses, so localData
                // holds only excursions already stored locally.
                var localData = myData.Select(myItem =>
                {
                    return Helper.Connection.Table<Excursion>().FirstOrDefault(p => p.RemoteId == myItem.id);

                }).Where(myRec => myRec != null).ToList();


                foreach (var myItem in myData)
                {
                    // Cancelling stops the loop, but the work done so far is still committed and
                    // its rvno is recorded.
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    // The rvno is taken before the time lookup, so items skipped below still
                    // advance maxRvNo.
                    if (maxRvNo < myItem.rvno)
                    {
                        maxRvNo = myItem.rvno;
                    }

                    // The excursion is tied to a local time row found by its remote transaction
                    // id. Without one, the item is skipped entirely, even when it is marked
                    // deleted.
                    var myTime = GetTimeByRemoteId(myItem.transactionid);
                    if (myTime == null)
                    {
                        continue;
                    }

                    var myRec = localData.FirstOrDefault(p => p.RemoteId == myItem.id);
                    // An unknown item marked deleted needs no work. Otherwise a stub holding only
                    // RemoteId is inserted and then filled in and updated below.
                    if (myRec == null)
                    {
                        if (myItem.isdeleted)
                        {
                            continue;
                        }
                        myRec = new Excursion() { RemoteId = myItem.id };
                        Helper.Connection.Insert(myRec);
                    }

                    if (myItem.isdeleted)
                    {
                        // A known row marked deleted on the server is removed locally.
                        Helper.Connection.Delete(myRec);
                        continue;
                    }

                    // EndDate may parse to null, which leaves the excursion open. EmployeeId and
                    // TimeId come from the local time row, not from the item.
                    myRec.StartDate = CommonLogic.ParseDate(myItem.startdatetime);
                    myRec.EndDate = CommonLogic.TryParseDate(myItem.enddatetime);
                    myRec.EmployeeId = myTime.EmployeeId;
                    myRec.TimeId = myTime.TimeId;
                    myRec.IsInSync = true;
                    myRec.RvNo = myItem.rvno;
                    Helper.Connection.Update(myRec);

                }

                Helper.Connection.Commit();
            }
            finally
            {
                // Reached with an open transaction only when an exception escaped before Commit.
                // The exception then propagates, so SetLast is skipped.
                if (Helper.Connection.IsInTransaction)
                {
                    Helper.Connection.Rollback();
                }
            }
            // Stores the highest rvno under the resource key after a successful commit.
            SetLast(resource, maxRvNo);
        }

        public static Survey GetSurvey(long surveyId)
        {
            // First throws when no survey has this id.
            return Helper.Connection.Table<Survey>().First(x => x.SurveyId == surveyId);
        }

        public static JavaList<Survey> GetActiveUncompletedSurveysForSite(long siteId, long timeId, Boolean mandatoryOnly = false)
        {
            // Both date bounds are inclusive, and a null bound leaves that side open.
            var currentDate = CommonLogic.Fixed(DateTime.Now);

            // When mandatoryOnly is true, only mandatory surveys pass the filter.
            var preQuery = Helper.Connection.Table<Survey>().Where(x =>
            x.IsActive &&
            (x.StartDate == null || currentDate >= x.StartDate) &&
            (x.EndDate == null || currentDate <= x.EndDate) &&
            (mandatoryOnly == false || x.IsMandatory)
            );


            var preQueryLinks = Helper.Connection.Table<SurveySiteLink>().Where(ssl => ssl.SiteId == siteId);

            // Joining against a materialized list runs in memory and keeps only surveys linked to
            // the site. A survey with two links appears twice here.
            var surveysWithLinks = preQuery.Join(
                preQueryLinks.ToList(),
               s => s.SurveyId,
               ssl => ssl.SurveyId,
               (s, ssl) => s
               ).ToList();

            var preQueryItems = Helper.Connection.Table<SurveyItem>();

            // Joining items to this time entry's responses yields each answered item once per
            // response.
            var preQuerySurveyItemResponses = Helper.Connection.Table<SurveyItemResponse>().Where(sir => sir.TimeId == timeId);

            var surveyItemResponses = preQueryItems.Join(
                preQuerySurveyItemResponses.ToList(),
              si => si.SurveyItemId,
              sir => sir.SurveyItemId,
              (si, sir) => si
              ).ToList();

            // Surveys owning at least one answered item, deduplicated.
            var surveysWithItems = Helper.Connection.Table<Survey>().Join(
               surveyItemResponses,
              s => s.SurveyId,
              si => si.SurveyId,
              (s, si) => s
              ).Distinct().ToList();

            // A single answer to any item marks a survey as done. For example, if surveys 1 and 2
            // are linked to the site and one item of survey 2 has a response for timeId, only
            // survey 1 is returned. Except also returns each remaining survey once, matched
            // through SurveyComparer.
            var incompleteSurveys = surveysWithLinks.Except(surveysWithItems, new SurveyComparer()).ToList();

            return new JavaList<Survey>(incompleteSurveys);
        }

        public static void SyncSurveys(JavaList<SurveyData> myData, CancellationToken token, String resource)
        {
            // Surveys follow the same merge as excursions, but the local SurveyId is the server id
            // itself, with no time lookup.
            Int64 maxRvNo = NoLatestRv;

            if (myData == null || myData.Count == 0)
            {
                return;
            }
            try
            {
                Helper.Connection.SaveTransactionPoint();
                // Prefetches existing surveys by SurveyId and drops the misses.
                var localData = myData.Select(myItem =>
                {
                    return Helper.Connection.Table<Survey>().FirstOrDefault(p => p.SurveyId == myItem.id);

                }).Where(myRec => myRec != null).ToList();


                foreach (var myItem in myData)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    if (maxRvNo < myItem.rvno)
                    {
                        maxRvNo = myItem.rvno;
                    }

                    var myRec = localData.FirstOrDefault(p => p.SurveyId == myItem.id);
                    if (myRec == null)
                    {
                        if (myItem.isdeleted)
                        {
                            continue;
                        }
                        // A new survey is inserted fully populated, and the Update below writes
                        // the same values again.
                        myRec = new Survey()
                        {
                            SurveyId = myItem.id,
                            Name = myItem.surveyname,
                            IsActive = myItem.isactive,
                            IsMandatory = myItem.ismandatory,
                            StartDate = CommonLogic.TryParseDate(myItem.startdate),
                            EndDate = CommonLogic.TryParseDate(myItem.enddate),
                            RvNo = myItem.rvno
                        };
                        Helper.Connection.Insert(myRec);
                    }

                    if (myItem.isdeleted)
                    {
                        Helper.Connection.Delete(myRec);
                        continue;
                    }

                    // Overwrites every synced field, including RvNo, with the server's values.
                    myRec.Name = myItem.surveyname;
                    myRec.IsActive = myItem.isactive;
                    myRec.IsMandatory = myItem.ismandatory;
                    myRec.StartDate = CommonLogic.TryParseDate(myItem.startdate);
                    myRec.EndDate = CommonLogic.TryParseDate(myItem.enddate);
                    myRec.RvNo = myItem.rvno;
                    Helper.Connection.Update(myRec);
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
            SetLast(resource, maxRvNo);
        }

        public static void SyncSurveySiteLinks(JavaList<SurveySiteLinkData> myData, CancellationToken token, String resource)
        {
            // Site links follow the same merge, keyed by SurveySiteLinkId equal to the server id.
            Int64 maxRvNo = NoLatestRv;

            if (myData == null || myData.Count == 0)
            {
                return;
            }
            try
            {
                Helper.Connection.SaveTransactionPoint();
                // Prefetches existing links and drops the misses.
                var localData = myData.Select(myItem =>
                {
                    return Helper.Connection.Table<SurveySiteLink>().FirstOrDefault(p => p.SurveySiteLinkId == myItem.id);

                }).Where(myRec => myRec != null).ToList();


                foreach (var myItem in myData)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    if (maxRvNo < myItem.rvno)
                    {
                        maxRvNo = myItem.rvno;
                    }

                    var myRec = localData.FirstOrDefault(p => p.SurveySiteLinkId == myItem.id);
                    if (myRec == null)
                    {
                        if (myItem.isdeleted)
                        {
                            continue;
                        }
                        myRec = new SurveySiteLink()
                        {
                            SurveySiteLinkId = myItem.id,
                            SurveyId = myItem.surveyid,
                            SiteId = myItem.siteid,
                            RvNo = myItem.rvno
                        };
                        Helper.Connection.Insert(myRec);
                    }

                    if (myItem.isdeleted)
                    {
                        Helper.Connection.Delete(myRec);
                        continue;
                    }

                    // Moving a link to another survey or site replaces its old pairing, which
                    // changes the results of GetActiveUncompletedSurveysForSite.
                    myRec.SurveyId = myItem.surveyid;
                    myRec.SiteId = myItem.siteid;
                    myRec.RvNo = myItem.rvno;
                    Helper.Connection.Update(myRec);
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
            // Records the highest rvno under the resource key once the commit has succeeded.
            SetLast(resource, maxRvNo);
        }
    }
}
