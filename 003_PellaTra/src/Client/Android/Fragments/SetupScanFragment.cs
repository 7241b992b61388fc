/*
 * Handles a setup QR code. The scanned text is decoded into three credential fields, and those
 * values replace the app's stored account and connection settings. Decode checks the payload's
 * shape and builds the result. Process takes a DecodeResult whose Payload holds the three values,
 * plays a short beep, wipes local data and login state, writes the new preferences and asks the
 * host to finish.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using AndroidX.Preference;
using PellaTra.Interfaces;
using PellaTra.Logic;
using System;
using System.Threading.Tasks;

namespace PellaTra.Fragments
{
    [Android.App.Activity]
    public class SetupScanFragment : QRCodeFragment
    {
        private IParentCallback _parentCallback;

        public SetupScanFragment() : base(Resource.Layout.fragment_scan, Resource.Id.zxing_scanner_fragment)
        {
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            _parentCallback = (IParentCallback)context;
        }

        protected override DecodeResult Decode(string scannedData)
        {
            var result = new DecodeResult();

            try
            {
                // The scanned text is decoded from base64 and split on the pipe character, with
                // empty parts dropped. So a||c yields two values and is rejected, while a|b|c
                // yields three.
                var decodedString = CommonLogic.DecodeFrom64(scannedData);
                var values = decodedString.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length != 3)
                {
                    return result;
                }

                // The middle value is itself base64 and is decoded a second time. This is the
                // password stored by Process.
                values[1] = CommonLogic.DecodeFrom64(values[1]);

                result.IsSuccess = true;
                result.Payload = values;
                return result;
            }
            catch (Exception ex)
            {
                // Any decode error is logged, and the new result is returned without IsSuccess
                // being set.
                SharedLogic.LogException(AlleriaApplication.Employee, $"{nameof(SetupScanFragment)}.{nameof(Decode)}", ex);
                return result;
            }
        }

        protected override void Process(DecodeResult decodedResult)
        {
            try
            {
                // The beep runs on a background task so that its 200 ms sleep does not hold up
                // processing. A tone failure is only logged.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        var toneGen = new ToneGenerator(Stream.Notification, 100);
                        toneGen.StartTone(Tone.PropBeep);
                        System.Threading.Thread.Sleep(200);
                        toneGen.Release();
                    }
                    catch (Exception ex)
                    {
                        SharedLogic.LogException(AlleriaApplication.Employee, $"{nameof(SetupScanFragment)}.OnScan:AsyncTask(StartTone)", ex);
                    }
                });

                // Existing local data and employee details are cleared before the new credentials
                // are written.
                DbLogic.DeleteAll();
                AlleriaApplication.SetEmployeeDetails(null);
                AlleriaApplication.RefreshLoginData();

                var edit = PreferenceManager.GetDefaultSharedPreferences(Activity).Edit();

                // The payload order is username, decoded password, then URL, as built in Decode.
                edit.PutString("Username", decodedResult.Payload[0]);
                edit.PutString("Password", decodedResult.Payload[1]);
                edit.PutString("Url", decodedResult.Payload[2]);
                edit.PutBoolean("SetupComplete", true);
                edit.Commit();

                AlleriaApplication.FullSyncRequired = true;

                _parentCallback.RequestFinish();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, $"{nameof(SetupScanFragment)}.{nameof(Process)}", ex);
                throw;
            }
        }
    }
}
