/*
 * Handles manual entry of a site: the user picks a site by name or by reference number, each
 * offered as autocomplete from the local site list, plus a date and time for the event within
 * allowed bounds. Choosing a suggestion in one field fills the other from the same site. Next
 * resolves the site, writes it with the chosen time into the shared scan data flagged as MTE, and
 * calls the host's Process. The host must implement IParentCallback and IProcess.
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
    public class TransMTEFragment : FragmentBase, IFragmentCallback, ITaskCallback
    {
        private IParentCallback ParentCallback = null;

        /// <summary>
        /// Loaded in OnCreateView and shared by both autocomplete adapters and the item-click
        /// lookups; the click handlers reload it if it is null.
        /// </summary>
        private JavaList<Site> SiteList = null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.TransMTEFragment, container, false);

                var dbDateTime = view.FindViewById<Controls.DateButton>(Resource.Id.dbDateTimeWhenOutOfRange);
                var btnNext = view.FindViewById<Button>(Resource.Id.btnNextMTE);
                var btnCancel = view.FindViewById<Button>(Resource.Id.btnCancelMTE);
                var txtContactNumber = view.FindViewById<AutoCompleteTextView>(Resource.Id.txtManualContactNumber);
                var lblManualSiteName = view.FindViewById<TextView>(Resource.Id.lblManualSite);
                var lblManualContactNumber = view.FindViewById<TextView>(Resource.Id.lblManualContactNumber);
                var txtManualSiteName = view.FindViewById<AutoCompleteTextView>(Resource.Id.txtManualSiteName);

                lblManualSiteName.Text = SharedLogic.ApplySiteFlavour(Resource.String.cmptransitonfragment_mtecontent_labelsitename);
                txtManualSiteName.Hint = SharedLogic.ApplySiteFlavour(Resource.String.cmptransitonfragment_mtecontent_sitenamehint);
                txtManualSiteName.DropDownWidth = CommonLogic.GetDisplayWidth(Activity);
                lblManualContactNumber.Text = SharedLogic.ApplySiteFlavour(Resource.String.cmptransitonfragment_mtecontent_labelsitecontactnumberforref);
                txtContactNumber.Hint = SharedLogic.ApplySiteFlavour(Resource.String.cmptransitonfragment_mtecontent_sitecontactnumberhint);
                txtContactNumber.DropDownWidth = CommonLogic.GetDisplayWidth(Activity);

                txtContactNumber.ItemClick += AutoCompSiteRef_ItemClick;
                txtManualSiteName.ItemClick += AutoCompSiteText_ItemClick;
                btnNext.Click += BtnNext_Click;
                btnCancel.Click += BtnCancel_Click;

                // One list feeds both adapters, so the name and reference suggestions come from
                // the same sites in the same order.
                SiteList = DbLogic.GetSites();

                var items = SiteList.Select(s => s.SiteName).ToArray();
                ArrayAdapter<string> adapter = new ArrayAdapter<string>(Activity, Resource.Layout.support_simple_spinner_dropdown_item, items);
                txtManualSiteName.Adapter = adapter;

                var siteRefItems = SiteList.Select(s => s.ReferenceNo).ToArray();
                ArrayAdapter<string> adapter2 = new ArrayAdapter<string>(Activity, Resource.Layout.support_simple_spinner_dropdown_item, siteRefItems);
                txtContactNumber.Adapter = adapter2;

                // The default window for the date button is the last month up to now, with the
                // generic message; the branches below can move the lower bound.
                var maxDateTime = CommonLogic.Fixed(DateTime.Now);
                var minDateTime = maxDateTime.AddMonths(-1);
                var minDateTimeMsg = Resource.String.cmptransitonfragment_mtecontent_mindatetime_generic;
                var selectedSite = DbLogic.GetSiteForSelectedSchedule(AlleriaApplication.ScanData.ScheduleId);
                // When logged in, prefill prefers the site of the selected schedule (ScheduleId
                // above 0) and falls back to the logged-in site; the fields stay editable and the
                // earliest allowed time becomes the login time.
                if (AlleriaApplication.LoginData.IsLoggedIn)
                {
                    if (selectedSite != null && AlleriaApplication.ScanData.ScheduleId > 0)
                    {
                        txtManualSiteName.Text = selectedSite.SiteName;
                        txtContactNumber.Text = selectedSite.ReferenceNo;
                    }
                    else
                    {
                        var loggedInSite = DbLogic.GetSite(AlleriaApplication.LoginData.SiteUniqueId);
                        if (loggedInSite != null)
                        {
                            txtManualSiteName.Text = loggedInSite.SiteName;
                            txtContactNumber.Text = loggedInSite.ReferenceNo;
                        }
                    }
                    minDateTime = AlleriaApplication.LoginData.LoggedInDateTime;
                }
                else
                {
                    // Not logged in: an employee with AutologoutHours of 8 gets a lower bound 8
                    // hours before now and the autologout message; with 0 or less the one-month
                    // default stays.
                    if (AlleriaApplication.Employee.AutologoutHours > 0)
                    {
                        minDateTime = CommonLogic.Fixed(DateTime.Now).AddHours(-1 * AlleriaApplication.Employee.AutologoutHours);
                        minDateTimeMsg = Resource.String.cmptransitonfragment_mtecontent_mindatetime_autologout;
                    }

                    // A scheduled site is filled in and locked so the user cannot change it;
                    // without one both fields are left as inflated and editable.
                    if (selectedSite != null && AlleriaApplication.ScanData.ScheduleId > 0)
                    {
                        txtManualSiteName.Enabled = false;
                        txtManualSiteName.Text = selectedSite.SiteName;
                        txtContactNumber.Enabled = false;
                        txtContactNumber.Text = selectedSite.ReferenceNo;
                    }
                }

                var dateTime = CommonLogic.Fixed(DateTime.Now);
                // The button is enabled only when the app-wide manual time switch is on; either
                // way it starts at now, bounded by minDateTime and now.
                dbDateTime.Enabled = AlleriaApplication.EnableManualDateTime;
                dbDateTime.Initialise(Activity.SupportFragmentManager, dateTime, minDateTime, dateTime, Controls.DateButton.DateButtonTypeEnum.DateTimeSingleLine, minDateTimeMsg);

                return view;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransMTEFragment.OnCreateView", ex);
                throw;
            }
        }

        /// <summary>
        /// Runs when a site name suggestion is chosen: finds the first site whose name equals the
        /// chosen text exactly and copies its reference number into the other field, clearing any
        /// error there.
        /// </summary>
        private void AutoCompSiteText_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var autoCompSite = (AutoCompleteTextView)sender;
            var txtSiteReference = View.FindViewById<AutoCompleteTextView>(Resource.Id.txtManualContactNumber);

            // SiteList is normally set in OnCreateView; reloading here keeps the lookup from
            // running on a null list.
            if (SiteList == null)
            {
                SiteList = DbLogic.GetSites();
            }

            var matchingSite = SiteList.FirstOrDefault(s => s.SiteName == autoCompSite.Text);
            if (matchingSite != null)
            {
                txtSiteReference.Text = matchingSite.ReferenceNo;
                txtSiteReference.Error = null;
            }
        }

        /// <summary>
        /// Mirror of the name handler: a chosen reference number fills in the matching site's name
        /// and clears its error; with no match the name field is left unchanged.
        /// </summary>
        private void AutoCompSiteRef_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var autoCompSiteRef = (AutoCompleteTextView)sender;
            var txtSiteName = View.FindViewById<AutoCompleteTextView>(Resource.Id.txtManualSiteName);

            if (SiteList == null)
            {
                SiteList = DbLogic.GetSites();
            }

            var matchingSite = SiteList.FirstOrDefault(s => s.ReferenceNo == autoCompSiteRef.Text);
            if (matchingSite != null)
            {
                txtSiteName.Text = matchingSite.SiteName;
                txtSiteName.Error = null;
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
                var txtSiteName = View.FindViewById<AutoCompleteTextView>(Resource.Id.txtManualSiteName);
                var txtSiteReference = View.FindViewById<AutoCompleteTextView>(Resource.Id.txtManualContactNumber);

                var dbDateTime = View.FindViewById<Controls.DateButton>(Resource.Id.dbDateTimeWhenOutOfRange);

                var siteName = txtSiteName.Text.Trim();
                var siteRef = txtSiteReference.Text.Trim();
                // Name-only means a name was typed but no reference; only in that case does an
                // unmatched site block Next.
                var isSiteNameOnly = string.IsNullOrWhiteSpace(siteRef) && !string.IsNullOrWhiteSpace(siteName);
                // Both fields blank: both show an error and focus moves to the name field.
                if (string.IsNullOrWhiteSpace(siteName) && string.IsNullOrWhiteSpace(siteRef))
                {
                    txtSiteReference.Error = SharedLogic.ApplySiteFlavour(Resource.String.cmptransitonfragment_mtecontent_siteidalleempty);
                    txtSiteName.Error = SharedLogic.ApplySiteFlavour(Resource.String.cmptransitonfragment_mtecontent_siteididempty);
                    txtSiteName.RequestFocus();
                    return;
                }

                var selectedSite = (Db.Site)null;

                // A typed reference wins over the name: with both filled in, the site is looked up
                // by reference only.
                if (!string.IsNullOrWhiteSpace(siteRef))
                {
                    selectedSite = DbLogic.GetSiteByReferenceNo(siteRef);
                }
                else
                {
                    selectedSite = DbLogic.GetSiteByName(siteName);
                }

                // An unmatched reference is still accepted: reference "R9" with no database row
                // gives SiteIdentifier "R9" and IsKnownSite false, whereas an unmatched name on
                // its own shows the unknown-site error.
                if (selectedSite == null && isSiteNameOnly)
                {
                    txtSiteName.Error = SharedLogic.ApplySiteFlavour(Resource.String.cmptransitonfragment_mtecontent_siteunknown);
                    return;
                }

                // Any error already on the date button stops Next without another message here.
                if (!string.IsNullOrEmpty(dbDateTime.Error))
                {
                    return;
                }

                // A known site is identified by its unique id string; otherwise the trimmed
                // reference text is used.
                AlleriaApplication.ScanData.SiteIdentifier = selectedSite != null ? selectedSite.SiteUniqueId.ToString() : siteRef;
                AlleriaApplication.ScanData.IsKnownSite = selectedSite != null;
                AlleriaApplication.ScanData.IsMTE = true;
                AlleriaApplication.ScanData.ScanMethod = "MTE";
                // The scan time is the one chosen on the date button rather than the current time.
                AlleriaApplication.ScanData.ScanDateTime = dbDateTime.GetDate();

                ((IProcess)Activity).Process();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransMTEFragment.BtnNext_Click", ex);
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
