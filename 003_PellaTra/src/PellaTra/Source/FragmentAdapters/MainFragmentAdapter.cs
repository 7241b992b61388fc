/*
 * Builds the main screen's tab list from feature flags and login state, and later adds or removes
 * the survey and audit tabs as those change. The constructor always puts the status tab first. It
 * then appends agenda, messages, schedule, expenses, team and timesheets when their flags allow,
 * and survey then audit only when a user is logged in. The two Determine methods apply the same
 * rule to their tab and end with NotifyDataSetChanged, which rebuilds every page because the base
 * adapter answers PositionNone.
 */
using Android.Provider;
using Android.Runtime;
using AndroidX.Fragment.App;
using PellaTra.Fragments;
using PellaTra.Logic;
using Java.Lang;
using System.Linq;

namespace PellaTra.FragmentAdapters
{
    public class MainFragmentAdapter : FragmentAdapterBase
    {
        public MainFragmentAdapter(FragmentManager fragmentManager) : base(fragmentManager)
        {
            JavaList<FragmentDef> list = new JavaList<FragmentDef>
            {
                new FragmentDef(Resource.String.fragment_title_main_status, typeof(MainStatusFragment))
            };

            // SupportSchedules is checked twice so the agenda tab sits before messages and the
            // schedule tab after it; with schedules and messages on, the order starts status,
            // agenda, message, schedule.
            if (SharedLogic.SupportSchedules)
            {
                list.Add(new FragmentDef(Resource.String.fragment_title_main_agenda, typeof(MainAgendaFragment)));
            }

            if (AlleriaApplication.EnableFeatureMessages)
            {
                list.Add(new FragmentDef(Resource.String.fragment_title_main_message, typeof(MainMessageFragment)));
            }

            if (SharedLogic.SupportSchedules)
            {
                list.Add(new FragmentDef(Resource.String.fragment_title_main_schedule, typeof(MainScheduleFragment)));
            }

            if (AlleriaApplication.EnableFeatureExpenses)
            {
                list.Add(new FragmentDef(Resource.String.fragment_title_main_expense, typeof(MainExpenseFragment)));
            }

            if (AlleriaApplication.EnableTeam)
            {
                list.Add(new FragmentDef(Resource.String.fragment_title_main_team, typeof(MainTeamFragment)));
            }

            if (AlleriaApplication.EnableFeatureTimesheets)
            {
                list.Add(new FragmentDef(Resource.String.fragment_title_main_timesheet, typeof(MainTimesheetFragment)));
            }

            // A null LoginData counts as logged out, so neither the survey tab nor the audit tab
            // is added.
            if (AlleriaApplication.LoginData is not null && AlleriaApplication.LoginData.IsLoggedIn == true)
            {

                if (AlleriaApplication.EnableFeatureSurveys)
                {
                    list.Add(new FragmentDef(SharedLogic.ApplySurveyFlavour(Resource.String.fragment_title_main_survey), typeof(MainSurveyFragment)));
                }

                if (AlleriaApplication.EnableFeatureAudits)
                {
                    list.Add(new FragmentDef(Resource.String.fragment_title_main_audit, typeof(MainAuditFragment)));
                }

            }

            // Replaces the empty list the base constructor created.
            FragmentDefs = list;
        }

        public void DetermineSurveyTabStatus()
        {
            // Does nothing until an employee is loaded; past this point LoginData is read without
            // a null check, so it must be set.
            if (AlleriaApplication.Employee == null)
            {
                return;
            }

            FragmentDef f = FragmentDefs.FirstOrDefault(x => x.Type == typeof(MainSurveyFragment));

            if (f == null)
            {
                if (AlleriaApplication.LoginData.IsLoggedIn && AlleriaApplication.EnableFeatureSurveys)
                {
                    // Inserting at Count appends, so a survey tab added here lands after any audit
                    // tab, unlike the constructor's survey-then-audit order.
                    FragmentDefs.Insert(FragmentDefs.Count, new FragmentDef(SharedLogic.ApplySurveyFlavour(Resource.String.fragment_title_main_survey), typeof(MainSurveyFragment)));
                }

                // Notifies even when nothing was added.
                NotifyDataSetChanged();

                return;
            }

            // An existing tab stays only while surveys are enabled and the user is logged in.
            if (!AlleriaApplication.EnableFeatureSurveys || !AlleriaApplication.LoginData.IsLoggedIn)
            {
                FragmentDefs.Remove(f);
            }

            NotifyDataSetChanged();
        }

        public void DetermineAuditTabStatus()
        {
            if (AlleriaApplication.Employee == null)
            {
                return;
            }

            FragmentDef f = FragmentDefs.FirstOrDefault(x => x.Type == typeof(MainAuditFragment));

            if (f == null)
            {
                if (AlleriaApplication.LoginData.IsLoggedIn && AlleriaApplication.EnableFeatureAudits)
                {
                    FragmentDefs.Insert(FragmentDefs.Count, new FragmentDef(Resource.String.fragment_title_main_audit, typeof(MainAuditFragment)));
                }

                NotifyDataSetChanged();

                return;
            }

            if (!AlleriaApplication.EnableFeatureAudits || !AlleriaApplication.LoginData.IsLoggedIn)
            {
                FragmentDefs.Remove(f);
            }

            NotifyDataSetChanged();
        }
    }
}
