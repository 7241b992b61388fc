/*
 * Reads and writes the local schedule, task, time and deleted-schedule tables through the shared
 * Helper.Connection. Most schedule queries pull an employee's rows from the database and then
 * filter them in memory by calendar date or time. SyncSchedules applies a batch of server records
 * inside one transaction: it inserts or updates schedules, replaces their tasks, and archives and
 * removes deleted ones. It then stores the highest rvno and rvnoextra seen through SetLast under
 * the given resource key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Runtime;
using PellaTra.Db;
using PellaTra.Helpers;
using Shared.Api;

namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        public static IList<Time> GetTodaysTransactions(long employeeId)
        {
            // The window is the half-open interval from local midnight to the next midnight, so a
            // login exactly at tomorrow's midnight is left out.
            var dateNow = DateTime.Now.Fixed().Date;
            DateTime dateTomorrow = dateNow.Date.AddDays(1);

            return Helper.Connection.Table<Time>().Where(t => t.LoginDateTime >= dateNow && t.LoginDateTime < dateTomorrow && t.EmployeeId == employeeId).ToList();
        }

        public static JavaList<Schedule> GetSchedulesForDate(long employeeId, DateTime date)
        {
            var myRecords = Helper.Connection.Table<Schedule>().Where(p => p.EmployeeId == employeeId).OrderBy(p => p.StartTime).ToList();
            var result = new JavaList<Schedule>();
            foreach (var row in myRecords)
            {
                // A missing StartTime becomes DateTime.MinValue and so always passes this check. A
                // missing EndTime becomes MinValue and fails the next one, so such rows are never
                // returned.
                if (row.StartTime.GetValueOrDefault().Date > date.Date)
                {
                    continue;
                }

                // Keeps schedules whose date span covers the given day. For example, a schedule
                // from the 3rd to the 5th is returned for the 4th but not for the 6th; for the 2nd
                // it is skipped above.
                if (row.EndTime.GetValueOrDefault().Date >= date.Date)
                {
                    result.Add(row);
                }
            };

            return result;
        }

        public static int GetTodayUncompletedScheduleCountForEmployee(long employeeId)
        {
            DateTime dateNow = DateTime.Now.Fixed().Date;
            // A MatchedTimeId of 0 marks a schedule with no matching time entry. The date-overlap
            // test runs in memory after the first ToList, because it relies on the .Date of
            // nullable values.
            return Helper.Connection.Table<Schedule>().Where(x => x.EmployeeId == employeeId && x.MatchedTimeId == 0).ToList().Where(s =>
                s.StartTime.GetValueOrDefault().Date <= dateNow && s.EndTime.GetValueOrDefault().Date >= dateNow).ToList().Count;
        }

        public static JavaList<Schedule> GetSchedulesForSite(long employeeId, Guid siteUniqueId)
        {
            // Returns today's unmatched schedules for one employee at one site, ordered by
            // StartTime. A schedule with no site never equals a non-null siteUniqueId.
            return new JavaList<Schedule>(Helper.Connection.Table<Schedule>().Where(p => p.EmployeeId == employeeId && p.MatchedTimeId == 0).OrderBy(p => p.StartTime).ToList().Where(mySchedule => mySchedule.StartTime.GetValueOrDefault().Date <= DateTime.Now.Fixed().Date && mySchedule.EndTime.GetValueOrDefault().Date >= DateTime.Now.Fixed().Date).Where(s => s.SiteUniqueId == siteUniqueId));
        }

        public static JavaList<Schedule> GetTodayUncompletedSchedulesForEmployee(long employeeId)
        {
            DateTime dateNow = DateTime.Now.Fixed().Date;
            return new JavaList<Schedule>(Helper.Connection.Table<Schedule>().Where(x => x.EmployeeId == employeeId && x.MatchedTimeId == 0).ToList()
                .Where(s => s.StartTime.GetValueOrDefault().Date <= dateNow && s.EndTime.GetValueOrDefault().Date >= dateNow)
                .OrderBy(x => x.StartTime.GetValueOrDefault()).ThenBy(x => x.EndTime.GetValueOrDefault()));
        }

        public static JavaList<Schedule> GetPendingSchedulesForEmployee(long employeeId, long openScheduleId)
        {
            var myRecords = Helper.Connection.Table<Schedule>().Where(p => p.EmployeeId == employeeId).OrderBy(p => p.StartTime).ToList();
            var result = new JavaList<Schedule>();
            foreach (var row in myRecords)
            {
                // Compares the full timestamp rather than the date, so a schedule that ended an
                // hour ago is excluded. The schedule whose id equals openScheduleId is always
                // kept, even if it is already matched or past.
                if ((row.EndTime.GetValueOrDefault() >= DateTime.Now.Fixed() && row.MatchedTimeId == 0) || row.ScheduleId == openScheduleId)
                {
                    result.Add(row);
                }
            };

            return result;
        }

        public static Schedule GetSchedule(long scheduleId)
        {
            return Helper.Connection.Table<Schedule>().FirstOrDefault(p => p.ScheduleId == scheduleId);
        }

        public static void UpdateSchedule(Schedule mySchedule)
        {
            Helper.Connection.Update(mySchedule);
        }

        public static JavaList<ScheduleTask> GetScheduleTasks(long scheduleId)
        {
            return new JavaList<ScheduleTask>(Helper.Connection.Table<ScheduleTask>().Where(p => p.ScheduleId == scheduleId));
        }

        public static DateTime? GetLatestScheduleStartTime()
        {
            // Returns null when the table has no rows.
            return Helper.Connection.Table<Schedule>().OrderByDescending(x => x.StartTime).FirstOrDefault()?.StartTime;
        }

        public static void SaveSchedule(Schedule mySchedule)
        {
            // A ScheduleId of 0 means a new row, which is inserted and then also goes through the
            // Update below. Existing rows are only updated.
            if (mySchedule.ScheduleId == 0)
            {
                Helper.Connection.Insert(mySchedule);
            }

            Helper.Connection.Update(mySchedule);
        }

        public static void SyncSchedules(JavaList<ScheduleData> myData, CancellationToken token, string resource)
        {
            // Both stay at -1 when the batch is empty, but that case returns before SetLast is
            // ever reached.
            long rvnoScheduleLast = -1;
            long rvnoScheduleLastExtra = -1;
            if (myData == null || myData.Count == 0)
            {
                return;
            }

            try
            {
                Helper.Connection.SaveTransactionPoint();
                // Loads every already-stored schedule for the batch once, before any changes, so
                // the loop can look them up without querying again.
                var mySchedules = myData.Select(myItem => GetSchedule(myItem.id)).Where(myRec => myRec != null).ToList();
                foreach (var myItem in myData)
                {
                    // Cancelling stops the loop, but the items already processed are still
                    // committed and their rvno values are still saved.
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }
                    // The maxima include deleted items, so later syncs can resume past them.
                    if (rvnoScheduleLast < myItem.rvno)
                    {
                        rvnoScheduleLast = myItem.rvno;
                    }

                    if (rvnoScheduleLastExtra < myItem.rvnoextra)
                    {
                        rvnoScheduleLastExtra = myItem.rvnoextra;
                    }

                    var mySchedule = mySchedules.FirstOrDefault(p => p.ScheduleId == myItem.id);
                    if (mySchedule == null)
                    {
                        // A deletion for a schedule that was never stored locally needs no action.
                        if (myItem.isdeleted)
                        {
                            continue;
                        }
                        // A new schedule is inserted with only its id, and then filled and updated
                        // like an existing one.
                        mySchedule = new Schedule { ScheduleId = myItem.id };
                        Helper.Connection.Insert(mySchedule);
                    }
                    else
                    {
                        // IsUpdated flags a stored schedule whose revision number changed on the
                        // server.
                        mySchedule.IsUpdated = mySchedule.RvNo != myItem.rvno;
                    }
                    if (myItem.isdeleted)
                    {
                        // Copies the stored values before the row is removed, so the deletion can
                        // still be looked up through GetScheduleDeleted.
                        var myScheduleDeleted = new ScheduleDeleted()
                        {
                            ScheduleId = mySchedule.ScheduleId,
                            EmployeeId = mySchedule.EmployeeId,
                            SiteUniqueId = mySchedule.SiteUniqueId,
                            StartTime = mySchedule.StartTime,
                            EndTime = mySchedule.EndTime,
                            SecondaryCarerName = mySchedule.SecondaryPeopleName,
                        };
                        Helper.Connection.Insert(myScheduleDeleted);
                        Helper.Connection.Delete(mySchedule);
                        foreach (var myTask in GetScheduleTasks(mySchedule.ScheduleId))
                        {
                            Helper.Connection.Delete(myTask);
                        }

                        continue;
                    }

                    // The Guid constructor throws on a null or badly formed string. The finally
                    // block then rolls back the whole batch, and SetLast is not reached.
                    mySchedule.ScheduleUniqueId = new Guid(myItem.scheduleuniqueid);
                    mySchedule.EmployeeId = myItem.peopleid;
                    mySchedule.StartTime = CommonLogic.TryParseDate(myItem.starttime);
                    mySchedule.EndTime = CommonLogic.TryParseDate(myItem.endtime);
                    mySchedule.SiteUniqueId = myItem.siteuniqueid != null ? new Guid(myItem.siteuniqueid) : null;
                    mySchedule.CareType = myItem.caretype;
                    mySchedule.Notes = myItem.notes;
                    mySchedule.FundingCategory = myItem.fundingcategory;
                    mySchedule.SecondaryPeopleName = myItem.secondarypeoplename;
                    mySchedule.RvNo = myItem.rvno;
                    mySchedule.IsInSync = true;
                    Helper.Connection.Update(mySchedule);

                    // Tasks are replaced as a whole, not merged. If the item's list is null, the
                    // schedule is left with no tasks.
                    foreach (var myTask in GetScheduleTasks(mySchedule.ScheduleId))
                    {
                        Helper.Connection.Delete(myTask);
                    }

                    if (myItem.list == null)
                    {
                        continue;
                    }

                    foreach (var myTaskData in myItem.list)
                    {
                        // Each task keeps the server's id and is linked to the schedule through
                        // the batch item's id.
                        var myTask = new ScheduleTask { ScheduleTaskId = myTaskData.id, ScheduleId = myItem.id, Description = myTaskData.description };
                        Helper.Connection.Insert(myTask);
                        Helper.Connection.Update(myTask);
                    }
                }

                Helper.Connection.Commit();
            }
            finally
            {
                // Commit has ended the transaction on success, so a rollback here only happens
                // when an exception left it open.
                if (Helper.Connection.IsInTransaction)
                {
                    Helper.Connection.Rollback();
                }
            }

            // The extra revision is stored under the resource key with "extra" appended.
            SetLast(resource, rvnoScheduleLast);
            SetLast(resource + "extra", rvnoScheduleLastExtra);
        }

        public static ScheduleDeleted GetScheduleDeleted(long scheduleId)
        {
            // Returns the archived copy that SyncSchedules wrote when the server deleted this
            // schedule, or null if there is none.
            return Helper.Connection.Table<ScheduleDeleted>().FirstOrDefault(p => p.ScheduleId == scheduleId);
        }

        public static TimeX GetTimeX(int timeXId)
        {
            return Helper.Connection.Table<TimeX>().FirstOrDefault(p => p.TimeXId == timeXId);
        }
    }
}
