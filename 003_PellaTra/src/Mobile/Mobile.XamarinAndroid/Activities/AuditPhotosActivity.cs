/*
 * Takes a photo for one audit item on top of BasePhotosActivity's camera screen. It supplies a
 * picture callback that writes the shot to a temporary JPEG, corrects its rotation, and opens
 * SurveyPhotosConfirmActivity to accept or reject it. The confirm screen's result comes back to
 * OnActivityResult. Accepting returns the file name, full path and audit item id to the caller.
 * Rejecting deletes the temporary file and re-enables the snap button so another shot can be
 * taken.
 */
using Android.App;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Logic;
using PellaTra.ListAdapters;
using Android.Content;
using Android.Content.PM;
using PellaTra.Interfaces;
using Java.IO;
using Android.Hardware;
using System;
using System.IO;
using Android.Graphics;
using Android.Views;

namespace PellaTra.Activities
{
    [Activity]
    public class AuditPhotosActivity : BasePhotosActivity
    {

        /// <summary>
        /// Read from the intent in OnCreate. A missing extra gives 0, which cancels the screen.
        /// </summary>
        private int AuditItemId;

        #region Lifecycle methods
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                AuditItemId = Intent.GetIntExtra("AuditItemId", 0);
                // Ids of 0 or below cancel the activity at once, with a Canceled result.
                if (AuditItemId <= 0)
                {
                    SetResult(Result.Canceled);
                    Finish();
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AuditPhotosActivity.OnCreate", ex);
                throw;
            }
        }
        public override void OnBackPressed()
        {
            try
            {
                base.OnBackPressed();
                // Ensures the caller sees Canceled when the user backs out.
                SetResult(Result.Canceled);
                Finish();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AuditPhotosActivity.OnBackPressed", ex);
                throw;
            }
        }

        #endregion
        protected override Android.Hardware.Camera.IPictureCallback GetPictureCallback() => new AuditPhotosPictureCallback(this);

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                if (resultCode == Result.Ok)
                {
                    // The activity's own intent is reused as the result, carrying the photo's
                    // name, path and item id back to the caller.
                    Intent.PutExtra("PhotoFileName", GetPhotoFileName().ToString());
                    Intent.PutExtra("PhotoFullPath", GetPhotoFullPath());
                    Intent.PutExtra("AuditItemId", AuditItemId);
                    SetResult(Result.Ok, Intent);
                    Finish();
                }
                else if (resultCode == Result.Canceled)
                {
                    // The confirm screen was cancelled: the temporary file is deleted if a path
                    // was set, and the photo state is reset for another shot.
                    if (!string.IsNullOrEmpty(GetPhotoFullPath()))
                    {
                        var photoFile = new Java.IO.File(GetPhotoFullPath());
                        if (photoFile.Exists())
                        {
                            photoFile.Delete();
                        }
                    }
                    this.SetPhotoFileName(Guid.Empty);
                    this.SetPhotoFullPath(null);
                    if (BtnSnap != null)
                        BtnSnap.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AuditPhotosActivity.OnActivityResult", ex);
                throw;
            }
        }

        #region Camera Class

        /// <summary>
        /// The constructor casts the callback object to Activity, so it must be given an Activity
        /// that implements IPhotoCallback; GetPictureCallback passes this activity.
        /// </summary>
        protected class AuditPhotosPictureCallback : Java.Lang.Object, Android.Hardware.Camera.IPictureCallback
        {
            private readonly Activity Parent;
            private readonly IPhotoCallback PhotoCallback;

            public AuditPhotosPictureCallback(IPhotoCallback photoCallback)
            {
                this.PhotoCallback = photoCallback;
                this.Parent = (Activity)this.PhotoCallback;
            }

            public void OnPictureTaken(byte[] data, Android.Hardware.Camera camera)
            {
                SavePicture(data);
            }

            private void SavePicture(byte[] data)
            {
                // A new GUID names each shot, stored under the app data directory as
                // photos/temp/<guid>.jpg.
                PhotoCallback.SetPhotoFileName(Guid.NewGuid());
                PhotoCallback.SetPhotoFullPath(Parent.ApplicationInfo.DataDir + Java.IO.File.Separator + "photos" + Java.IO.File.Separator + "temp" + Java.IO.File.Separator + PhotoCallback.GetPhotoFileName().ToString() + ".jpg");

                Java.IO.File file = new Java.IO.File(PhotoCallback.GetPhotoFullPath());

                try
                {
                    using (FileOutputStream stream = new FileOutputStream(file))
                    {
                        stream.Write(data);
                        stream.Close();
                    }
                    // The raw bytes are written first so the EXIF orientation can be read from the
                    // file. An orientation of 0 is used when the tag is missing.
                    int orientation = new Android.Media.ExifInterface(file.AbsolutePath).GetAttributeInt(Android.Media.ExifInterface.TagOrientation, 0);

                    Bitmap bitmap = SharedLogic.RotateBitmap(BitmapFactory.DecodeByteArray(data, 0, data.Length), orientation);
                    // FileMode.Create overwrites the raw capture with the rotated image, saved as
                    // a JPEG at quality 100.
                    using (FileStream stream = new FileStream(file.AbsolutePath, FileMode.Create))
                    {
                        bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                        stream.Close();

                    }
                    bitmap.Recycle();

                    var intent = new Intent(Parent, typeof(SurveyPhotosConfirmActivity));
                    intent.PutExtra("Path", file.AbsolutePath);
                    // NoHistory keeps the confirm screen out of the back stack once the user
                    // leaves it.
                    intent.AddFlags(ActivityFlags.NoHistory);
                    this.Parent.StartActivityForResult(intent, 0);
                }
                catch (Exception ex)
                {
                    // The toast is posted to the UI thread. The confirm screen is still opened,
                    // without a "Path" extra, so the normal result flow in OnActivityResult
                    // continues.
                    Parent.RunOnUiThread(() =>
                    {
                        Toast.MakeText(Parent, Parent.Resources.GetString(Resource.String.errorphotoinsave), ToastLength.Long).Show();
                        
                    });
                    SharedLogic.LogException(AlleriaApplication.Employee, "AuditPhotosActivity.PictureCallback.SavePicture", ex);
                    var intent = new Intent(Parent, typeof(SurveyPhotosConfirmActivity));
                    intent.AddFlags(ActivityFlags.NoHistory);
                    this.Parent.StartActivityForResult(intent, 0);
                }
            }
        }
        #endregion

    }
}
