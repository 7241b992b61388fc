/*
 * Lists the logged-in employee's pending schedules and shows one schedule's detail when it is
 * clicked. A ViewSwitcher holds two children: child 0 is the list and child 1 is the detail. A
 * click builds the detail table and moves forward to it. A back press moves back to the list,
 * redrawing it first. The list is also rebuilt on resume, on focus and whenever a DataSync task
 * completes.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using PellaTra.Interfaces;
using PellaTra.ListAdapters;
using PellaTra.Logic;
using PellaTra.Tasks;
using System;

namespace PellaTra.Fragments
{
    public class MainAgendaFragment : FragmentBase, IFragmentCallback, ITaskCallback
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.main_agenda, container, false);

                view.FindViewById<ListView>(Resource.Id.lstAgenda).ItemClick += LstAgenda_ItemClick;

                return view;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainAgendaFragment.OnCreateView", ex);
                throw;
            }
        }

        public override void OnResume()
        {
            try
            {
                base.OnResume();
                DrawAgendaList();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainAgendaFragment.OnResume", ex);
                throw;
            }
        }

        private void DrawAgendaList()
        {
            // A callback can arrive before the view exists or after it is gone, or while no
            // employee is set. Any of these skips the redraw.
            if (View == null || AlleriaApplication.Employee == null)
            {
                return;
            }

            var schedules = DbLogic.GetPendingSchedulesForEmployee(AlleriaApplication.Employee.EmployeeId, AlleriaApplication.LoginData.OpenScheduleId);

            View.FindViewById<ListView>(Resource.Id.lstAgenda).Adapter = new ScheduleSummaryAdapter(Activity, schedules, false);
            // An empty schedule list shows the no-agenda label instead of rows.
            View.FindViewById<TextView>(Resource.Id.lblNoAgenda).Visibility = schedules.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        private void LstAgenda_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                // e.Id, the row id reported by the adapter, is used as the schedule key. An id
                // with no stored schedule leaves the screen as it is.
                var schedule = DbLogic.GetSchedule(e.Id);

                if (schedule == null)
                {
                    return;
                }

                // Every open clears IsUpdated and saves it, so the next redraw of the list reads
                // the cleared flag from the database.
                schedule.IsUpdated = false;
                DbLogic.SaveSchedule(schedule);

                new ScheduleDetailTableBuilder(Activity).DrawTable(schedule, View.FindViewById<FrameLayout>(Resource.Id.svAgendaDetail));

                // This moves from the list, child 0, to the detail, child 1.
                View.FindViewById<ViewSwitcher>(Resource.Id.agendaViewSwitcher).ShowNext();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainAgendaFragment.LstAgenda_ItemClick", ex);
                throw;
            }
        }

        private bool ShowAgendaList()
        {
            var switcher = View.FindViewById<ViewSwitcher>(Resource.Id.agendaViewSwitcher);

            // This returns true only when the detail was showing and the switcher went back to the
            // list.
            if (switcher.DisplayedChild == 1)
            {
                DrawAgendaList();
                switcher.ShowPrevious();
                return true;
            }

            return false;
        }

        public override bool OnShortBackPress()
        {
            try
            {
                // The result is inverted: false when the press was used to leave the detail, and
                // true when the list was already showing.
                return !ShowAgendaList();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainAgendaFragment.OnShortBackPress", ex);
                throw;
            }
        }

        public override bool OnLongBackPress(bool isFirstFragment)
        {
            try
            {
                // A long press also leaves the detail if it is open, but always returns true.
                ShowAgendaList();
                return true;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainAgendaFragment.OnLongBackPress", ex);
                throw;
            }
        }

        public void TaskStarted(TaskEnum taskEnum)
        {
        }

        public void TaskCompleted(TaskEnum taskEnum, string result)
        {
            // Only a finished data sync triggers a redraw. Other tasks are ignored.
            if (taskEnum == TaskEnum.DataSync)
            {
                DrawAgendaList();
            }
        }

        public void OnFocus()
        {
            DrawAgendaList();
        }

        public void OnBlur()
        {
        }
    }
}
