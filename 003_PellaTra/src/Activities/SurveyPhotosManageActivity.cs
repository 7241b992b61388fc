/*
 * Lets the user review a fixed number of survey photo slots, add photos from the camera or from
 * storage, and discard photos, and it returns the final list only when Done is pressed. Incoming
 * paths arrive as numbered PhotoPath extras and are padded with empty strings up to
 * PhotoLogic.MAX_SURVEY_PHOTOS. SurveyPhotosManageAdapter shows them. A new photo fills the first
 * empty slot and is tracked in AddedPaths. A discard request arrives as a broadcast while the
 * screen is started, and once the user confirms it, an added file is deleted at once and a
 * pre-existing file is queued in DeletePaths. Done deletes the queued files and returns the filled
 * slots, while Cancel or Back deletes only the files added in this session.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Widget;
using PellaTra.ListAdapters;
using PellaTra.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PellaTra.Activities
{
    [Activity]
    public class SurveyPhotosManageActivity : BaseActivity
    {
        /// <summary>
        /// Slot list bound to the adapter: filled paths come first, then empty strings, and it is
        /// padded so its length reaches at least MAX_SURVEY_PHOTOS.
        /// </summary>
        private JavaList<string> PhotoPaths = new JavaList<string>();
        /// <summary>
        /// Paths that existed before this screen opened and were then discarded; their files are
        /// deleted only when Done is pressed, so Cancel keeps them.
        /// </summary>
        private JavaList<string> DeletePaths = new JavaList<string>();
        /// <summary>
        /// Files created in this session, either from the camera or copied from storage; they are
        /// deleted on Cancel or Back, or at once when discarded.
        /// </summary>
        private JavaList<string> AddedPaths = new JavaList<string>();

        private AlleriaBroadcastReceiver DiscardReceiver;
        private SurveyPhotosManageAdapter ListAdapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                SetContentView(Resource.Layout.SurveyPhotosManageLayout);

                // Must run before the adapter is built below, because the adapter is handed this
                // same list.
                LoadPhotoPaths();

                var txtDesc = FindViewById<TextView>(Resource.Id.txtSurveyPhotosHeader);
                // The header text resource is a format string, and its placeholder receives the
                // slot limit.
                txtDesc.Text = string.Format(txtDesc.Text, PhotoLogic.MAX_SURVEY_PHOTOS);

                FindViewById<Button>(Resource.Id.btnSurveyPhotosCancel).Click += BtnCancel_Click;
                FindViewById<Button>(Resource.Id.btnSurveyPhotosDone).Click += BtnFinish_Click;

                var list = FindViewById<ListView>(Resource.Id.lvSurveyPhotos);
                ListAdapter = new SurveyPhotosManageAdapter(this, PhotoPaths);
                list.Adapter = ListAdapter;

                // Only created here; OnStart registers it and OnStop unregisters it, so discard
                // requests are handled only between those two callbacks.
                DiscardReceiver = new AlleriaBroadcastReceiver();
                DiscardReceiver.Receive += DiscardReceiver_Receive;
            }
            catch (Exception ex)
            {
                // Logs the failure with the class and method name and then rethrows, so the error
                // still propagates; the other handlers in this class follow the same pattern.
                SharedLogic.LogException(AlleriaApplication.Employee, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
        }

        protected override void OnStart()
        {
            try
            {
                base.OnStart();
                // NotExported limits delivery to broadcasts sent from within this app.
                RegisterReceiver(DiscardReceiver, new IntentFilter("com.lantalor.dorvibex.discardphoto"), ReceiverFlags.NotExported);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                UnregisterReceiver(DiscardReceiver);
                base.OnStop();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                // Any other result, such as backing out of the camera or the picker, leaves the
                // slots unchanged.
                if (resultCode == Result.Ok)
                {
                    string newPhotoFullPath;

                    switch (requestCode)
                    {
                        case (int)DataCache.SharedPreferences.RequestCodes.TakeSurveyPhoto:
                            //from camera
                            newPhotoFullPath = data.GetStringExtra("PhotoFullPath");
                            break;
                        case (int)DataCache.SharedPreferences.RequestCodes.SelectPhoto:
                            //from storage
                            PhotoLogic.CopyPhotoToTemp(this, data.Data, out newPhotoFullPath);
                            break;
                        default:
                            newPhotoFullPath = string.Empty;
                            break;
                    }

                    if (string.IsNullOrWhiteSpace(newPhotoFullPath))
                    {
                        return;
                    }

                    // Recorded before the slot is filled so that Cancel and Back can delete it
                    // again.
                    AddedPaths.Add(newPhotoFullPath);

                    // The new photo takes the first empty slot; with 3 of 5 slots filled, index is
                    // 3.
                    var index = PhotoPaths.IndexOf(string.Empty);
                    PhotoPaths[index] = newPhotoFullPath;
                    ListAdapter.NotifyDataSetChanged();
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
        }

        public override void OnBackPressed()
        {
            // Back performs the same cleanup as Cancel but leaves the result to the base Back
            // handling.
            HandleCancel();

            base.OnBackPressed();
        }

        private void LoadPhotoPaths()
        {
            try
            {
                if (Intent.Extras != null)
                {
                    var i = 0;
                    // Reads PhotoPath0, PhotoPath1 and so on up to the first missing index, so the
                    // numbering must be contiguous; BtnFinish_Click writes the same keys.
                    while (Intent.HasExtra($"PhotoPath{i}"))
                    {
                        PhotoPaths.Add(Intent.GetStringExtra($"PhotoPath{i}"));
                        i++;
                    }
                }

                // With 2 incoming paths and a limit of 5, this adds 3 empty strings; nothing is
                // added if the count already reaches the limit.
                for (var i = PhotoPaths.Count; i < PhotoLogic.MAX_SURVEY_PHOTOS; i++)
                {
                    PhotoPaths.Add(string.Empty);
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            HandleCancel();

            SetResult(Result.Canceled);
            Finish();
        }

        private void BtnFinish_Click(object sender, EventArgs e)
        {
            try
            {
                // Pre-existing photos that were discarded are deleted only now, when the user
                // commits.
                foreach (var path in DeletePaths)
                {
                    SharedLogic.DeletePhoto(path);
                }

                var returnIntent = new Intent();
                // Writes the filled slots back under contiguous PhotoPath keys; stopping at the
                // first empty slot relies on empty slots always being kept at the end.
                for (var i = 0; i < PhotoPaths.Count; i++)
                {
                    var thisPath = PhotoPaths[i];
                    if (string.IsNullOrWhiteSpace(thisPath))
                    {
                        break;
                    }
                    returnIntent.PutExtra($"PhotoPath{i}", thisPath);
                }

                SetResult(Result.Ok, returnIntent);
                Finish();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
        }

        private void HandleCancel()
        {
            try
            {
                // Only files created in this session are removed, so the caller's original photos
                // survive a cancel.
                foreach (var path in AddedPaths)
                {
                    SharedLogic.DeletePhoto(path);
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
        }

        private void DiscardReceiver_Receive(Context context, Intent data)
        {
            try
            {
                // This is the same action string as the filter registered in OnStart.
                if (data.Action == "com.lantalor.dorvibex.discardphoto")
                {
                    var photoFullPath = data.GetStringExtra("PhotoFullPath");

                    if (string.IsNullOrWhiteSpace(photoFullPath))
                    {
                        return;
                    }

                    // Nothing changes until the user confirms; the No button does nothing.
                    var alert = new AlertDialog.Builder(this);
                    alert.SetTitle(Resource.String.discard_photo);
                    alert.SetMessage(Resource.String.body_discard_photo);

                    alert.SetNegativeButton(Resource.String.no, (senderAlert, args) => { });
                    alert.SetPositiveButton(Resource.String.yes, (senderAlert, args) =>
                    {
                        // A photo added in this session is deleted immediately and dropped from
                        // AddedPaths so Cancel won't delete it again; an original photo is only
                        // queued so Cancel can still keep it.
                        if (AddedPaths.Contains(photoFullPath))
                        {
                            SharedLogic.DeletePhoto(photoFullPath);
                            AddedPaths.Remove(photoFullPath);
                        }
                        else
                        {
                            DeletePaths.Add(photoFullPath);
                        }

                        // Removing the path and appending an empty string keeps the slot count
                        // unchanged.
                        PhotoPaths.Remove(photoFullPath);
                        PhotoPaths.Add(string.Empty);

                        //keep list in order by moving empty strings to the end
                        PhotoPaths = new JavaList<string>(PhotoPaths.OrderBy(x => x.Equals(string.Empty)));

                        // OrderBy is stable, so filled paths keep their relative order and empty
                        // strings (key true) follow them: discarding b from [a, b, c, "", ""]
                        // gives [a, c, "", "", ""]. Because this is a new list instance, the
                        // adapter must be pointed at it before it is notified.
                        ListAdapter.Objects = PhotoPaths;
                        ListAdapter.NotifyDataSetChanged();
                    });

                    alert.Show();
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
        }
    }
}
