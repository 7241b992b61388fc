/*
 * Camera screen for survey photos. Each shot is written as a JPEG to a temp file under the app
 * data directory, then rewritten rotated according to its EXIF orientation.
 * SurveyPhotosConfirmActivity is then started for a result. If the confirm screen returns OK, this
 * activity returns the photo path to its caller. If it cancels, the temp file is deleted, the
 * stored name and path are cleared, and the snap button is enabled again.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using PellaTra.Interfaces;
using PellaTra.Logic;
using Java.IO;
using System.IO;
using Android.Runtime;

namespace PellaTra.Activities
{
	[Activity]
	public class SurveyPhotosActivity : BasePhotosActivity
	{
		public override void OnBackPressed()
		{
			try
			{
				// The base handler runs first, then a Canceled result is set before finishing.
				base.OnBackPressed();
				SetResult(Result.Canceled);
				Finish();
			}
			catch (Exception ex)
			{
				PellaTra.Logic.SharedLogic.LogException(AlleriaApplication.Employee, "SurveyPhotosActivity.OnBackPressed", ex);
				throw;
			}
		}

		protected override Android.Hardware.Camera.IPictureCallback GetPictureCallback()
		{
			return new SurveyPhotosPictureCallback(this);
		}

		protected class SurveyPhotosPictureCallback: Java.Lang.Object, Android.Hardware.Camera.IPictureCallback
		{
			readonly Android.App.Activity Parent;
			readonly IPhotoCallback PhotoCallback;

			public SurveyPhotosPictureCallback(IPhotoCallback photoCallback)
			{
				this.PhotoCallback = photoCallback;
				// The callback object must also be an Activity, or this cast throws;
				// GetPictureCallback passes the activity itself.
				this.Parent = (Android.App.Activity) photoCallback;
			}

			public void OnPictureTaken(byte[] data, Android.Hardware.Camera camera)
			{
				SavePicture(data);
			}

			private void SavePicture(byte[] data)
			{
				// Every shot gets a new Guid, which names its file in the surveyphotos/temp
				// folder.
				PhotoCallback.SetPhotoFileName(Guid.NewGuid());
				PhotoCallback.SetPhotoFullPath(Parent.ApplicationInfo.DataDir + Java.IO.File.Separator + "surveyphotos" + Java.IO.File.Separator + "temp" + Java.IO.File.Separator + PhotoCallback.GetPhotoFileName().ToString() + ".jpg");

				Java.IO.File pictureFile = new Java.IO.File(PhotoCallback.GetPhotoFullPath());

				try
				{
					using (var fileOutputStream = new FileOutputStream(pictureFile))
					{
						fileOutputStream.Write(data);
						fileOutputStream.Close();
					}

					// The orientation tag is read from the file just written, with 0 when the tag
					// is absent. The image is then decoded from the original bytes and saved over
					// the same file at quality 100.
					int orientation = new ExifInterface(pictureFile.AbsolutePath).GetAttributeInt(ExifInterface.TagOrientation, 0);

					//Image rotation
					Bitmap bitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
					var rotated = SharedLogic.RotateBitmap(bitmap, orientation);

					using (var bitmapOutputStream = new System.IO.FileStream(pictureFile.AbsolutePath, System.IO.FileMode.Create))
					{
						rotated.Compress(Bitmap.CompressFormat.Jpeg, 100, bitmapOutputStream);
						bitmapOutputStream.Close();
					}

					// Frees the rotated bitmap's pixel memory once it has been written out.
					rotated.Recycle();

					Android.Content.Intent i = new Android.Content.Intent(Parent, typeof(SurveyPhotosConfirmActivity));
					i.PutExtra("Path", pictureFile.AbsolutePath);
					// NoHistory keeps the confirm screen off the back stack.
					i.AddFlags(ActivityFlags.NoHistory);
					Parent.StartActivityForResult(i, 0);
				}
				catch (Exception ex)
				{
					// The toast is posted through RunOnUiThread. The confirm screen still opens,
					// without a Path extra, so the flow does not stay on the camera preview.
					Parent.RunOnUiThread(() => { Android.Widget.Toast.MakeText(Parent, Parent.Resources.GetString(Resource.String.can_not_locate_picture), ToastLength.Long).Show(); });
					
					PellaTra.Logic.SharedLogic.LogException(AlleriaApplication.Employee, "SurveyPhotosActivity.PictureCallback.SavePicture", ex);

					//Instead of sitting on camera preview
					Android.Content.Intent i = new Android.Content.Intent(Parent, typeof(SurveyPhotosConfirmActivity));
					i.AddFlags(ActivityFlags.NoHistory);
					Parent.StartActivityForResult(i, 0);
				}
			}
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			try
			{
				if (resultCode == Result.Ok)
				{
					// Returns this activity's own Intent as the result data, with the saved file
					// path added under PhotoFullPath.
					Intent.PutExtra("PhotoFullPath", GetPhotoFullPath());
					SetResult(Result.Ok, Intent);
					Finish();
				}
				else if (resultCode == Result.Canceled)
				{
					// On cancel the temp file is deleted if it exists, and the name and path are
					// reset so the next shot starts fresh.
					if (!string.IsNullOrEmpty(GetPhotoFullPath()))
					{
						Java.IO.File file = new Java.IO.File(GetPhotoFullPath());
						if (file.Exists())
						{
							file.Delete();
						}
					}
					SetPhotoFileName(Guid.Empty);
					SetPhotoFullPath(null);

					if (BtnSnap != null)
					{
						BtnSnap.Enabled = true;
					}
				}
			}
			catch (Exception ex)
			{
				PellaTra.Logic.SharedLogic.LogException(AlleriaApplication.Employee, "SurveyPhotosActivity.OnActivityResult", ex);
				throw;
			}
		}
	}
}
