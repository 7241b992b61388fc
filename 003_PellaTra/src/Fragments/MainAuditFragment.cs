/*
 * Lists the audit details stored locally and opens AuditActivity for the one clicked. The list is
 * redrawn on resume, on focus and when a DataSync task completes. Each redraw is skipped while
 * there is no view or no employee. Every handler logs an exception and then rethrows it.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PellaTra.Activities;
using PellaTra.Interfaces;
using PellaTra.ListAdapters;
using PellaTra.Logic;
using PellaTra.Tasks;
using System;

namespace PellaTra.Fragments
{
    public class MainAuditFragment : FragmentBase, IFragmentCallback, ITaskCallback
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.main_audit, container, false);

                view.FindViewById<ListView>(Resource.Id.lstAudits).ItemClick += LstAudits_ItemClick;

                return view;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainAuditFragment.OnCreateView", ex);
                throw;
            }
        }

        public override void OnResume()
        {
            try
            {
                base.OnResume();
                DrawAuditList();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainAuditFragment.OnResume", ex);
                throw;
            }
        }

        private void DrawAuditList()
        {
            if (View == null || AlleriaApplication.Employee == null)
            {
                return;
            }

            // A null result from the database is replaced by an empty list, which shows the
            // no-audits label.
            var audits = DbLogic.GetAuditDetails() ?? new JavaList<AuditDetailAdapter.AuditDetail>();

            View.FindViewById<ListView>(Resource.Id.lstAudits).Adapter = new AuditDetailAdapter(Activity, audits);
            View.FindViewById<TextView>(Resource.Id.lblNoAudits).Visibility = audits.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        private void LstAudits_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                var intent = new Intent(Activity, typeof(AuditActivity));
                // The row id is passed to AuditActivity as an int under the "AuditId" extra.
                intent.PutExtra("AuditId", (int)e.Id);
                // The activity is started through the host Activity, with the value of
                // DataSyncFlags.Audits as the request code. Its result therefore goes to the host
                // activity's OnActivityResult, not to this fragment.
                Activity.StartActivityForResult(intent, (int)DataSyncFlags.Audits);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainAuditFragment.LstAudits_ItemClick", ex);
                throw;
            }
        }

        public void TaskStarted(TaskEnum taskEnum)
        {
        }

        public void TaskCompleted(TaskEnum taskEnum, string result)
        {
            if (taskEnum == TaskEnum.DataSync)
            {
                DrawAuditList();
            }
        }

        public void OnFocus()
        {
            DrawAuditList();
        }

        public void OnBlur()
        {
        }
    }
}
