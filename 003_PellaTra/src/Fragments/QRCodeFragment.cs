/*
 * Base class for fragments that scan QR codes through a ZXing scanner fragment placed in a frame
 * of the subclass's layout. Subclasses pass the layout and frame ids to the constructor and
 * implement Decode and Process. Each scanned text goes to Decode, and it reaches Process only when
 * the decode reports success. Scanning starts on resume and focus and stops on pause and blur. The
 * scanner fragment is created and placed once, on the first resume, and reused afterwards.
 */
using System;
using Android.OS;
using Android.Util;
using Android.Views;
using AndroidX.Fragment.App;
using PellaTra.Interfaces;
using PellaTra.Logic;
using ZXing;
using ZXing.Mobile;

namespace PellaTra.Fragments
{
    public abstract class QRCodeFragment : FragmentBase, IFragmentCallback
    {
        private readonly int _contentViewId;
        private readonly int _frameLayoutId;
        /// <summary>
        /// Stays null until the first OnResume, which creates it and places it in the frame.
        /// </summary>
        private ZXingScannerFragment _scanFragment;

        protected QRCodeFragment(int contentViewId, int frameLayoutId)
        {
            _contentViewId = contentViewId;
            _frameLayoutId = frameLayoutId;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                return inflater.Inflate(_contentViewId, container, false);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, $"{nameof(QRCodeFragment)}.{nameof(OnCreateView)}", ex);
                throw;
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // Without this guard, every resume would place a new scanner fragment in the frame.
            if (_scanFragment == null)
            {
                _scanFragment = new ZXingScannerFragment();
                Activity
                    .SupportFragmentManager
                    .BeginTransaction()
                    .Replace(_frameLayoutId, _scanFragment)
                    .Commit();
            }

            Scan();
        }

        public override void OnPause()
        {
            _scanFragment?.StopScanning();
            base.OnPause();
        }

        private void Scan()
        {
            // Limits scanning to QR codes and asks ZXing to spend more effort on each frame.
            var options = new MobileBarcodeScanningOptions
            {
                PossibleFormats = new[] { BarcodeFormat.QR_CODE },
                TryHarder = true,
            };

            // Any running scan is stopped first, because Scan is reached from both OnResume and
            // OnFocus.
            _scanFragment?.StopScanning();
            _scanFragment.StartScanning(result =>
            {
                // Empty or missing reads are dropped without calling Decode.
                if (result == null || string.IsNullOrEmpty(result.Text)) return;

                var decodedResult = Decode(result.Text);
                if (!decodedResult.IsSuccess) return;

                Process(decodedResult);
            }, options);
        }

        protected abstract DecodeResult Decode(string scannedData);

        protected abstract void Process(DecodeResult decodeResult);

        public virtual void OnFocus()
        {
            Scan();
        }

        public virtual void OnBlur()
        {
            _scanFragment?.StopScanning();
        }
    }
}
