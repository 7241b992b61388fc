/*
 * Hosts a paged team screen where the signed-in employee builds a list of other employees by PIN
 * and then clocks each of them in. AddEmployee checks a PIN against the local database and appends
 * the match to ScannedEmployees, which the fragments reach through the ITeam members.
 * LoginEmployee closes any open time record for that employee and opens a new one, saving both as
 * unsynced. On success it drops the employee from the list; on failure it stores the error on the
 * list entry. Back presses go to the current fragment first, and AddEmployee, RemoveEmployee and
 * LoginEmployee log exceptions without rethrowing them.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using PellaTra.Db;
using PellaTra.FragmentAdapters;
using PellaTra.Interfaces;
using PellaTra.Logic;
using System;
using System.Linq;
using System.Reflection;
using PellaTra.Tasks;
using Android.Util;
using AndroidX.ViewPager.Widget;
using AndroidX.Fragment.App;

namespace PellaTra.Activities
{
    [Activity(Label = "TeamActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]

    public class TeamActivity : BaseActivity, AndroidX.ViewPager.Widget.ViewPager.IOnPageChangeListener, ITeam
    {
        /// <summary>
        /// One entry in the team list: the identity fields are fixed at creation, and LoginEmployee
        /// sets ErrorMessage when clocking in fails.
        /// </summary>
        public class TeamEmployeeDetail
        {
            public readonly string EmployeeName;
            public readonly long EmployeeId;
            public readonly int PinNo;
            public string ErrorMessage;

            public TeamEmployeeDetail(string name, long id, int pin)
            {
                EmployeeName = name;
                EmployeeId = id;
                PinNo = pin;
                ErrorMessage = string.Empty;
            }
        }

        /// <summary>
        /// Team members added in this session, in scan order; AddEmployee keeps each EmployeeId
        /// unique and never adds the signed-in employee.
        /// </summary>
        private readonly JavaList<TeamEmployeeDetail> ScannedEmployees = new JavaList<TeamEmployeeDetail>();

        private TeamFragmentAdapter FragmentAdapter;
        private ViewPager ViewPager;
        private bool Syncing = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                RequestWindowFeature(WindowFeatures.NoTitle);
                SetContentView(Resource.Layout.TeamLayout);
                
                FragmentAdapter = new TeamFragmentAdapter(SupportFragmentManager);
                ViewPager = FindViewById<ViewPager>(Resource.Id.pager);

                // The result of SharedLogic.ApplyProductFlavour picks the middle tab background:
                // the ETN drawable for "ETN" and the other drawable for any other result.
                var strFlavour = "ETN";

                var flavour = SharedLogic.ApplyProductFlavour(strFlavour);
                var tabLayoutMid = FindViewById<LinearLayout>(Resource.Id.tablayout_mid);

                if (flavour == "ETN")
                    tabLayoutMid.SetBackgroundResource(Resource.Drawable.tab_etn_mid);
                else
                    tabLayoutMid.SetBackgroundResource(Resource.Drawable.tab_lpc_mid);

                ViewPager.Adapter = FragmentAdapter;
                // Keeps every page's fragment alive instead of recreating pages that scroll off
                // screen.
                ViewPager.OffscreenPageLimit = FragmentAdapter.Count;
                ViewPager.AddOnPageChangeListener(this);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
        }

        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            try
            {
                if (keyCode == Keycode.Back)
                {
                    // Only a short press is acted on; the flag is cleared on every Back key-up,
                    // and true is returned either way, so the base Back handling never runs here.
                    if (ShortPress)
                    {
                        var frag = GetSelectedFragment(FragmentAdapter, ViewPager);

                        // The fragment decides first: only if it implements IBackButtonCallback
                        // and returns true does the activity react, closing with Canceled from
                        // page 0 or returning to page 0 from any other page.
                        if (frag is IBackButtonCallback callbackFrag && callbackFrag.OnShortBackPress())
                        {
                            if (ViewPager.CurrentItem == 0)
                            {
                                FragmentAdapter.RemoveAllFragments();
                                SetResult(Result.Canceled);
                                Finish();
                            }
                            else
                            {
                                ViewPager.CurrentItem = 0;
                            }
                        }
                    }

                    ShortPress = false;
                    return true;
                }

                return base.OnKeyUp(keyCode, e);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
        }

        public void OnPageScrollStateChanged(int p0)
        {
            FragmentAdapter.FragmentHandleFocus(p0, ViewPager.CurrentItem);
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageSelected(int position)
        {
        }

        private bool ContainsEmployee(long employeeId)
        {
            return (ScannedEmployees.Any(E => E.EmployeeId == employeeId));
        }

        private TeamEmployeeDetail GetEmployee(long employeeId)
        {
            return (ScannedEmployees.FirstOrDefault(E => E.EmployeeId == employeeId));
        }

        private bool LoginMyEmployee(Employee employee, out string errorMessage)
        {
            try
            {
                errorMessage = string.Empty;

                // A null employee and the signed-in employee are both rejected with the same
                // not-found message.
                if (employee != null && employee.EmployeeId != AlleriaApplication.Employee.EmployeeId)
                {
                    //if employee already has an open time record close it out
                    var timeRecord = DbLogic.GetOpenTime(employee.EmployeeId);
                    // One timestamp is taken so the close-out is stamped exactly one second before
                    // the new login.
                    var now = DateTime.Now;
                    if (timeRecord != null)
                    {
                        // ScanDateTime is set to one second before now ahead of building the
                        // close-out item, and to now ahead of building the login item.
                        AlleriaApplication.ScanData.ScanDateTime = now.AddSeconds(-1);
                        var oldTimeItem = new TimeItem(this, SupportFragmentManager, timeRecord);
                        oldTimeItem.SetLogOutValues(true);
                        // Saved with IsInSync false, so the record counts as not yet synced.
                        oldTimeItem.TimeRecord.IsInSync = false;
                        if (oldTimeItem.TimeRecord.InSiteUniqueId.HasValue)
                        {
                            // If the open record has an in-site, the close-out reuses it as the
                            // out-site.
                            oldTimeItem.TimeRecord.OutSiteUniqueId = oldTimeItem.TimeRecord.InSiteUniqueId;
                        }
                        // The team member's id is set explicitly, whatever TimeItem filled in.
                        oldTimeItem.TimeRecord.EmployeeId = employee.EmployeeId;
                        DbLogic.SaveTime(oldTimeItem.TimeRecord);
                    }

                    //log employee in
                    AlleriaApplication.ScanData.ScanDateTime = now;
                    var timeItem = new TimeItem(this, SupportFragmentManager);
                    timeItem.SetLogInValues(true);
                    timeItem.TimeRecord.IsInSync = false;
                    timeItem.TimeRecord.EmployeeId = employee.EmployeeId;
                    DbLogic.SaveTime(timeItem.TimeRecord);

                    return true;
                }
                else
                {
                    errorMessage = "Could not find employee";
                }

            }
            catch (Exception ex)
            {
                // The exception is turned into the message and a false result rather than
                // rethrown.
                errorMessage = ex.Message;
                SharedLogic.LogException(AlleriaApplication.Employee, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }

            return (false);
        }

        private void SyncMyTransactions()
        {
            // Skips re-entry while a sync is in progress; the flag is cleared as soon as
            // RequestSync returns.
            if (Syncing)
            {
                return;
            }

            Syncing = true;

            RequestSync(DataSyncFlags.Transactions);

            Syncing = false;
        }

        #region Interface

        /// <summary>
        /// Reports through message: "OK" on success, otherwise resource text for an unknown PIN, an
        /// inactive employee, the signed-in employee or a duplicate, checked in that order; an
        /// exception puts its own text in message.
        /// </summary>
        public void AddEmployee(int pinNo, ref string message)
        {
            try
            {
                message = string.Empty;

                var employee = DbLogic.GetEmployeeByPin(pinNo);
                
                if (employee != null)
                {
                    if (employee.IsActive)
                    {
                        if (employee.EmployeeId != AlleriaApplication.Employee.EmployeeId)
                        {
                            if (!ContainsEmployee(employee.EmployeeId))
                            {
                                var newEmployee = new TeamEmployeeDetail(employee.EmployeeName, employee.EmployeeId, employee.PinNo);
                                ScannedEmployees.Add(newEmployee);
                                message = "OK";
                            }
                            else
                            {
                                message = this.Resources.GetString(Resource.String.team_exists); 
                            }
                        }
                        else
                        {
                            message = this.Resources.GetString(Resource.String.team_self);
                        }
                    }
                    else
                    {
                        message = this.Resources.GetString(Resource.String.employee_not_active);
                    }
                }
                else
                {
                    message = this.Resources.GetString(Resource.String.pin_not_valid);
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                SharedLogic.LogException(AlleriaApplication.Employee, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public int Count()
        {
            return (ScannedEmployees.Count);
        }

        /// <summary>
        /// Returns the live field, not a copy, so callers see and can change the same entries.
        /// </summary>
        public JavaList<TeamEmployeeDetail> GetEmployeeList()
        {
            return (ScannedEmployees);
        }

        public void RemoveEmployee(long employeeId)
        {
            try
            {
                var employee = GetEmployee(employeeId);
                // An id that isn't in the list is silently ignored.
                if (employee != null && ScannedEmployees.Contains(employee))
                {
                    ScannedEmployees.Remove(employee);
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Clocks in one team member by id: on success the entry leaves the list, and on failure it
        /// stays with ErrorMessage set and the error logged; if the id isn't in the database,
        /// nothing happens.
        /// </summary>
        public void LoginEmployee(long employeeId)
        {
            var employee = GetEmployee(employeeId);
            var errorMessage = string.Empty;
            Employee emp = null;

            try
            {
                emp = DbLogic.GetEmployee(employeeId);
                
                if (emp != null)
                {
                    //log in the new employee
                    if (!LoginMyEmployee(emp, out errorMessage))
                    {
                        if (employee != null)
                        {
                            SharedLogic.Log(Android.Util.LogPriority.Error, emp, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, errorMessage);
                            employee.ErrorMessage = errorMessage;
                        }
                        return;
                    }

                    //remove employee from list
                    RemoveEmployee(employeeId);
                }
            }
            catch (Exception ex)
            {
                if (employee != null)
                {
                    if (emp != null)
                    {
                        SharedLogic.Log(LogPriority.Error, emp, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, errorMessage);
                    }

                    // The list entry keeps the exception text as its ErrorMessage.
                    employee.ErrorMessage = ex.Message;
                }

                SharedLogic.LogException(AlleriaApplication.Employee, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public TeamEmployeeDetail GetTeamEmployeeDetail(long employeeId)
        {
            return (GetEmployee(employeeId));
        }

        public void SyncTransactions()
        {
            SyncMyTransactions();
        }

        public void FinishTeam()
        {
            // Acts only once the adapter exists after OnCreate, then closes with a Canceled
            // result, like Back on the first page.
            if (FragmentAdapter != null)
            {
                FragmentAdapter.RemoveAllFragments();
                SetResult(Result.Canceled);
                Finish();
            }
        }

        public TeamEmployeeDetail GetEmployeeByIndex(int index)
        {
            // An index at or beyond the count returns null instead of throwing.
            if (index < ScannedEmployees.Count)
            {
                return (ScannedEmployees[index]);
            }
            return (null);
        }

        #endregion
    }
}
