/*
 * Keeps local time records current: it finds the active time registration and the schedule that
 * covers today, and upserts Schedule, TimeX and TimeXDef rows from data objects. GetActiveTime
 * first signs out active rows whose logout time is older than two weeks. It then picks the open
 * row, and for a row waiting for approval it refreshes the status from the server and saves it.
 */
using System;
using System.Linq;
using PellaTra.Db;
using Shared.Api;

namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        public static Time GetActiveTime()
        {
            foreach (var myItem in Helper.Connection.Table<Time>().Where(p => p.Active)
                .ToList())
            {
                //Logout, if there has past more than 336 hours (2 weeks) since last change
                if (myItem.LogoutDateTime != null &&
                    (CommonLogic.Fixed(DateTime.Now) - myItem.LogoutDateTime.Value).TotalHours > 336)
                {
                    // Example: a logout time 15 days back is 360 hours, so that row is signed out;
                    // exactly 14 days is 336 hours, which is not more than the limit, so that row
                    // stays.
                    SignOut(myItem);
                }
            }

            // The active row is the first one that is Active with no LogoutDateTime; null is
            // returned when there is none.
            var time =
            Helper.Connection.Table<Time>().FirstOrDefault(p => p.Active && p.LogoutDateTime == null);

            if (time != null && time.Status == (short)TimeData.TimeStatuses.WaitingApproval) //If ises approval mode
                //try to get the actuall state
            {
                // TimeInfo is fetched by the row's RemoteId. Only a non-null reply changes Status,
                // which is then saved at once; the row is returned either way.
                var timeInfo = CommunicationLogic.Get<TimeInfo>("api/time/" + time.RemoteId + "/timeinfo", true);

                if (timeInfo != null)
                {
                    time.Status = timeInfo.LoginStatus;
                    Helper.Connection.Update(time);
                }
            }

            return time;
        }

        /// <summary>
        /// Loads every schedule and returns the first whose start and end dates, compared by day,
        /// include today. A missing StartTime becomes DateTime.MinValue and never blocks a match,
        /// while a missing EndTime also becomes DateTime.MinValue and so never matches.
        /// </summary>
        public static Schedule GetActiveYearSchedule()
        {
            return
            Helper.Connection.Table<Schedule>().ToList().FirstOrDefault(mySchedule => mySchedule.StartTime.GetValueOrDefault().Date <= CommonLogic.Fixed(DateTime.Now).Date && mySchedule.EndTime.GetValueOrDefault().Date >= CommonLogic.Fixed(DateTime.Now).Date);
        }

        /// <summary>
        /// Schedules are matched by ScheduleId, and their start and end times are stored as
        /// CommonLogic.TryParseDate returns them.
        /// </summary>
        public static Schedule InsertSchedule(ScheduleData myItem)
        {
            var schedule =
            Helper.Connection.Table<Schedule>()
                .FirstOrDefault(p => p.ScheduleId == myItem.id);

            if (schedule == null)
            {
                schedule = new Schedule
                {
                    ScheduleId = myItem.id
                };
                Helper.Connection.Insert(schedule);
            }

            schedule.Name = myItem.name;
            schedule.StartTime = CommonLogic.TryParseDate(myItem.starttime);
            schedule.EndTime = CommonLogic.TryParseDate(myItem.endtime);
            schedule.ProjektId = myItem.projektId;

            Helper.Connection.Update(schedule);

            return schedule;
        }

        public static TimeX InsertTimeX(TimeXData item)
        {
            var localItem =
            Helper.Connection.Table<TimeX>()
                .FirstOrDefault(p => p.RemoteId == item.id);

            if (localItem == null)
            {
                localItem = new TimeX {RemoteId = item.id};
                Helper.Connection.Insert(localItem);
            }

            // EmpId comes from the data first. When TimeIdKey is set and that local Time exists,
            // the Time's EmpId replaces it.
            localItem.EmpId = item.EmpId;
            if (item.TimeIdKey != null)
            {
                localItem.TimeId = item.TimeIdKey.Value;
                var myTime = GetTime(item.TimeIdKey.Value);
                if (myTime != null)
                    localItem.EmpId = myTime.EmpId;
            }

            localItem.ExcursionIdKey = item.ExcursionIdKey;
            localItem.RelationId = item.RelationId;
            localItem.SurveyIdKey = item.SurveyIdKey;
            localItem.ModuleId = item.ModuleId;
            localItem.BatteryLevel = item.BatteryLevel;
            localItem.Progressive = item.Progressive;
            localItem.IntVal = item.IntVal;
            localItem.LinkValue = item.LinkValue;
            localItem.ProjektIdKey = item.ProjektIdKey;
            localItem.StringVal = item.StringVal;
            localItem.Value = item.Value;
            localItem.ValueFrom = item.ValueFrom;
            localItem.CreatedFrom = item.CreatedFrom;

            localItem.Created = item.Created;
            // A missing CheckDate is stored as DateTime.MinValue.
            localItem.CheckDate = item.CheckDate.GetValueOrDefault(DateTime.MinValue);
            localItem.MetricsR = item.MetricsR;

            Helper.Connection.Update(localItem);

            return localItem;
        }

        /// <summary>
        /// Upserted by TimeXDefId in the same look up, insert, set and Update pattern as the other
        /// records.
        /// </summary>
        public static TimeXDef InsertTimeXDef(TimeXDefData myItem)
        {
            var myTimeXDef = Helper.Connection.Table<TimeXDef>().FirstOrDefault(p => p.TimeXDefId == myItem.id);

            if (myTimeXDef == null)
            {
                myTimeXDef = new TimeXDef { TimeXDefId = myItem.id };
                Helper.Connection.Insert(myTimeXDef);
            }

            myTimeXDef.TypeCode = myItem.typeCode;
            myTimeXDef.RelationId = myItem.relationId;
            myTimeXDef.ModuleId = myItem.moduleId;
            myTimeXDef.ProjektId = myItem.projektId;
            myTimeXDef.TimeXDefId = myItem.id;

            Helper.Connection.Update(myTimeXDef);

            return myTimeXDef;
        }
    }
}
