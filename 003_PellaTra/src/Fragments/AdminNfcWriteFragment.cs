/*
 * Writes a chosen site onto a scanned NFC tag on the admin write page. The site box autocompletes
 * from the names of locally stored sites. On a scan, the typed name must match a stored site.
 * WriteTag then stores a single MIME record holding the site's unique id and name. Only after a
 * successful write is the tag saved locally as unsynced, and the hosting activity is asked to sync
 * NfcTags. Write failures inside WriteTag are logged and turned into a status message rather than
 * thrown.
 */
using Android.Nfc;
using Android.Nfc.Tech;
using Android.OS;
using Android.Views;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Interfaces;
using PellaTra.Logic;
using PellaTra.Tasks;
using System;
using System.Linq;
using System.Text;

namespace PellaTra.Fragments
{
    public class AdminNfcWriteFragment : FragmentBase, IFragmentNfcCallback
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.admin_nfc_write, container, false);

                var txtSite = view.FindViewById<AutoCompleteTextView>(Resource.Id.txtNfcWriteSite);
                // Only names are offered, so at scan time the site is found again by its name.
                var items = DbLogic.GetSites().Select(s => s.SiteName).ToArray();
                txtSite.Adapter = new ArrayAdapter<string>(Activity, Resource.Layout.support_simple_spinner_dropdown_item, items);

                return view;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AdminNfcWriteFragment.OnCreateView", ex);
                throw;
            }
        }

        public void NfcTag(ScannedNfcTagData alleriaNfcTag)
        {
            try
            {
                if (!UserVisibleHint)
                {
                    return;
                }

                var txtSite = View.FindViewById<AutoCompleteTextView>(Resource.Id.txtNfcWriteSite);
                var lblStatus = View.FindViewById<TextView>(Resource.Id.lblNfcWriteStatus);
                // The text is trimmed before the lookup. A name with no stored site puts an error
                // on the box and writes nothing.
                var site = DbLogic.GetSiteByName(txtSite.Text.Trim());

                if (site == null)
                {
                    txtSite.Error = GetText(Resource.String.txtSelectValidSite);
                    return;
                }

                // A failed write saves no tag and requests no sync.
                if (!WriteTag(alleriaNfcTag.NfcTag, site))
                {
                    lblStatus.Text = GetText(Resource.String.admin_nfc_write_failed);
                    return;
                }

                txtSite.Error = null;
                // IsInSync false leaves the new tag record to be picked up by the NfcTags sync
                // requested next.
                DbLogic.SaveNfcTag(new Db.NfcTag { SiteUniqueId = site.SiteUniqueId, TagId = ScannedNfcTagData.GetTagId(alleriaNfcTag.NfcTag), IsInSync = false });
                ((IParentCallback)Activity).RequestSync(DataSyncFlags.NfcTags);

                lblStatus.Text = string.Format(GetText(Resource.String.admin_nfc_written), $"({site.ReferenceNo}) {site.SiteName}");
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AdminNfcWriteFragment.NfcTag", ex);
                throw;
            }
        }

        private static bool WriteTag(Tag tag, Site site)
        {
            // Ndef.Get returns null for a tag that does not support NDEF, which counts as a failed
            // write.
            var ndef = Ndef.Get(tag);

            if (ndef == null)
            {
                return false;
            }

            try
            {
                // The payload is the UTF-8 text of the site's unique id, a '|' and the site name.
                var record = NdefRecord.CreateMime(SharedLogic.NfcMimeType, Encoding.UTF8.GetBytes($"{site.SiteUniqueId}|{site.SiteName}"));

                // WriteNdefMessage needs the connection opened here. The finally block closes it
                // on every path, including read-only tags and exceptions.
                ndef.Connect();

                if (!ndef.IsWritable)
                {
                    return false;
                }

                ndef.WriteNdefMessage(new NdefMessage(new NdefRecord[] { record }));
                return true;
            }
            catch (Exception ex)
            {
                // Unlike the fragment's other handlers, this one logs the exception and returns
                // false instead of rethrowing it.
                SharedLogic.LogException(AlleriaApplication.Employee, "AdminNfcWriteFragment.WriteTag", ex);
                return false;
            }
            finally
            {
                ndef.Close();
            }
        }
    }
}
