/*
 * Lets the user type a caller ID by hand as the site identifier, records it in the shared scan
 * data as an unknown site, and then asks the hosting activity to process the scan. The host must
 * implement IParentCallback, cast in OnAttach, for Cancel, and IProcess for Next; either cast
 * fails at runtime otherwise. Errors in view creation and in Next are logged with the current
 * employee and rethrown.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PellaTra.Interfaces;
using PellaTra.Logic;
using PellaTra.Tasks;
using System;

namespace PellaTra.Fragments
{
    public class TransCallerIDFragment : FragmentBase, IFragmentCallback, ITaskCallback
    {
        /// <summary>
        /// Set in OnAttach and null until the fragment is attached; Cancel calls through it.
        /// </summary>
        private IParentCallback ParentCallback = null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.TransCallerIDFragment, container, false);

                var btnNext = view.FindViewById<Button>(Resource.Id.btnNextTransCallerID);
                var btnCancel = view.FindViewById<Button>(Resource.Id.btnCancelTransCallerID);

                btnNext.Click += BtnNext_Click;
                btnCancel.Click += BtnCancel_Click;

                return view;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransCallerIDFragment.OnCreateView", ex);
                throw;
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            ParentCallback.RequestCancel();
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            try
            {
                var txtSiteCallerId = View.FindViewById<EditText>(Resource.Id.txtTransCallerIDCallerId);
                var siteCallerId = txtSiteCallerId.Text;

                // Only null or empty text is rejected; the field shows the error and takes focus,
                // and nothing is written to the scan data.
                if (string.IsNullOrEmpty(siteCallerId))
                {
                    txtSiteCallerId.Error = GetText(Resource.String.cmptransitonfragment_siteidemptyerror);
                    txtSiteCallerId.RequestFocus();
                    return;
                }

                AlleriaApplication.ScanData.SiteIdentifier = txtSiteCallerId.Text;
                AlleriaApplication.ScanData.IsKnownSite = false;
                AlleriaApplication.ScanData.ScanDateTime = CommonLogic.Fixed(DateTime.Now);
                // The scan fields are written before Process is called so they are in place when
                // the host handles the scan.
                AlleriaApplication.ScanData.ScanMethod = "CALLERID-TEXT";

                ((IProcess)Activity).Process();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransCallerIDFragment.BtnNext_Click", ex);
                throw;
            }
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            ParentCallback = (IParentCallback)context;
        }

        public void OnFocus()
        {
        }

        public void OnBlur()
        {
        }

        public void TaskStarted(TaskEnum taskEnum)
        {
        }

        public void TaskCompleted(TaskEnum taskEnum, string result)
        {
        }
    }
}
