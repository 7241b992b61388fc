/*
 * Handles site QR scans: the base fragment, given this layout and surface view, passes scanned
 * text to Decode, and a successful DecodeResult goes on to Process. Decode accepts text whose
 * first pipe-separated field is a Guid. Process beeps, looks up the site, fills the shared
 * AlleriaApplication.ScanData and then hands control to the hosting activity, which must implement
 * IProcess.
 */
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Interfaces;
using PellaTra.Logic;
using PellaTra.Tasks;
using System;
using System.Threading.Tasks;

namespace PellaTra.Fragments
{
    public class TransScanFragment : QRCodeFragment
    {
        public TransScanFragment() : base(Resource.Layout.TransScanFragment, Resource.Id.transScanSurfaceView)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            var lblScanHelp = view.FindViewById<TextView>(Resource.Id.lblTransScanHelp);
            lblScanHelp.Text = SharedLogic.ApplySiteFlavour(Resource.String.cmptransitonfragment_qrscancontent_label);

            return view;
        }

        protected override DecodeResult Decode(string scannedData)
        {
            var result = new DecodeResult();

            // Empty entries are dropped, so "a||b" yields two fields, not three.
            var payload = scannedData.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            Guid siteId;
            // Only the first field is checked; later fields such as a site name pass through
            // unchecked, and on a failed parse IsSuccess keeps its default.
            if (Guid.TryParse(payload[0], out siteId))
            {
                result.IsSuccess = true;
                result.Payload = payload;
            }

            return result;
        }

        protected override void Process(DecodeResult decodeResult)
        {
            try
            {
                // The beep runs on its own task so its 200 ms sleep does not delay processing, and
                // its failures are only logged.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        var tone = new ToneGenerator(Android.Media.Stream.Notification, 100);
                        tone.StartTone(Tone.PropBeep);
                        System.Threading.Thread.Sleep(200);
                        tone.Release();
                    }
                    catch (Exception ex)
                    {
                        SharedLogic.LogException(AlleriaApplication.Employee, "TransScanFragment.Process:AsyncTask(StartTone)", ex);
                    }
                });

                // Decode has already confirmed this field parses as a Guid.
                var siteUniqueId = new Guid(decodeResult.Payload[0]);
                var site = DbLogic.GetSite(siteUniqueId);
                // Example: "<guid>|Depot" gives "Depot", while a bare "<guid>" gives an empty
                // name.
                var siteName = decodeResult.Payload.Length > 1 ? decodeResult.Payload[1] : string.Empty;
                AlleriaApplication.ScanData.SiteName = siteName;
                AlleriaApplication.ScanData.SiteIdentifier = siteUniqueId.ToString();
                // The site counts as known only when the local database returns a record for this
                // Guid.
                AlleriaApplication.ScanData.IsKnownSite = site != null;
                AlleriaApplication.ScanData.ScanMethod = "QRCODE";
                AlleriaApplication.ScanData.ScanDateTime = CommonLogic.Fixed(DateTime.Now);

                ((IProcess)Activity).Process();
            }
            catch (Exception ex)
            {
                // The error is logged with the current employee and then rethrown, so the caller
                // still sees the failure.
                SharedLogic.LogException(AlleriaApplication.Employee, "TransScanFragment.Process", ex);
                throw;
            }
        }
    }
}
