/*
 * Wraps the local SQLite store in static helpers that read and write settings, app logs, employees
 * and sites through the shared Helper.Connection. Single-row saves insert a row when it has no key
 * yet and then update it, so one path covers both new and existing rows. The Sync methods apply a
 * server batch inside one transaction: they prefetch matching local rows, upsert each incoming
 * item, track the highest revision number seen and then record it with SetLast under the given
 * resource name. Trip state moves from SetEmployeeTrip, which flags a row unsynced, to
 * GetUnSyncedEmployeeTrips, which lists such rows, to SyncEmployeeTrips, which flags them synced
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using PellaTra.Db;
using System.Threading;
using Android.Runtime;
using PellaTra.Helpers;
using Shared.Api;

namespace PellaTra.Logic
{
	public static partial class DbLogic
	{
        /// <summary>
        /// Start value for the highest revision seen; if a batch is cancelled before its first
        /// item, SetLast receives -1.
        /// </summary>
        private const long NoLatestRv = -1L;
		
		public static IQueryable<TData> GetAll<TData>() where TData : class, new()
		{
			return Helper.Connection.Table<TData>().AsQueryable();
		}

        public static void DeleteAll()
        {
		    Helper.DeleteAll();
        }

        public static void CloseAllConnections(bool includingUiThread = false)
        {
            Helper.CloseAllConnections(includingUiThread);
        }

        /// <summary>
        /// Any exception from the insert or update is swallowed, so the caller is never told
        /// whether the log was stored.
        /// </summary>
        public static void SaveAppLog(AppLog appLog)
        {
            try {
                // An AppLogId of 0 marks a log not yet stored; the Update that follows runs in
                // both cases.
                if (appLog.AppLogId == 0)
                {
                    Helper.Connection.Insert(appLog);
                }
                Helper.Connection.Update(appLog);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Copies every AppLog row into a Java-backed list from Android.Runtime.
        /// </summary>
        public static JavaList<AppLog> GetAppLogs()
        {
            return new JavaList<AppLog>(
                            Helper.Connection.Table<AppLog>()
                                );

        }
        public static void DeleteAppLog(AppLog myAppLog)
        {
            Helper.Connection.Delete(myAppLog);
            return;
        }

        /// <summary>
        /// Values are stored as text and converted to T with Convert.ChangeType; e.g. a stored "5"
        /// read with a default of 0 yields the int 5. A missing key returns Default, and text that
        /// cannot convert to T throws.
        /// </summary>
        public static T GetCompanySetting<T>(string key, T Default)
		{
			var settingActual = Helper.Connection.Table<CompanySetting>().FirstOrDefault(p => p.Key == key);
            if (settingActual == null) return Default;
            return (T)Convert.ChangeType(settingActual.Value, typeof(T));
		}

        /// <summary>
        /// Creates the row on first use and stores value.ToString(), the string form that
        /// GetCompanySetting later converts back.
        /// </summary>
        public static void SetCompanySetting<T>(string key, T value)
		{
			var settingActual = Helper.Connection.Table<CompanySetting>().FirstOrDefault(p => p.Key == key);
            if (settingActual == null)
            {
                settingActual = new CompanySetting { Key = key };
                Helper.Connection.Insert(settingActual);
            }
			settingActual.Value = value.ToString();
			Helper.Connection.Update(settingActual);
		}

        public static void SyncCompanySettings(JavaList<CompanySettingData> myData, CancellationToken token, string resource)
        {
            long curRealRv = NoLatestRv;

            // A null or empty batch returns before SetLast, so the stored last revision for this
            // resource stays as it was.
            if (myData == null || myData.Count == 0)
            {
                return;
            }

            // The cache is cleared before any row is written, even if the batch later rolls back.
            SharedLogic.Clear(); //clear shared cache

            try
            {
                // Everything up to Commit is one transaction; if an exception escapes, the finally
                // block rolls it back and SetLast is never reached because the exception
                // propagates.
                Helper.Connection.SaveTransactionPoint();

                // Runs one lookup per incoming key up front and drops keys not stored locally, so
                // the loop can match rows in memory.
                List<CompanySetting> allActuals = myData.Select(p => Helper.Connection.Table<CompanySetting>().FirstOrDefault(s => s.Key == p.key)).Where(mCompanySetting => mCompanySetting != null).ToList();

                foreach (var myItem in myData)
                {
                    // Cancellation stops the loop, but the items already applied are still
                    // committed and their highest rvno is recorded.
                    if (token.IsCancellationRequested) break;
                    CompanySetting settingActual = allActuals.FirstOrDefault(p => p.Key == myItem.key);

                    if (settingActual == null)
                    {
                        settingActual = new CompanySetting { Key = myItem.key };
                        Helper.Connection.Insert(settingActual);
                    }

                    settingActual.Value = myItem.value;
                    settingActual.RvNo = myItem.rvno;
                    Helper.Connection.Update(settingActual);

                    // Running maximum: rvnos 3, 7, 5 leave curRealRv at 7.
                    if (curRealRv < myItem.rvno) curRealRv = myItem.rvno;
                    
                    // Called for each item inside the open transaction, with the value just
                    // written.
                    AlleriaApplication.CheckForPropertyToSetFromCompanySetting(settingActual.Key, settingActual.Value);
                }
                Helper.Connection.Commit();
            }
            finally
            {
                // After a successful Commit no transaction is open, so this rolls back only when
                // Commit was not reached.
                if (Helper.Connection.IsInTransaction) Helper.Connection.Rollback();
            }
            SetLast(resource, curRealRv);
        }
        
        public static T GetPhoneSetting<T>(string key, T Default)
        {
            var settingActual = Helper.Connection.Table<PhoneSetting>().FirstOrDefault(p => p.Key == key);
            // A row whose Value is null also returns Default instead of being converted.
            if (settingActual == null || settingActual.Value == null) return Default;
            return (T)Convert.ChangeType(settingActual.Value, typeof(T));
        }

        public static void SetPhoneSetting<T>(string key, T value)
        {
            var settingActual = Helper.Connection.Table<PhoneSetting>().FirstOrDefault(p => p.Key == key);
            if (settingActual == null)
            {
                settingActual = new PhoneSetting { Key = key };
                Helper.Connection.Insert(settingActual);
            }
            settingActual.Value = value.ToString();
            Helper.Connection.Update(settingActual);
        }

        public static void SyncPhoneSettings(JavaList<PhoneSettingData> myData, CancellationToken token, string resource)
        {
            long curRealRv = NoLatestRv;

            if (myData == null || myData.Count == 0)
            {
                return;
            }

            SharedLogic.Clear(); //clear shared cache

            try
            {
                Helper.Connection.SaveTransactionPoint();

                List<PhoneSetting> allActuals = myData.Select(p => Helper.Connection.Table<PhoneSetting>().FirstOrDefault(s => s.Key == p.key)).Where(myRec => myRec != null).ToList();

                foreach (var myItem in myData)
                {
                    if (token.IsCancellationRequested) break;

                    // The maximum is taken before the row lookup; no step in the loop skips an
                    // item, so every processed rvno counts.
                    if (curRealRv < myItem.rvno)
                    {
                        curRealRv = myItem.rvno;
                    }

                    PhoneSetting settingActual = allActuals.FirstOrDefault(p => p.Key == myItem.key);

                    if (settingActual == null)
                    {
                        settingActual = new PhoneSetting { Key = myItem.key };
                        Helper.Connection.Insert(settingActual);
                    }

                    settingActual.Value = myItem.value;
                    settingActual.RvNo = myItem.rvno;
                    Helper.Connection.Update(settingActual);

                    // Runs per item before Commit, so it sees values that a later exception would
                    // roll back.
                    AlleriaApplication.CheckForPropertyToSetFromPhoneSetting(settingActual.Key, settingActual.Value);
                }
                Helper.Connection.Commit();
            }
            finally
            {
                if (Helper.Connection.IsInTransaction) Helper.Connection.Rollback();
            }

            SetLast(resource, curRealRv);
        }
        
        public static JavaList<Employee> GetEmployees()
        {
            return new JavaList<Employee>(
                            Helper.Connection.Table<Employee>()
                                );
        }

        /// <summary>
        /// Only active employees match; if several share a pin, whichever row the query returns
        /// first is used.
        /// </summary>
        public static Employee GetEmployeeByPin(int pin)
		{
			return Helper.Connection.Table<Employee>().FirstOrDefault(
				p => p.PinNo == pin && p.IsActive == true);
        }

		public static Employee GetEmployee(long id)
		{
			return Helper.Connection.Table<Employee>().FirstOrDefault(
				p => p.EmployeeId == id);
        }

        /// <summary>
        /// Same insert-then-update pattern as SaveAppLog, but here exceptions reach the caller.
        /// </summary>
        public static void SaveEmployee(Employee myEmployee)
        {
            if (myEmployee.EmployeeId == 0)
            {
                Helper.Connection.Insert(myEmployee);
            }
            Helper.Connection.Update(myEmployee);
        }
		
		/// <summary>
		/// Calls GetOpenTime once per stored employee; an employee counts as logged in whenever it
		/// returns non-null.
		/// </summary>
		public static JavaList<Employee> GetLoggedInEmployees()
		{
			var employees = GetEmployees();
			var loggedInEmployees = new JavaList<Employee>();

		    foreach (var employee in employees) {
				if (GetOpenTime(employee.EmployeeId) != null)
					loggedInEmployees.Add(employee);
			}
			
			return loggedInEmployees;
		}

        public static void SyncEmployees(JavaList<PeopleData> myData, CancellationToken token, string resource)
		{
		    long curRealRv = NoLatestRv;
		    long curExtraRv = NoLatestRv;

		    if (myData == null || myData.Count == 0)
		    {
		        return;
		    }

            try
		    {
		        Helper.Connection.SaveTransactionPoint();

		        // Prefetches by id through GetEmployee; ids not stored locally are left out and
		        // get inserted below.
		        List<Employee> allActuals =
		   myData.Select(p => GetEmployee(p.id)).Where(myRec => myRec != null).ToList();
                
		        foreach (var myItem in myData)
		        {
		            if (token.IsCancellationRequested) break;

                    // Both maxima are updated before the delete checks, so deleted or inactive
                    // items still advance the stored revisions.
                    if (curRealRv < myItem.rvno) curRealRv = myItem.rvno;

		            if (curExtraRv < myItem.rvnoextra) curExtraRv = myItem.rvnoextra;
		            
		            Employee employeeActual = allActuals.FirstOrDefault(p => p.EmployeeId == myItem.id);


		            //check if doesn't exist
		            if (employeeActual == null) {
                        // A deletion for an employee that was never stored needs no local change.
                        if (myItem.isdeleted)
                        {
                            continue;
                        }
		                // New rows start with IsTripInSync true, so they stay out of
		                // GetUnSyncedEmployeeTrips until a local trip change.
		                employeeActual = new Employee {EmployeeId = myItem.id, IsTripInSync = true};
		                Helper.Connection.Insert(employeeActual);
		            }

		            //check delete
		            if (myItem.isdeleted || !myItem.isactive)
		            {
		                Helper.Connection.Delete(employeeActual);
		                continue;
		            }

		            //update
					employeeActual.EmployeeName = myItem.peoplename;
                    // new Guid throws on a null or malformed id, which ends the loop and rolls
                    // back the whole batch.
                    employeeActual.PeopleUniqueId = new Guid(myItem.peopleuniqueid);
					employeeActual.PinNo = myItem.pinno;
					employeeActual.AutologoutHours = myItem.autologouthours;
					employeeActual.RvNo = myItem.rvno;
					employeeActual.IsActive = true;
					employeeActual.IsAdmin = myItem.isadmin;
                    employeeActual.IsBiotouchEnroller = myItem.isbiotouchenroller;
					
					Helper.Connection.Update(employeeActual);
					
		        }
                Helper.Connection.Commit();
            }
		    finally
		    {
                if (Helper.Connection.IsInTransaction) Helper.Connection.Rollback();
            }

		    SetLast(resource, curRealRv);
		    // The second revision is kept under its own key, the resource name with "extra"
		    // appended.
		    SetLast(resource+"extra", curExtraRv); //sync eventadhoc
        }

        /// <summary>
        /// Returns employees whose trip state was changed locally by SetEmployeeTrip and not yet
        /// confirmed by SyncEmployeeTrips.
        /// </summary>
        public static JavaList<Employee> GetUnSyncedEmployeeTrips()
        {
            return new JavaList<Employee>(
                            Helper.Connection.Table<Employee>()
                                .Where(p => p.IsTripInSync.Equals(false)));
        }

        public static void SyncEmployeeTrips(JavaList<PeopleTripData> myData, CancellationToken token, string resource)
        {
            long curRealRv = NoLatestRv;
            
            if (myData == null || myData.Count == 0)
            {
                return;
            }
            
            try
            {
                Helper.Connection.SaveTransactionPoint();


                // Items for employees not stored locally find no match below and are skipped,
                // though their rvno still counts toward the maximum.
                List<Employee> allActuals =
                    myData.Select(p => GetEmployee(p.peopleid)).Where(myRec => myRec != null).ToList();

                foreach (var myItem in myData)
                {
                    if (token.IsCancellationRequested) break;

                    if (curRealRv < myItem.rvno) curRealRv = myItem.rvno;
                    Employee employeeActual = allActuals.FirstOrDefault(p => p.EmployeeId == myItem.peopleid);
                    if (employeeActual != null)
                    {
                        employeeActual.IsTripActive = myItem.active;
                        // Takes the server's trip state as confirmed, clearing the unsynced flag
                        // that SetEmployeeTrip set.
                        employeeActual.IsTripInSync = true;
                        Helper.Connection.Update(employeeActual);
                    }
                }
                Helper.Connection.Commit();
            }
            finally
            {
                if (Helper.Connection.IsInTransaction) Helper.Connection.Rollback();
            }
            SetLast(resource, curRealRv);
        }


        /// <summary>
        /// Writes the new trip state at once and flags it unsynced, so the next upload picks it up.
        /// </summary>
        public static void SetEmployeeTrip(Employee employee, bool isTripActive)
        {
            employee.IsTripActive = isTripActive;
            employee.IsTripInSync = false;
            Helper.Connection.Update(employee);
        }
		
		/// <summary>
		/// A null id returns null without querying.
		/// </summary>
		public static Site GetSite(Guid? siteUniqueId) {
		    return siteUniqueId == null ? null : Helper.Connection.Table<Site>().FirstOrDefault(p => p.SiteUniqueId == siteUniqueId.Value);
        }

        public static Site GetSite(long id) {
			return Helper.Connection.Table<Site>().FirstOrDefault(p => p.SiteId == id);
        }

        /// <summary>
        /// Exact name match; if names repeat, the first returned row is used.
        /// </summary>
        public static Site GetSiteByName(string name) {
            return Helper.Connection.Table<Site>().FirstOrDefault(p => p.SiteName == name);
        }

        public static Site GetSiteByReferenceNo(string referenceNo)
        {
            return Helper.Connection.Table<Site>().FirstOrDefault(p => p.ReferenceNo == referenceNo);
        }
    }
}
