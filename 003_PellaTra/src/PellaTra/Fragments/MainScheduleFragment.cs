/*
 * Shows the employee's schedules for one day, paged with previous and next buttons, and a detail
 * table for the schedule tapped in the list, on a two-page ViewSwitcher. The detail page carries
 * an action button whose visibility and label depend on the selected date, the login state and
 * whether the schedule matches the open time record. Pressing it stores the schedule id and
 * requested action in the shared scan data and starts TransActivity. A running DataSync disables
 * the button, and its completion re-enables it and redraws both views.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using PellaTra.Activities;
using PellaTra.Db;
using PellaTra.Interfaces;
using PellaTra.ListAdapters;
using PellaTra.Logic;
using PellaTra.Tasks;
using static PellaTra.Logic.SharedLogic;

namespace PellaTra.Fragments
{
    public class MainScheduleFragment : FragmentBase, IFragmentCallback, ITaskCallback
    {
        /// <summary>
        /// Set by DrawDetailTable only when the action button is shown, then passed to
        /// TransActivity through ScanData.
        /// </summary>
        private ActionTypeEnum RequestedAction;
        /// <summary>
        /// Zero until a schedule is tapped; DrawDetailTable does nothing while it is zero or below.
        /// </summary>
        private long SelectedScheduleId;
        private DateTime SelectedDate;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.schedule_main, container, false);

                var lstSummary = view.FindViewById<ListView>(Resource.Id.lstSummary);
                var btnScheduleAction = view.FindViewById<Button>(Resource.Id.btnScheduleAction);
                var imgBtnPrevious = view.FindViewById<ImageButton>(Resource.Id.imgBtnPrevious);
                var imgBtnNext = view.FindViewById<ImageButton>(Resource.Id.imgBtnNext);

                var btnSummaryMenu = view.FindViewById<ImageButton>(Resource.Id.btnSummaryMenu);

                lstSummary.ItemClick += LstSummary_ItemClick;
                btnScheduleAction.Click += BtnAction_Click;
                imgBtnPrevious.Click += ImgBtnPrevious_Click;
                imgBtnNext.Click += ImgBtnNext_Click;
                // Defaults to today only when unset, so a recreated view keeps the day the user
                // paged to.
                if (SelectedDate == default(DateTime))
                    SelectedDate = CommonLogic.Fixed(DateTime.Now);

                btnSummaryMenu.Click += (s, e) => { ((IParentCallback) Activity).RequestShowOptionsMenu(); };

                return view;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainScheduleFragment.OnCreateView", ex);
                throw;
            }
        }

        public override void OnResume()
        {
            try
            {
                base.OnResume();
                DrawSummaryList();
                DrawDetailTable();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainScheduleFragment.OnResume", ex);
                throw;
            }
        }

        private void ImgBtnPrevious_Click(object sender, EventArgs e)
        {
            try
            {
                // Paging changes only the date. SelectedScheduleId is kept, so the detail table is
                // redrawn for the same schedule, with the button hidden on days other than today.
                SelectedDate = SelectedDate.AddDays(-1);
                DrawSummaryList();
                DrawDetailTable();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainScheduleFragment.ImgBtnPrevious_Click", ex);
                throw;
            }
        }

        private void ImgBtnNext_Click(object sender, EventArgs e)
        {
            try
            {
                SelectedDate = SelectedDate.AddDays(1);
                DrawSummaryList();
                DrawDetailTable();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainScheduleFragment.ImgBtnNext_Click", ex);
                throw;
            }
        }

        private void BtnAction_Click(object sender, EventArgs e)
        {
            try
            {
                // Scan data is refreshed first so values from an earlier action do not carry into
                // this one.
                AlleriaApplication.RefreshScanData();
                AlleriaApplication.ScanData.ScheduleId = SelectedScheduleId;
                AlleriaApplication.ScanData.RequestedAction = RequestedAction;
                Activity.StartActivityForResult(typeof(TransActivity), (int)AlleriaApplication.StartActivityRequestCodes.Status);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainScheduleFragment.BtnAction_Click", ex);
                throw;
            }
        }

        private void DrawSummaryList()
        {
            if (View == null) return;
            if (AlleriaApplication.Employee == null) return;

            //Get a handle on the relevant controls
            var lstSummary = View.FindViewById<ListView>(Resource.Id.lstSummary);

            if (lstSummary == null) return;

            var lblScheduleDate = View.FindViewById<TextView>(Resource.Id.lblScheduleDate);

            // Shows the "today" label for the current day, otherwise an abbreviated weekday,
            // two-digit day and abbreviated month.
            if (SelectedDate.Date == CommonLogic.Fixed(DateTime.Now).Date)
                lblScheduleDate.Text = GetText(Resource.String.label_today);
            else
                lblScheduleDate.Text = SelectedDate.ToString("ddd dd MMM");

            var schedules = DbLogic.GetSchedulesForDate(AlleriaApplication.Employee.EmployeeId, SelectedDate);

            var adapter = new ScheduleSummaryAdapter(Activity, schedules, false);
            lstSummary.Adapter = adapter;

            //Clean up
            GC.Collect(0);
        }

        private void LstSummary_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                var alist = (ListView) sender;

                var selected = CommonLogic.ToNetObject<Schedule>(alist.Adapter.GetItem(e.Position));
                SelectedScheduleId = selected.ScheduleId;

                // Opening a schedule clears its IsUpdated flag and saves it before drawing.
                selected.IsUpdated = false;
                DbLogic.SaveSchedule(selected);

                DrawDetailTable();

                var switcher = View.FindViewById<ViewSwitcher>(Resource.Id.viewSwitcher);
                // Moves from the list (child 0) to the detail table (child 1).
                switcher.ShowNext();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainScheduleFragment.LstSummary_ItemClick", ex);
                throw;
            }
        }

        private void DrawDetailTable()
        {
            if (View == null) return;
            if (AlleriaApplication.Employee == null) return;
            if (SelectedScheduleId <= 0) return;
            var schedule = DbLogic.GetSchedule(SelectedScheduleId);

            if (schedule == null) return;

            var btnScheduleAction = View.FindViewById<Button>(Resource.Id.btnScheduleAction);
            // The button is hidden on days other than today. It is also hidden when an open time
            // exists that this schedule is not matched to, or when no open time exists but the
            // schedule is already matched. Example: OpenTimeId 7 and MatchedTimeId 7 show it,
            // while OpenTimeId 7 and MatchedTimeId 3 hide it.
            if (SelectedDate.Date != CommonLogic.Fixed(DateTime.Now).Date)
                btnScheduleAction.Visibility = ViewStates.Invisible;
            else if (AlleriaApplication.LoginData.OpenTimeId != 0 && schedule.MatchedTimeId != AlleriaApplication.LoginData.OpenTimeId)
                btnScheduleAction.Visibility = ViewStates.Invisible;
            else if (AlleriaApplication.LoginData.OpenTimeId == 0 && schedule.MatchedTimeId != 0)
                btnScheduleAction.Visibility = ViewStates.Invisible;
            else
            {
                btnScheduleAction.Visibility = ViewStates.Visible;
                
                // Not logged in means the button offers Login. When logged in, a schedule matched
                // to the open time offers Logout.
                if (AlleriaApplication.LoginData.IsLoggedIn == false)
                {
                    btnScheduleAction.SetText(Resource.String.scan_login_action);
                    RequestedAction = ActionTypeEnum.Login;
                }
                else // we must be logged in 
                {
                    if (schedule.MatchedTimeId == AlleriaApplication.LoginData.OpenTimeId)
                    {
                        btnScheduleAction.SetText(Resource.String.scan_logout_action);
                        RequestedAction = ActionTypeEnum.Logout;
                    }
                    else
                    {
                        btnScheduleAction.SetText(Resource.String.scan_login_action);
                        RequestedAction = ActionTypeEnum.Login;
                    }
                }
            }

            // The table is drawn whether or not the button is shown.
            var tableBuilder = new ScheduleDetailTableBuilder(Activity);
            tableBuilder.DrawTable(schedule, View.FindViewById<FrameLayout>(Resource.Id.svScheduleDetail));
        }

        public void TaskStarted(TaskEnum taskEnum)
        {
            // The action button is disabled only while a data sync runs, so an action cannot start
            // against data that is being replaced.
            if (taskEnum != TaskEnum.DataSync) return;
            var btn = View.FindViewById<Button>(Resource.Id.btnScheduleAction);
            btn.Enabled = false;
        }

        public void TaskCompleted(TaskEnum taskEnum, string result)
        {
            try
            {
                if (taskEnum != TaskEnum.DataSync) return;
                var btn = View.FindViewById<Button>(Resource.Id.btnScheduleAction);
                btn.Enabled = true;
                DrawSummaryList();
                DrawDetailTable();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainScheduleFragment.TaskCompleted", ex);
                throw;
            }
        }

        public void OnFocus()
        {
            // Redraws both views when this fragment gains focus, picking up changes made
            // elsewhere.
            DrawSummaryList();
            DrawDetailTable();
        }

        public void OnBlur()
        {
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                //Add to options menu
                var item = menu.Add(0, (int) MainMenuEnum.MnuRefresh, 1, Resource.String.title_menu_refresh);
                item.SetIcon(Android.Resource.Drawable.IcMenuRotate);
                item = menu.Add(0, (int) MainMenuEnum.MnuHelpdesk, 2, Resource.String.title_menu_helpdesk);
                item.SetIcon(Android.Resource.Drawable.IcMenuCall);
                // The helpdesk item stays in the menu but is disabled when no helpdesk number is
                // set.
                if (string.IsNullOrEmpty(SharedLogic.HelpdeskNumber))
                {
                    item.SetEnabled(false);
                }
                
                item = menu.Add(0, (int) MainMenuEnum.MnuLogout, 3, Resource.String.title_menu_logout);
                item.SetIcon(Android.Resource.Drawable.IcMenuPreferences);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainScheduleFragment.OnCreateOptionsMenu", ex);
                throw;
            }

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnShortBackPress()
        {

            try
            {
                var switcher = View.FindViewById<ViewSwitcher>(Resource.Id.viewSwitcher);
                // From the detail page this returns to the list and returns false to mark the
                // press as handled. On the list page it returns true.
                if (switcher.DisplayedChild == 1)
                {
                    DrawSummaryList();
                    switcher.ShowPrevious();
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainScheduleFragment.OnShortBackPress", ex);
                throw;
            }
        }

        /// <summary>
        /// Always returns true, after returning to the list if the detail page was shown.
        /// </summary>
        public override bool OnLongBackPress(bool isFirstFragment)
        {
            try
            {
                var switcher = View.FindViewById<ViewSwitcher>(Resource.Id.viewSwitcher);
                if (switcher.DisplayedChild == 1)
                {
                    DrawSummaryList();
                    switcher.ShowPrevious();
                }
                return true;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainScheduleFragment.OnLongBackPress", ex);
                throw;
            }
        }

    }
}
