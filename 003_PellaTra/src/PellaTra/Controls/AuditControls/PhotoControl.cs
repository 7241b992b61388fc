/*
 * Lets an auditor attach one photo to an audit item and persists it. Init loads any photo already
 * stored for this item and response. The button opens AuditPhotosActivity, first asking for
 * confirmation when a photo is already held. SetPhotoResponse turns the file name and path extras
 * of a returned Intent into a new record kept in Photo, which Validate checks and Save writes to
 * the database.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using PellaTra.Activities;
using PellaTra.Db;
using PellaTra.Interfaces;
using PellaTra.Logic;
using System;

namespace PellaTra.Controls.AuditControls
{
    public class PhotoControl : AuditControlBase, IAuditControlSave, IAuditControlSetPhotoResponse
    {
        /// <summary>
        /// Intent extra keys read in SetPhotoResponse.
        /// </summary>
        private const string PhotoFileName = "PhotoFileName";
        private const string PhotoFilePath = "PhotoFullPath";

        private Button BtnPhoto;
        /// <summary>
        /// The attached photo; it stays null until Init loads one or SetResponse sets one.
        /// </summary>
        private AuditResponseItemPhoto Photo;

        public PhotoControl(Context context, AuditItem item, AuditResponseItem response)
            : base(context, item, response)
        {
            Inflate(context, Resource.Layout.control_photo, this);

            Init();
        }

        private void Init()
        {
            // Without a stored response there is no response id to look up, so Photo stays null.
            if (Response != null)
                Photo = DbLogic.GetAuditResponseItemPhoto(Item.AuditItemId, Response.AuditResponseUniqueId);

            BtnPhoto = FindViewById<Button>(Resource.Id.btnPhoto);
            BtnPhoto.Click += BtnPhoto_Click;
        }

        private void BtnPhoto_Click(object sender, EventArgs e)
        {
            try
            {
                // Replacing an existing photo needs confirmation; Cancel closes the dialog with
                // nothing changed.
                if (Photo != null)
                {
                    var builder = new AlertDialog.Builder(Context);
                    builder.SetTitle(Resource.String.AttentionText);
                    builder.SetMessage(Resource.String.existing_photo_message);
                    builder.SetPositiveButton(Resource.String.Okay, MakePhoto);
                    builder.SetNegativeButton(Resource.String.cancel, (b, c) => { });
                    builder.Show();
                }
                else
                {
                    MakePhoto();
                }
            }
            catch (System.Exception ex)
            {
                // Logs the failure and rethrows, so the exception still reaches the caller.
                SharedLogic.LogException(AlleriaApplication.Employee, "PhotoControl.btnPhoto_Click", ex);
                throw;
            }
        }

        private void MakePhoto(object sender, DialogClickEventArgs e)
        {
            MakePhoto();
        }

        private void MakePhoto()
        {
            // Context must be a BaseActivity, or this cast throws InvalidCastException.
            var activity = (BaseActivity)Context;

            var intent = new Intent(Context, typeof(AuditPhotosActivity));

            intent.PutExtra("AuditItemId", Item.AuditItemId);

            // Starts the photo screen with request code 0, so the result arrives in the hosting
            // activity's result handler.
            activity.StartActivityForResult(intent, 0);
        }

        public override bool Validate()
        {
            // Passes when the item is optional, when photos are not supported, or when a photo is
            // attached.
            return Item.IsOptional || !SharedLogic.SupportPhotos || (Photo != null);
        }

        public void SetResponse(AuditResponseItemPhoto response)
        {
            Photo = response;
        }

        public override void SetResponse(object response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            if (response is AuditResponseItemPhoto)
            {
                SetResponse((AuditResponseItemPhoto)response);
                return;
            }

            throw new NotSupportedException("Type not supported: " + response.GetType());
        }

        public void Save(Guid responseId)
        {
            DbLogic.CreateAuditResponseItemPhoto(Photo);
        }

        public void SetPhotoResponse(Intent data, Guid responseId)
        {
            // new Guid throws if the file-name extra is missing or is not a GUID string.
            var fileName = new Guid(data.GetStringExtra(PhotoFileName));
            var path = data.GetStringExtra(PhotoFilePath);

            // For items whose id is zero or less nothing is recorded, and any earlier Photo stays.
            if (Item.AuditItemId > 0)
            {
                // Each returned photo gets a fresh id, the current UTC time and IsInSync false,
                // and it replaces the previous Photo.
                SetResponse(new AuditResponseItemPhoto()
                {
                    AuditResponseItemPhotoId = Guid.NewGuid(),
                    AuditItemId = Item.AuditItemId,
                    FullPath = path,
                    Filename = fileName,
                    DateTaken = DateTime.UtcNow,
                    AuditResponseUniqueId = responseId,
                    IsInSync = false
                });
            }
        }
    }
}
