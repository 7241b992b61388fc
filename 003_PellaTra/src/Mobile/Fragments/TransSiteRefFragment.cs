/*
 * Lets the user enter a site reference number, with autocomplete from the local site list and the
 * logged-in site prefilled, and turns it into shared scan data before calling the host's Process.
 * A matched reference is stored as the site's unique id; an unmatched one is stored as the typed
 * text and marked unknown. The host must implement IParentCallback and IProcess.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Interfaces;
using PellaTra.Logic;
using PellaTra.Tasks;
using System;
using System.Linq;

namespace PellaTra.Fragments
{
    public class TransSiteRefFragment : FragmentBase, IFragmentCallback, ITaskCallback
    {
        private IParentCallback ParentCallback = null;

        /// <summary>
        /// Filled in OnCreateView to build the reference suggestions; Next looks sites up in the
        /// database instead of in this list.
        /// </summary>
        private JavaList<Site> SiteList = null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.TransSiteRefFragment, container, false);

                var btnNext = view.FindViewById<Button>(Resource.Id.btnNextTransSiteRef);
                var btnCancel = view.FindViewById<Button>(Resource.Id.btnCancelTransSiteRef);
                var lblSiteRefEntry = view.FindViewById<TextView>(Resource.Id.lblTransSiteRefEntry);
                var txtSiteId = view.FindViewById<AutoCompleteTextView>(Resource.Id.txtTransSiteId);

                lblSiteRefEntry.Text = SharedLogic.ApplySiteFlavour(Resource.String.cmptransitonfragment_mtecontent_labelsitecontactnumberforref);
                txtSiteId.Hint = SharedLogic.ApplySiteFlavour(Resource.String.cmptransitonfragment_mtecontent_sitecontactnumberhint);
                txtSiteId.DropDownWidth = CommonLogic.GetDisplayWidth(Activity);

                btnNext.Click += BtnNext_Click;
                btnCancel.Click += BtnCancel_Click;

                // Only reference numbers are offered; site names are not shown as suggestions on
                // this screen.
                SiteList = DbLogic.GetSites();

                var items = SiteList.Select(s => s.ReferenceNo).ToArray();
                ArrayAdapter<string> adapter = new ArrayAdapter<string>(Activity, Resource.Layout.support_simple_spinner_dropdown_item, items);
                txtSiteId.Adapter = adapter;

                // Prefill happens only when logged in and the logged-in site exists locally;
                // otherwise the field keeps its inflated content.
                if (AlleriaApplication.LoginData.IsLoggedIn)
                {
                    var loggedInSite = DbLogic.GetSite(AlleriaApplication.LoginData.SiteUniqueId);
                    if (loggedInSite != null)
                    {
                        txtSiteId.Text = loggedInSite.ReferenceNo;
                    }
                }

                return view;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransSiteRefFragment.OnCreateView", ex);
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
                var txtSiteId = View.FindViewById<AutoCompleteTextView>(Resource.Id.txtTransSiteId);
                var siteId = txtSiteId.Text.Trim();

                // The text is trimmed first, so a whitespace-only entry counts as empty and shows
                // the error.
                if (string.IsNullOrWhiteSpace(siteId))
                {
                    txtSiteId.Error = SharedLogic.ApplySiteFlavour(Resource.String.cmptransitonfragment_mtecontent_siteidalleempty);
                    txtSiteId.RequestFocus();
                    return;
                }

                var matchedSite = DbLogic.GetSiteByReferenceNo(siteId);
                // With a match, ?. gives the unique id string; with no match it gives null and ??
                // falls back to the trimmed text, so an unmatched "R9" stays "R9".
                var selectedSiteIdentifier = matchedSite?.SiteUniqueId.ToString() ?? siteId;

                AlleriaApplication.ScanData.SiteIdentifier = selectedSiteIdentifier;
                AlleriaApplication.ScanData.IsKnownSite = matchedSite != null;
                // IsMTE is cleared explicitly, so a value left in the shared scan data by an
                // earlier manual entry does not carry into this scan.
                AlleriaApplication.ScanData.IsMTE = false;
                AlleriaApplication.ScanData.ScanMethod = "REF";
                // The scan time is the current device time, with no user choice.
                AlleriaApplication.ScanData.ScanDateTime = DateTime.Now;

                ((IProcess)Activity).Process();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransSiteRefFragment.BtnNext_Click", ex);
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
