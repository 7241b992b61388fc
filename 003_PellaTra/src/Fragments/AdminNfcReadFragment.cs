/*
 * Shows what a scanned NFC tag holds on the admin read page: its tag id and the site it is written
 * for. The site is first looked up in the local database. If the site is not stored locally, the
 * name carried in the scan is shown for now and a QuerySiteTask is queued. When that task
 * finishes, TaskCompleted replaces the label with the returned site or an unknown-site text. Every
 * handler logs an exception and then rethrows it.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using PellaTra.Interfaces;
using PellaTra.Logic;
using PellaTra.Tasks;
using Shared.Api;
using System;

namespace PellaTra.Fragments
{
    public class AdminNfcReadFragment : FragmentBase, IFragmentNfcCallback, ITaskCallback
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                return inflater.Inflate(Resource.Layout.admin_nfc_read, container, false);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AdminNfcReadFragment.OnCreateView", ex);
                throw;
            }
        }

        public void NfcTag(ScannedNfcTagData alleriaNfcTag)
        {
            try
            {
                // Pages the user cannot see ignore the scan, so only the visible page updates its
                // labels.
                if (!UserVisibleHint)
                {
                    return;
                }

                var lblSite = View.FindViewById<TextView>(Resource.Id.lblNfcReadSite);

                View.FindViewById<TextView>(Resource.Id.lblNfcReadTagId).Text = string.Format(GetText(Resource.String.admin_nfc_tag_id), ScannedNfcTagData.GetTagId(alleriaNfcTag.NfcTag));

                // An empty Guid means the tag carries no site, so there is nothing to look up.
                if (alleriaNfcTag.SiteUniqueId == Guid.Empty)
                {
                    lblSite.Text = GetText(Resource.String.admin_nfc_no_site);
                    return;
                }

                var site = DbLogic.GetSite(alleriaNfcTag.SiteUniqueId);

                if (site != null)
                {
                    lblSite.Text = $"({site.ReferenceNo}) {site.SiteName}";
                    return;
                }

                // This is an interim label, with a null name shown as empty, until the queued
                // query completes.
                lblSite.Text = alleriaNfcTag.SiteName ?? string.Empty;
                TaskQueue.Instance.Queue(new QuerySiteTask(alleriaNfcTag.SiteUniqueId));
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AdminNfcReadFragment.NfcTag", ex);
                throw;
            }
        }

        public void TaskStarted(TaskEnum taskEnum)
        {
        }

        public void TaskCompleted(TaskEnum taskEnum, string result)
        {
            try
            {
                // Completions of other tasks reach this callback too and are ignored.
                if (taskEnum != TaskEnum.QuerySite)
                {
                    return;
                }

                // A null result is shown as an unknown site. Otherwise the JSON is read into
                // SiteData, whose lowercase properties supply the label.
                var site = result == null ? null : JsonConvert.DeserializeObject<SiteData>(result);

                View.FindViewById<TextView>(Resource.Id.lblNfcReadSite).Text = site == null ? GetText(Resource.String.UnknownSite) : $"({site.referenceno}) {site.sitename}";
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AdminNfcReadFragment.TaskCompleted", ex);
                throw;
            }
        }
    }
}
