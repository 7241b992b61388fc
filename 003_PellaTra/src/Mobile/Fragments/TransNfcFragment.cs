/*
 * Receives NFC tag reads from the host through NfcTag, ignores tags that carry no site id, shows
 * the site in a short toast, then fills the shared scan data from the tag and calls the host's
 * Process. The host must implement IParentCallback and IProcess. Any failure is logged and
 * rethrown.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Interfaces;
using PellaTra.Logic;
using PellaTra.Tasks;
using System;

namespace PellaTra.Fragments
{
    public class TransNfcFragment : FragmentBase, IFragmentCallback, ITaskCallback, IFragmentNfcCallback
    {
        private IParentCallback ParentCallback = null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.TransNfcFragment, container, false);
                return view;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransNfcFragment.OnCreateView", ex);
                throw;
            }
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            ParentCallback = (IParentCallback)context;
        }

        public void NfcTag(ScannedNfcTagData alleriaNfcTag)
        {
            try
            {
                // A tag with Guid.Empty as its site id is dropped silently: no toast and no scan.
                if (alleriaNfcTag.SiteUniqueId == Guid.Empty)
                {
                    return;
                }

                var site = PellaTra.Logic.DbLogic.GetSite(alleriaNfcTag.SiteUniqueId);
                var nfcSiteName = alleriaNfcTag.SiteName ?? string.Empty;
                var siteKnown = site != null;
                // A known site shows "(ref) name" from the database, e.g. "(A12) Depot"; an
                // unknown site shows the name read from the tag, or an empty string if the tag has
                // none.
                var siteIdStr = site == null ? nfcSiteName : ($"({site.ReferenceNo}) {site.SiteName}");
                ParentCallback.RequestShowToast(siteIdStr, ToastLength.Short);

                // The tag's site id is stored even when the site is not in the local database;
                // IsKnownSite records which case applied.
                AlleriaApplication.ScanData.SiteIdentifier = alleriaNfcTag.SiteUniqueId.ToString();
                AlleriaApplication.ScanData.SiteName = nfcSiteName;
                AlleriaApplication.ScanData.IsKnownSite = siteKnown;
                AlleriaApplication.ScanData.ScanMethod = "NFC";
                // The tag's own id is kept as an attribute alongside the site data.
                AlleriaApplication.ScanData.Attributes.Add("nfctagid", ScannedNfcTagData.GetTagId(alleriaNfcTag.NfcTag));
                AlleriaApplication.ScanData.ScanDateTime = CommonLogic.Fixed(DateTime.Now);

                ((IProcess)Activity).Process();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransNfcFragment.NfcReceiver_Receive", ex);
                throw;
            }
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
