/*
 * Audit item control that collects a handwritten signature and stores it as a JPEG image in an Img
 * folder under Signatures in the app data directory. The constructor inflates the layout, makes
 * sure the folder exists, then sets up the pad, which takes 40% of the screen height and runs the
 * host activity's validation after every stroke and on Clear. Validate passes when the pad is not
 * blank. Save renders the pad to a bitmap, writes the file and records its path and id through
 * DbLogic for the given response. The host context has to be an AuditItemActivity, because
 * SetupControls casts to it.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using PellaTra.Activities;
using PellaTra.Db;
using PellaTra.Logic;
using System;
using System.IO;
using System.Text;
using Debug = System.Diagnostics.Debug;
using Xamarin.Controls;
using Android.Runtime;
using Android.OS;
using Java.IO;
using PellaTra.Interfaces;
using File = Java.IO.File;

namespace PellaTra.Controls.AuditControls
{
    public class SignatureControl : AuditControlBase, IAuditControlSave
    {
        public SignatureControl(Context context, AuditItem item, AuditResponseItem response) : base(context, item, response)
        {
            // The layout has to be inflated before Init, because SetupControls looks up the pad
            // view in it.
            Inflate(Context, Resource.Layout.layout_audit_item_signature, this);
            CreateSignatureDirectory();
            Init();
        }

        private void Init()
        {
            SetupControls();

            if (Response != null)
            {
                SetResponse(Response);
            }
        }

        private void SetupControls()
        {
            var metrics = Resources.DisplayMetrics;
            var padView = FindViewById<SignaturePadView>(Resource.Id.signature_view);

            // Example: a screen 1920 px tall gives a pad 768 px high.
            padView.LayoutParameters.Height = (int)Math.Round((metrics.HeightPixels) * 0.4);
            
            padView.ClearLabel.SetTextSize(ComplexUnitType.Sp, 16);
            // Clearing the pad makes Validate fail again, so the activity checks the controls
            // again after a clear.
            padView.ClearLabel.Click += ((AuditItemActivity)Context).ValidateControls;
            padView.SignaturePadCanvas.StrokeCompleted += (s, e) =>
            {
                ((AuditItemActivity)Context).ValidateControls(s, e);
            };

            padView.SignaturePrompt.Text = ">>";
            padView.SignaturePrompt.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
            padView.SignaturePrompt.SetTextSize(ComplexUnitType.Sp, 32);
            padView.StrokeColor = Color.Black;
        }

        private void CreateSignatureDirectory()
        {
            // Mkdir creates only one level, so Signatures has to exist before Img can be created.
            File file = new File(Context.ApplicationInfo.DataDir);

            if (file.Exists())
            {
                File signFolder = new File(Context.ApplicationInfo.DataDir + File.Separator + "Signatures");

                if (!signFolder.Exists())
                {
                    signFolder.Mkdir();
                }

                if (signFolder.Exists())
                {
                    File signImgFolder = new File(Context.ApplicationInfo.DataDir + File.Separator + "Signatures" + File.Separator + "Img");

                    if (!signImgFolder.Exists())
                    {
                        signImgFolder.Mkdir();
                    }

                    if (signImgFolder.Exists())
                    {
                        return;
                    }
                }
            }

            // Reached when the data directory is missing or either folder could not be created;
            // the control is still built, and Save may fail later.
            Toast.MakeText(Context, Context.GetString(Resource.String.could_not_create_directory), ToastLength.Long).Show();
        }

        public override bool Validate()
        {
            var padView = FindViewById<SignaturePadView>(Resource.Id.signature_view);
            return (!padView.IsBlank);
        }

        public void SetResponse(AuditResponseItem response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }
        }

        public override void SetResponse(object response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            if (response is AuditResponseItem)
            {
                base.SetResponse(response);
                return;
            }

            // Any type other than AuditResponseItem is rejected, so the base class only ever
            // receives audit responses.
            throw new NotSupportedException("Type not supported: " + response.GetType()?.ToString());
        }

        public void Save(Guid responseId)
        {
            try
            {
                var signaturePad = FindViewById<SignaturePadView>(Resource.Id.signature_view);
                // Each save uses a fresh id for the file name, so earlier signature files are
                // never overwritten; this id is separate from responseId.
                Guid id = Guid.NewGuid();

                var bmp = signaturePad.GetImage(Color.Black, Color.Rgb(255, 255, 200), false, true);
                var path = Context.ApplicationInfo.DataDir + File.Separator + "Signatures" + File.Separator + "Img" + File.Separator + $"{id.ToString()}.jpg";

                var file = new File(path);
                using (var outStream = new FileStream(file.AbsolutePath, FileMode.OpenOrCreate))
                {
                    // Quality 100 is the maximum JPEG quality.
                    bmp.Compress(Bitmap.CompressFormat.Jpeg, 100, outStream);
                    outStream.Close();
                }

                // The stored path is the same absolute path the image was written to, linked to
                // this audit item and response.
                DbLogic.UpdateAuditResponseItemSignature(Item.AuditItemId, path, id, responseId);
            }
            catch (System.Exception ex)
            {
                // Logged and rethrown, so the caller still sees the save fail.
                SharedLogic.LogException(AlleriaApplication.Employee, "SignatureControl.Save", ex);
                throw;
            }
        }
    }
}
