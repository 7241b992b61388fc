/*
 * Collects an eight-character codebox entry as the site identifier, marks the site unknown, tags
 * the scan as timed by the phone, and hands off to the hosting activity's Process. On resume the
 * entry field and buttons are switched on and the progress spinner is hidden. The host must
 * implement IParentCallback and IProcess. Failures in creation, resume and Next are logged and
 * rethrown.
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
    public class TransCodeboxFragment : FragmentBase, IFragmentCallback, ITaskCallback
    {
        /// <summary>
        /// Assigned in OnAttach; Cancel calls through it.
        /// </summary>
        private IParentCallback ParentCallback = null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.TransCodeboxFragment, container, false);

                var btnNext = view.FindViewById<Button>(Resource.Id.btnNextTransCodebox);
                var btnCancel = view.FindViewById<Button>(Resource.Id.btnCancelTransCodebox);

                btnNext.Click += BtnNext_Click;
                btnCancel.Click += BtnCancel_Click;

                return view;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransCodeboxFragment.OnCreateView", ex);
                throw;
            }
        }

        public override void OnResume()
        {
            try
            {
                // base.OnResume runs first; EnableControls then reads the fragment's view, which
                // exists by resume because OnCreateView precedes it in the fragment lifecycle.
                base.OnResume();
                EnableControls(true);
            }
            catch(Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransCodeboxFragment.OnResume", ex);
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
                var txtSiteCodeBox = View.FindViewById<TextView>(Resource.Id.txtTransCodebox);
                // Exactly 8 characters are required: "1234567" and "123456789" both fail, show the
                // length error and put focus on the field.
                if (txtSiteCodeBox.Text.Length != 8)
                {
                    txtSiteCodeBox.Error = GetText(Resource.String.cmptransitonfragment_siteidlengtherror);
                    txtSiteCodeBox.RequestFocus();
                    return;
                }

                // The raw typed text, not a database id, becomes the identifier, which is why
                // IsKnownSite is false.
                AlleriaApplication.ScanData.SiteIdentifier = txtSiteCodeBox.Text;
                AlleriaApplication.ScanData.IsKnownSite = false;
                AlleriaApplication.ScanData.ScanDateTime = CommonLogic.Fixed(DateTime.Now);
                // Records that the scan time came from the phone clock, matching ScanDateTime set
                // from DateTime.Now just above.
                AlleriaApplication.ScanData.Attributes.Add("codeboxdatetime", "phone");
                AlleriaApplication.ScanData.ScanMethod = "CODEBOX-TEXT";

                ((IProcess)Activity).Process();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransCodeboxFragment.BtnNext_Click", ex);
                throw;
            }
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            ParentCallback = (IParentCallback)context;
        }

        /// <summary>
        /// true enables the field, shows Next and Cancel and hides the spinner; false does the
        /// reverse, with the buttons set to Gone so they take no layout space.
        /// </summary>
        private void EnableControls(bool isEnabled)
        {
            var txtSiteId = View.FindViewById<TextView>(Resource.Id.txtTransCodebox);
            var btnNext = View.FindViewById<Button>(Resource.Id.btnNextTransCodebox);
            var btnCancel = View.FindViewById<Button>(Resource.Id.btnCancelTransCodebox);
            var progressSpinner = View.FindViewById<ProgressBar>(Resource.Id.pgsTransCodebox);

            txtSiteId.Enabled = isEnabled;
            btnNext.Visibility = isEnabled ? ViewStates.Visible : ViewStates.Gone;
            btnCancel.Visibility = isEnabled ? ViewStates.Visible : ViewStates.Gone;
            progressSpinner.Visibility = isEnabled ? ViewStates.Gone : ViewStates.Visible;
        }

        public void TaskStarted(TaskEnum taskEnum)
        {
        }

        public void TaskCompleted(TaskEnum taskEnum, string result)
        {
        }

        public void OnFocus()
        {
        }

        public void OnBlur()
        {
        }
    }
}
