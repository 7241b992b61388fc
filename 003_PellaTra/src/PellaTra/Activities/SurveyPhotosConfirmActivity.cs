/*
 * Previews the photo file named by the Path intent extra and returns the user's choice to the
 * caller as Ok for save or Canceled for discard. A missing or empty path cancels at once, before
 * the buttons are wired.
 */
using System;

using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace PellaTra.Activities
{
	[Activity]
	public class SurveyPhotosConfirmActivity : BaseActivity
	{
		private ImageView ImgPreview;
		private Bitmap Bitmap;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			try
			{
				base.OnCreate(savedInstanceState);
				// Must come before SetContentView, since Android rejects window features requested
				// after content is set.
				RequestWindowFeature(WindowFeatures.NoTitle);
				SetContentView(Resource.Layout.SurveyPhotosConfirm);
				string path = Intent.GetStringExtra("Path");
				if (!string.IsNullOrEmpty(path))
				{
					FindViewById<Button>(Resource.Id.btn_discard).Click += BtnDiscard_Click;
					FindViewById<Button>(Resource.Id.btn_save).Click += BtnSave_Click;
					ImgPreview = FindViewById<ImageView>(Resource.Id.img_preview);

					BitmapFactory.Options options = new BitmapFactory.Options();
					options.InPreferredConfig = Bitmap.Config.Argb8888;
					// Decodes at full size: a 4000x3000 photo at four bytes per pixel takes about
					// 48 MB.
					options.InSampleSize = 1;
					Bitmap = BitmapFactory.DecodeFile(path, options);
					ImgPreview.SetImageBitmap(Bitmap);
				}
				else
				{
					SetResult(Result.Canceled);
					Finish();
				}
			}
			catch (Exception ex)
			{
				PellaTra.Logic.SharedLogic.LogException(AlleriaApplication.Employee, "SurveyPhotosConfirmActivity.OnCreate", ex);
				// Rethrows after logging so the failure still surfaces.
				throw;
			}
		}

		private void BtnDiscard_Click(object sender, EventArgs e)
		{
			SetResult(Result.Canceled);
			Finish();
		}

		private void BtnSave_Click(object sender, EventArgs e)
		{
			SetResult(Result.Ok);
			Finish();
		}
	}
}
