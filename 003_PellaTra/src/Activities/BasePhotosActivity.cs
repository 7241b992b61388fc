/*
 * Runs a live camera preview on a SurfaceView and leaves what happens to a captured photo to
 * derived activities. OnResume builds a fresh SurfaceView and opens the camera. Once the surface
 * reports its size, SurfaceChanged picks picture and preview sizes, fills the resolution spinner,
 * sets rotation and JPEG settings, starts the preview and, where supported, begins a repeating
 * autofocus loop. The snap button hands the shot to the picture callback from GetPictureCallback.
 * The Camera and TokenSource fields are shared by every step, and StopCamera cancels the token and
 * releases the camera on pause, destroy, back press and surface loss.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;


using Android.App;
using Android.OS;
using Android.Hardware;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Media;
using Android.Locations;

using Java.IO;
using Java.Lang;

using Stream = System.IO.Stream;
using Camera = Android.Hardware.Camera;

using PellaTra.Tasks;
using PellaTra.Logic;
using PellaTra.Controls;

namespace PellaTra.Activities
{
    using Interfaces;

    /// <summary>
    /// One instance serves as the surface holder callback, the autofocus callback and the
    /// IPhotoCallback holder of the current photo's name and path, so every camera and surface
    /// event lands in this class.
    /// </summary>
    [Activity]
    public abstract class BasePhotosActivity : BaseActivity, ISurfaceHolderCallback, Camera.IAutoFocusCallback, IPhotoCallback
    {
        protected Button BtnSnap;

        /// <summary>
        /// Null whenever no camera is held; StopCamera sets it back to null so other methods can
        /// tell the camera is gone.
        /// </summary>
        private Camera Camera;
        private Camera.IPictureCallback PictureCallback;
        private Camera.IShutterCallback CameraShutterCallback;
        /// <summary>
        /// Replaced each time the camera is opened and cancelled by StopCamera; the autofocus loop
        /// polls it to know when to stop.
        /// </summary>
        private CancellationTokenSource TokenSource;
        private SurfaceView SurfaceView;

        /// <summary>
        /// Name and full path of the current photo, reached only through the get and set methods at
        /// the end of the class; nothing in this class assigns them.
        /// </summary>
        private Guid PhotoFileName;
        private string PhotoFullPath;

        /// <summary>
        /// Derived activities supply the callback that receives the JPEG data from TakePicture; it
        /// is fetched once, in OnCreate.
        /// </summary>
        protected abstract Camera.IPictureCallback GetPictureCallback();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                // Android requires window features to be requested before SetContentView adds the
                // content.
                RequestWindowFeature(WindowFeatures.NoTitle);

                SetContentView(Resource.Layout.Survey);

                BtnSnap = FindViewById<HapticButton>(Resource.Id.BtnSnap);
                BtnSnap.Click += BtnSnap_Click;

                CameraShutterCallback = new ShutterCallback();
                PictureCallback = GetPictureCallback();

                // Runs after the callbacks are set; if photos/temp can't be made it shows a toast
                // and calls Finish, yet OnCreate still returns normally.
                CreatePhotoDirectory();
            }
            catch (System.Exception ex)
            {
                // Every handler in this class logs under its own name and then rethrows, so
                // failures are recorded but not swallowed.
                SharedLogic.LogException(AlleriaApplication.Employee, "BasePhotosActivity.OnCreate", ex);
                throw; 
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                ViewGroup topLayout = FindViewById<PhotoCameraLayout>(Resource.Id.CameraLayout);

                // Create SurfaceView in OnResume and add it to camera layout
                SurfaceView = new SurfaceView(this)
                {
                    LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                };

                // Clearing the layout first means each resume shows exactly one SurfaceView
                // instead of stacking one per resume.
                topLayout.RemoveAllViews();
                topLayout.AddView(SurfaceView);

                // StartCamera relies on SurfaceView already being set, because it registers this
                // activity on the new surface's holder.
                StartCamera();
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BasePhotosActivity.OnResume", ex);
                throw; 
            }
        }

        protected override void OnPause()
        {
            try
            {
                // The camera is released before the base pause so the device isn't held while the
                // activity is in the background; OnResume opens it again.
                StopCamera();

                base.OnPause();
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BasePhotosActivity.OnPause", ex);
                throw; 
            }
        }

        protected override void OnDestroy()
        {
            try
            {
                // With Camera already null after OnPause, this second StopCamera only cancels the
                // token again.
                StopCamera();

                base.OnDestroy();
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BasePhotosActivity.OnDestroy", ex);
                throw; 
            }
        }

        public override void OnBackPressed()
        {
            try
            {
                // The base call starts finishing the activity; StopCamera then releases the camera
                // at once rather than waiting for OnPause.
                base.OnBackPressed();

                StopCamera();
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BasePhotosActivity.OnBackPressed", ex);
                throw; 
            }
        }

        private void BtnSnap_Click(object sender, EventArgs e)
        {
            ((Button)sender).Enabled = false;
            // Null for the raw callback asks for no uncompressed data; the JPEG goes to
            // PictureCallback from the derived class.
            Camera.TakePicture(CameraShutterCallback, null, PictureCallback);
        }

        protected void StartCamera()
        {
            try
            {
                // Any earlier handle is released first so only one camera handle is held.
                if (Camera != null)
                    Camera.Release();

                // A new token source per open means a cancel from an earlier StopCamera can't stop
                // the new autofocus loop.
                TokenSource = new CancellationTokenSource();

                Camera = Camera.Open();

                PhotoCameraLayout photoCameraLayout = FindViewById<PhotoCameraLayout>(Resource.Id.CameraLayout);
                photoCameraLayout.SetSupportedSizes(Camera.GetParameters().SupportedPreviewSizes);

                SurfaceView.Visibility = ViewStates.Visible;
                // Removing before adding keeps this activity registered only once, even when
                // StartCamera runs again on the same holder.
                SurfaceView.Holder.RemoveCallback(this);
                SurfaceView.Holder.AddCallback(this);
                SurfaceView.Holder.SetType(SurfaceType.PushBuffers);
                // Keeps the display awake while the preview surface is shown.
                SurfaceView.Holder.SetKeepScreenOn(true);
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BasePhotosActivity.StartCamera", ex);
                throw; 
            }
        }

        private void StopCamera()
        {
            try
            {
                // Cancelling ends the OnAutoFocus wait within one 200 ms step and stops AutoFocus
                // from starting another cycle.
                if (TokenSource != null)
                    TokenSource.Cancel();

                if (Camera != null)
                {
                    // The preview callback is cleared and the preview stopped before Release;
                    // nulling Camera lets other methods see the camera as gone.
                    Camera.SetPreviewCallback(null);
                    Camera.StopPreview();
                    Camera.Release();
                    Camera = null;
                }
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BasePhotosActivity.StopCamera", ex);
                throw; 
            }
        }

        private void AutoFocus()
        {
            try
            {
                // Both checks matter because the camera may be released, or the token cancelled,
                // between the end of the wait in OnAutoFocus and this call on the UI thread.
                if (Camera != null)
                    if (!TokenSource.IsCancellationRequested)
                        Camera.AutoFocus(this);
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BasePhotosActivity.AutoFocus", ex);
                throw; 
            }
        }

        /// <summary>
        /// Applies a resolution picked in the spinner that SurfaceChanged fills. Items read
        /// WIDTHxHEIGHT, so Split('x') gives width then height; for "1280x720" the picture size
        /// becomes 1280 by 720.
        /// </summary>
        private void SpnRes_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                if (Camera == null)
                    return;

                // The preview is stopped while parameters change and restarted at the end, even if
                // the sender is not a Spinner.
                Camera.StopPreview();

                Spinner spinner = sender as Spinner;

                if (spinner != null)
                {
                    string[] resolutions = spinner.SelectedItem.ToString().Split('x');

                    Camera.Parameters parameters = Camera.GetParameters();
                    parameters.SetPictureSize(System.Convert.ToInt32(resolutions[0]),
                        System.Convert.ToInt32(resolutions[1]));

                    // Picks the widest preview no wider than the chosen picture. With preview
                    // widths 1920, 1280 and 640 and a choice of 1280, index 1 wins; if none is
                    // narrow enough, index 0 is used.
                    int largestWidth = Int32.MinValue, maxWidthPosition = 0;

                    for (int i = 0; i < parameters.SupportedPreviewSizes.Count; i++)
                    {
                        if (parameters.SupportedPreviewSizes[i].Width <= System.Convert.ToInt32(resolutions[0]) 
                            && parameters.SupportedPreviewSizes[i].Width > largestWidth)
                        {
                            maxWidthPosition = i;
                            largestWidth = parameters.SupportedPreviewSizes[i].Width;
                        }
                    }

                    parameters.SetPreviewSize(parameters.SupportedPreviewSizes[maxWidthPosition].Width, 
                        parameters.SupportedPreviewSizes[maxWidthPosition].Height);

                    Camera.SetParameters(parameters);
                }

                Camera.StartPreview();
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BasePhotosActivity.SpnRes_ItemSelected", ex);
                throw; 
            }
        }

        /// <summary>
        /// Makes photos and photos/temp under the app data directory, after the surveyphotos
        /// folders. Mkdir creates one level only, so each parent is made and checked before its
        /// child. It returns only when photos/temp exists; otherwise it shows the storage error
        /// toast and finishes the activity.
        /// </summary>
        private void CreatePhotoDirectory()
        {
            CreateSurveyPhotosDirectory();

            Java.IO.File appDir = new Java.IO.File(ApplicationInfo.DataDir);
            
            if (appDir.Exists())
            {
                Java.IO.File photosDir = new Java.IO.File(ApplicationInfo.DataDir + Java.IO.File.Separator + "photos");

                if (!photosDir.Exists())
                    photosDir.Mkdir();

                if (photosDir.Exists())
                {
                    Java.IO.File tempDir = new Java.IO.File(ApplicationInfo.DataDir + Java.IO.File.Separator + "photos" + Java.IO.File.Separator + "temp");

                    if (!tempDir.Exists())
                        tempDir.Mkdir();

                    if (tempDir.Exists()) return;
                }
            }

            Toast.MakeText(this, GetString(Resource.String.StorageErr), ToastLength.Long).Show();
            Finish();
        }

        /// <summary>
        /// Builds surveyphotos and surveyphotos/temp the same way, but a failure here is not
        /// reported and does not finish the activity.
        /// </summary>
        private void CreateSurveyPhotosDirectory()
        {
            Java.IO.File appDir = new Java.IO.File(ApplicationInfo.DataDir);

            if (appDir.Exists())
            {
                Java.IO.File surveyPhotosDir = new Java.IO.File(ApplicationInfo.DataDir + Java.IO.File.Separator + "surveyphotos");

                if (!surveyPhotosDir.Exists())
                    surveyPhotosDir.Mkdir();

                if (surveyPhotosDir.Exists())
                {
                    Java.IO.File tempDir = new Java.IO.File(ApplicationInfo.DataDir + Java.IO.File.Separator + "surveyphotos" + Java.IO.File.Separator + "temp");

                    if (!tempDir.Exists())
                        tempDir.Mkdir();

                    tempDir.Exists();
                }
            }
        }

        /// <summary>
        /// Every autofocus result, success or not, starts the next cycle: a background task waits,
        /// then calls AutoFocus on the UI thread, which calls Camera.AutoFocus and leads back here.
        /// The loop lasts until the token is cancelled or the camera is gone.
        /// </summary>
        public void OnAutoFocus(bool success, Camera camera)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (TokenSource == null) return;

                        // Sleeps in 200 ms steps up to 2000 ms, ten steps, checking cancellation
                        // before each, so StopCamera ends the wait within about 200 ms. The field
                        // is read on every check, so a source replaced by a later open is the one
                        // tested.
                        for (int i = 0; !TokenSource.IsCancellationRequested && i < 2000; i += 200)
                        {
                            System.Threading.Thread.Sleep(200);
                        }

                        // AutoFocus runs on the UI thread and repeats the null and cancellation
                        // checks, so a wait that ended by cancellation stops the loop there.
                        RunOnUiThread(AutoFocus);
                    }
                    catch (System.Exception ex)
                    {
                        SharedLogic.LogException(AlleriaApplication.Employee, "BasePhotosActivity.OnAutoFocus:AsyncTask", ex);
                        throw;
                    }
                });
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BasePhotosActivity.OnAutoFocus", ex);
                throw; 
            }
        }

        /// <summary>
        /// Runs when the new surface is ready: it releases the camera opened by StartCamera and
        /// opens it again with a fresh token source. If that fails, StopCamera clears what is held
        /// before the error is rethrown.
        /// </summary>
        public void SurfaceCreated(ISurfaceHolder holder)
        {
            try
            {
                if (Camera != null)
                    Camera.Release();

                TokenSource = new CancellationTokenSource();

                Camera = Camera.Open();
            }
            catch (System.Exception ex)
            {
                StopCamera();
                SharedLogic.LogException(AlleriaApplication.Employee, "BasePhotosActivity.SurfaceCreated", ex);
                throw; 
            }
        }

        /// <summary>
        /// Does all camera setup once the surface has a size, and again each time the size changes.
        /// </summary>
        public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height)
        {
            try
            {
                if (Camera == null)
                    return;

                // Any error from StopPreview is ignored so setup carries on.
                try
                {
                    Camera.StopPreview();
                }
                catch { }

                Camera.Parameters parameters = Camera.GetParameters();

                List<string> resolutions = new List<string>();

                // Collects each picture size whose width is at most
                // zalbeRex.Constants.MAX_PHOTO_LARGEST_SIDE as a WIDTHxHEIGHT spinner item and
                // picks the widest as the default. If none qualifies, the list is empty, index 0
                // is used and largestWidth stays Int32.MinValue.
                int largestWidth = Int32.MinValue, maxWidthPosition = 0;

                for (int i = 0; i < parameters.SupportedPictureSizes.Count; i++)
                {
                    if (parameters.SupportedPictureSizes[i].Width <= zalbeRex.Constants.MAX_PHOTO_LARGEST_SIDE)
                    {
                        resolutions.Add(parameters.SupportedPictureSizes[i].Width.ToString() + "x" + parameters.SupportedPictureSizes[i].Height.ToString());

                        if (parameters.SupportedPictureSizes[i].Width > largestWidth)
                        {
                            maxWidthPosition = i;
                            largestWidth = parameters.SupportedPictureSizes[i].Width;
                        }
                    }
                }

                parameters.SetPictureSize(parameters.SupportedPictureSizes[maxWidthPosition].Width,
                    parameters.SupportedPictureSizes[maxWidthPosition].Height);

                // The preview gets the widest size no wider than the chosen picture, as in
                // SpnRes_ItemSelected; with no such size, index 0 is used.
                int largestPreviewWidth = Int32.MinValue, maxPreviewWidthPosition = 0;

                for (int i = 0; i < parameters.SupportedPreviewSizes.Count; i++)
                {
                    if (parameters.SupportedPreviewSizes[i].Width <= largestWidth
                        && parameters.SupportedPreviewSizes[i].Width > largestPreviewWidth)
                    {
                        maxPreviewWidthPosition = i;
                        largestPreviewWidth = parameters.SupportedPreviewSizes[i].Width;
                    }
                }

                parameters.SetPreviewSize(parameters.SupportedPreviewSizes[maxPreviewWidthPosition].Width,
                    parameters.SupportedPreviewSizes[maxPreviewWidthPosition].Height);

                Spinner spnPhotoResolution = FindViewById<Spinner>(Resource.Id.spnPhotoResolution);

                if (spnPhotoResolution != null)
                {
                    ArrayAdapter<string> resAdapter = new ArrayAdapter<string>(this,
                        Android.Resource.Layout.SimpleSpinnerItem, resolutions);

                    resAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                    spnPhotoResolution.Adapter = resAdapter;
                    spnPhotoResolution.SetSelection(resAdapter.GetPosition(parameters.SupportedPictureSizes[maxWidthPosition].Width.ToString() + "x" + parameters.SupportedPictureSizes[maxWidthPosition].Height.ToString()));
                    // Removing before adding keeps a single subscription, as SurfaceChanged can
                    // run more than once.
                    spnPhotoResolution.ItemSelected -= SpnRes_ItemSelected;
                    spnPhotoResolution.ItemSelected += SpnRes_ItemSelected;
                }

                // Only the natural and 270-degree display rotations change the picture and preview
                // rotation, to 90 and 180; other rotations keep the camera's current values.
                switch (WindowManager.DefaultDisplay.Rotation)
                {
                    case SurfaceOrientation.Rotation0:
                        parameters.SetRotation(90);
                        Camera.SetDisplayOrientation(90);
                        break;

                    case SurfaceOrientation.Rotation270:
                        parameters.SetRotation(180);
                        Camera.SetDisplayOrientation(180);
                        break;
                }

                parameters.PictureFormat = ImageFormatType.Jpeg;

                // Pictures are JPEG at quality 80 of 100.
                parameters.JpegQuality = 80;
                // The surface is attached and the parameters applied before StartPreview, which
                // draws onto that surface with those settings.
                Camera.SetPreviewDisplay(SurfaceView.Holder);
                Camera.SetParameters(parameters);
                Camera.StartPreview();

                // The autofocus loop starts only on devices that report the autofocus feature.
                if (PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureCameraAutofocus))
                    AutoFocus();
            }
            catch (System.Exception ex)
            {
                // On any setup failure the camera is released before the error is logged and
                // rethrown.
                StopCamera();
                SharedLogic.LogException(AlleriaApplication.Employee, "BasePhotosActivity.SurfaceChanged", ex);
                throw; 
            }
        }

        /// <summary>
        /// Losing the surface stops the preview and releases the camera; the next SurfaceCreated
        /// opens it again.
        /// </summary>
        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            StopCamera();
        }

        /// <summary>
        /// Passed to TakePicture as the shutter callback; it does nothing when the shutter fires.
        /// </summary>
        private class ShutterCallback : Java.Lang.Object, Camera.IShutterCallback
        {
            public void OnShutter()
            {

            }
        }

        /// <summary>
        /// These four methods only store and return the current photo's path and GUID name for
        /// IPhotoCallback users.
        /// </summary>
        public string GetPhotoFullPath()
        {
            return PhotoFullPath;
        }

        public void SetPhotoFullPath(string photoFullPath)
        {
            PhotoFullPath = photoFullPath;
        }

        public Guid GetPhotoFileName()
        {
            return PhotoFileName;
        }

        public void SetPhotoFileName(Guid photoFileName)
        {
            PhotoFileName = photoFileName;
        }
    }
}
