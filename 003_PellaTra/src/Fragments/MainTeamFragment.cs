using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using PellaTra.Activities;
using PellaTra.Db;
using PellaTra.Interfaces;
using PellaTra.ListAdapters;
using PellaTra.Logic;
using PellaTra.Tasks;
using System;
using System.Linq;
using static PellaTra.ListAdapters.TeamDetailAdapter;
using static PellaTra.Logic.SharedLogic;

namespace PellaTra.Fragments
{
    public class MainTeamFragment : FragmentBase, IFragmentCallback, ITaskCallback
    {
        private const int SiteEmployeeListView = 1;

        private const int SiteCountListView = 0;

        private string SelectedSiteName;

        private Guid SelectedSiteUniqueId;

        private bool Syncing = false;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.page_main_employee_list, container, false);

                var menuButton = view.FindViewById<ImageButton>(Resource.Id.menu_toggle);
                
                #region Login / Logout buttons

                var buttonLogin = view.FindViewById<Button>(Resource.Id.btn_employee_login); 
                var buttonLogout = view.FindViewById<Button>(Resource.Id.btn_employee_logout);

                var loginParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 20f);

                loginParams.SetMargins(250, 250, 10, 50);
                loginParams.Height = 135;

                buttonLogin.LayoutParameters = loginParams;
                buttonLogout.LayoutParameters = loginParams;

                #endregion

                #region Set Event Handlers

                menuButton.Click += (object sender, EventArgs e) =>
                {
                    ((IParentCallback)this.Activity).RequestShowOptionsMenu();
                };

                buttonLogout.Click += BtnLogout_Click;

                buttonLogin.Click += BtnLogin_Click;

                #endregion

                return view;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainTeamFragment.OnCreateView", ex);
                throw;
            }
        }

        private JavaList<TeamDetailAdapter.SiteDetail> GetLoggedInTeamSiteList()
        {
            try
            {
                var team = DbLogic.GetLoggedInTeam();

                var sites = new JavaList<SiteDetail>();

                int cnt = 0;

                foreach (var item in team)
                {
                    var time = DbLogic.GetOpenTime(item.EmployeeId);

                    if (time != null)
                    {
                        string siteName = "Unknown Site";

                        var siteUniqueId = Guid.Empty;

                        if (time.InSiteUniqueId.HasValue)
                        {
                            siteUniqueId = time.InSiteUniqueId.Value;

                            siteName = DbLogic.GetSiteName(siteUniqueId);
                        }
                        else
                        {
                            Guid.TryParse(time.InSiteRef, out siteUniqueId);
                        }

                        var site = sites.FirstOrDefault(s => s.SiteUniqueId == siteUniqueId);

                        if (site == null)
                        {
                            var sitedetail = new TeamDetailAdapter.SiteDetail(siteName, TeamDetailAdapter.SiteDetailType.SiteCount, siteUniqueId, cnt++);

                            sites.Add(sitedetail);
                        }
                        else
                        {
                            site.TextSiteCount++;
                        }
                    }
                }

                if (sites.Count > 0)
                {
                    return sites;
                }
            }
            catch(Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainTeamFragment.GetLoggedInTeamSiteList", ex);
            }

            return new JavaList<TeamDetailAdapter.SiteDetail>();
        }

        private JavaList<Employee> GetLoggedInBySiteNameList()
        {
            try
            {
                var team = DbLogic.GetLoggedInTeam();

                var employees = new JavaList<Employee>();

                foreach (var item in team)
                {
                    var time = DbLogic.GetOpenTime(item.EmployeeId);

                    if (time != null)
                    {
                        string siteName = "Unknown Site";

                        var siteUniqueId = Guid.Empty;

                        if (time.InSiteUniqueId.HasValue)
                        {
                            siteUniqueId = time.InSiteUniqueId.Value;

                            siteName = DbLogic.GetSiteName(siteUniqueId);
                        }
                        else
                        {
                            Guid.TryParse(time.InSiteRef, out siteUniqueId);
                        }

                        if (siteName == SelectedSiteName && siteUniqueId == SelectedSiteUniqueId)
                        {
                            employees.Add(item);
                        }
                    }
                }

                return employees;
            }
            catch(Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainTeamFragment.GetLoggedInBySiteNameList", ex);
            }

            return null;
        }

        private JavaList<Employee> GetEmployeeListByIds(JavaList<long> employeeIds)
        {
            try
            {
                var employees = new JavaList<Employee>();

                foreach (var id in employeeIds)
                {
                    employees.Add(DbLogic.GetEmployee(id));
                }

                return employees;
            }
            catch(Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainTeamFragment.GetEmployeeListByIds", ex);
            }

            return null;
        }
        
        private void LogoutEmployee(Employee employee)
        {
            try
            {
                var time = DbLogic.GetOpenTime(employee.EmployeeId);

                TimeItem timeItem = new TimeItem(this.Activity, this.Activity.SupportFragmentManager, time);

                if (time != null)
                {
                    timeItem.SetLogOutValues(true);
                }

                timeItem.TimeRecord.IsInSync = false;

                if (timeItem.IsTimeRequired && timeItem.ActionType == SharedLogic.ActionTypeEnum.Logout)
                {
                    timeItem.TimeRecord.LogoutDateTime = timeItem.ManualDateTime;
                }

                timeItem.TimeRecord.OutLocation = AlleriaApplication.ScanData.LatLong;

                DbLogic.SaveTime(timeItem.TimeRecord);
            }
            catch(Exception ex)
            {
                SharedLogic.LogException(employee, "MainTeamFragment.LogoutEmployee", ex);
            }
        }

        private void DrawSiteList()
        {
            if (this.View == null || AlleriaApplication.Employee == null)
            {
                return;
            }

            var siteList = this.View.FindViewById<ListView>(Resource.Id.sites_listview);

            if (siteList == null)
            {
                return;
            }

            var team = GetLoggedInTeamSiteList();

            var siteListAdapter = new TeamDetailAdapter(this.Activity, team);

            siteList.Adapter = siteListAdapter;

            siteList.ItemClick -= LstSite_OnItemClick;
            siteList.ItemClick += LstSite_OnItemClick;

            #if DEBUG
                GC.Collect(0);
            #endif
        }

        private void DrawEmployeeList()
        {
            if (this.View == null || AlleriaApplication.Employee == null)
            {
                return;
            }

            var employeeView = this.View.FindViewById<ListView>(Resource.Id.employees_listview);

            if (employeeView == null)
            {
                return;
            }

            var team = GetLoggedInBySiteNameList();

            if(team == null)
            {
                team = new JavaList<Employee>();
            }

            var names = new JavaDictionary<long, string>();

            foreach (var item in team)
            {
                names.Add(item.EmployeeId, item.EmployeeName);
            }

            var employeeListAdapter = new TeamEmployeeDetailAdapter(this.Activity, names);

            employeeView.Adapter = employeeListAdapter;

            var textEmployeeList = this.View.FindViewById<TextView>(Resource.Id.text_employeelist);

            if (textEmployeeList != null)
            {
                textEmployeeList.Text = "Logging out of " + SelectedSiteName;
            }

            #if DEBUG
                GC.Collect(0);
            #endif
        }

        public void TaskStarted(TaskEnum taskEnum)
        {

        }

        public void TaskCompleted(TaskEnum taskEnum, string result)
        {
            this.DrawSiteList();
        }

        public void OnFocus()
        {
            this.DrawSiteList();
        }

        public void OnBlur()
        {

        }

        private void SyncTransactions()
        {
            if (!Syncing)
            {
                Syncing = true;

                if (this.Activity.GetType() == typeof(MainActivity))
                {
                    ((MainActivity)this.Activity).RequestSync(DataSyncFlags.Transactions);
                }

                Syncing = false;
            }
        }

        private void LstSite_OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var viewSwitcher = this.View.FindViewById<ViewFlipper>(Resource.Id.viewflipper);

            if (viewSwitcher != null && !viewSwitcher.IsFlipping && viewSwitcher.DisplayedChild == SiteCountListView && sender != null)
            {
                if (sender.GetType() == typeof(ListView))
                {
                    var list = (ListView)sender;

                    if (list.Adapter != null)
                    {
                        var item = list.Adapter.GetItem(e.Position);

                        if (item != null)
                        {
                            var site = item.ToNetObject<SiteDetail>();

                            SelectedSiteName = site.TextSiteName;

                            SelectedSiteUniqueId = site.SiteUniqueId;

                            viewSwitcher.ShowNext();

                            DrawEmployeeList();
                        }
                    }
                }
            }
        }

        private void BtnLogin_Click(object sender, EventArgs e)
        {
            #region Logic

            AlleriaApplication.RefreshScanData();

            AlleriaApplication.ScanData.ScheduleId = 0;

            AlleriaApplication.ScanData.RequestedAction = SharedLogic.ActionTypeEnum.Login;

            Intent i = new Intent(this.Activity, typeof(TransActivity));

            AlleriaApplication.TeamData.TeamSiteName = SelectedSiteName;

            AlleriaApplication.TeamData.IsTeamLogin = true;

            this.Activity.StartActivityForResult(i, (int)AlleriaApplication.StartActivityRequestCodes.Status);

            #endregion
        }

        private void BtnLogout_Click(object sender, EventArgs e)
        {
            #region Logic

            var employeeView = this.View.FindViewById<ListView>(Resource.Id.employees_listview);

            var employeeListAdapter = ((TeamEmployeeDetailAdapter)employeeView.Adapter);

            var employeeIds = employeeListAdapter.GetSelectedEmployeeIds();

            if (employeeIds != null && employeeIds.Count > 0)
            {
                var employees = GetEmployeeListByIds(employeeIds);

                AlleriaApplication.ScanData.SiteIdentifier = SelectedSiteUniqueId.ToString();

                AlleriaApplication.ScanData.IsKnownSite = SelectedSiteName != "Unknown Site";

                AlleriaApplication.ScanData.ScanMethod = "TEAM";

                AlleriaApplication.ScanData.ScanDateTime = DateTime.Now.Fixed();

                foreach (var item in employees)
                {
                    LogoutEmployee(item);
                }

                SyncTransactions();

                this.DrawEmployeeList();

                var adapter = ((TeamEmployeeDetailAdapter)employeeView.Adapter);

                if (adapter != null)
                {
                    if (adapter.Count == 0)
                    {
                        var viewSwitcher = this.View.FindViewById<ViewFlipper>(Resource.Id.viewflipper);

                        if (viewSwitcher != null && !viewSwitcher.IsFlipping && viewSwitcher.DisplayedChild == SiteEmployeeListView)
                        {
                            DrawSiteList();

                            viewSwitcher.ShowPrevious();
                        }
                    }
                }
            }

            #endregion
        }

        public override void OnResume()
        {
            try
            {
                base.OnResume();

                AlleriaApplication.TeamData.IsTeamLogin = false;

                this.DrawSiteList();
            }
            catch(Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainTeamFragment.OnResume", ex);
                throw;
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                IMenuItem gpsitem = menu.Add(0, (int)MenuItemEnum.SyncNow, 1, Resource.String.option_location);

                gpsitem.SetIcon(Android.Resource.Drawable.IcMenuMyLocation);

                IMenuItem helpitem = menu.Add(0, (int)MenuItemEnum.PhoneHelpdesk, 2, Resource.String.option_fait_help);

                helpitem.SetIcon(Android.Resource.Drawable.IcMenuHelp);

                if (string.IsNullOrEmpty(SharedLogic.HelpdeskNumber))
                {
                    helpitem.SetEnabled(false);
                }

                IMenuItem exititem = menu.Add(0, (int)MenuItemEnum.Settings, 3, Resource.String.option_exit);

                exititem.SetIcon(Android.Resource.Drawable.IcMenuCloseClearCancel);
            }
            catch(Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainTeamFragment.OnCreateOptionsMenu", ex);
                throw;
            }

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnShortBackPress()
        {
            var viewSwitcher = this.View.FindViewById<ViewFlipper>(Resource.Id.viewflipper);

            if (viewSwitcher != null && !viewSwitcher.IsFlipping && viewSwitcher.DisplayedChild == SiteEmployeeListView)
            {
                DrawSiteList();

                viewSwitcher.ShowPrevious();

                return false;
            }

            return base.OnShortBackPress();
        }
    }
}
