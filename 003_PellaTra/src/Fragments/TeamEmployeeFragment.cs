/*
 * Shows the team members gathered so far and logs them all in together. The hosting activity must
 * implement ITeam; OnAttach casts the context to it. Long-pressing a member removes it from the
 * team. The login button logs in each member and syncs transactions. It then finishes the team
 * when no members remain, or redraws the list of those left.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using PellaTra.Interfaces;
using PellaTra.ListAdapters;
using PellaTra.Logic;
using System;
using System.Linq;

namespace PellaTra.Fragments
{
    public class TeamEmployeeFragment : FragmentBase, IFragmentCallback
    {
        private ITeam Team;

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            // The cast throws if the host activity does not implement ITeam.
            Team = (ITeam)context;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.team_employee, container, false);

                view.FindViewById<ListView>(Resource.Id.lstTeamEmployees).ItemLongClick += LstTeamEmployees_ItemLongClick;
                view.FindViewById<Button>(Resource.Id.btnTeamLogin).Click += BtnLogin_Click;

                return view;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TeamEmployeeFragment.OnCreateView", ex);
                throw;
            }
        }

        public override void OnResume()
        {
            try
            {
                base.OnResume();
                DrawEmployeeList();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TeamEmployeeFragment.OnResume", ex);
                throw;
            }
        }

        private void DrawEmployeeList()
        {
            if (View == null)
            {
                return;
            }

            var employees = Team.GetEmployeeList();

            View.FindViewById<ListView>(Resource.Id.lstTeamEmployees).Adapter = new TeamEmployeeAdapter(Activity, employees);
            View.FindViewById<TextView>(Resource.Id.lblNoTeam).Visibility = employees.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            // With no members the login button is disabled and the empty-team label is shown.
            View.FindViewById<Button>(Resource.Id.btnTeamLogin).Enabled = employees.Count > 0;
        }

        private void LstTeamEmployees_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            try
            {
                // e.Id, the row id from the adapter, is used as the id of the employee to remove.
                Team.RemoveEmployee(e.Id);
                DrawEmployeeList();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TeamEmployeeFragment.LstTeamEmployees_ItemLongClick", ex);
                throw;
            }
        }

        private void BtnLogin_Click(object sender, EventArgs e)
        {
            try
            {
                // A copy of the list is looped over, so the loop still works if a login changes
                // the team's own list.
                foreach (var employee in Team.GetEmployeeList().ToList())
                {
                    Team.LoginEmployee(employee.EmployeeId);
                }

                Team.SyncTransactions();

                // Once the logins leave no members, the team is finished. Otherwise the members
                // still listed are redrawn.
                if (Team.Count() == 0)
                {
                    Team.FinishTeam();
                }
                else
                {
                    DrawEmployeeList();
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TeamEmployeeFragment.BtnLogin_Click", ex);
                throw;
            }
        }

        public void OnFocus()
        {
            DrawEmployeeList();
        }

        public void OnBlur()
        {
        }
    }
}
