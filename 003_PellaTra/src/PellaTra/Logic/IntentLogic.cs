/*
 * Builds the intents that open the survey photo screens, pick an image from the gallery, or carry
 * a photo path under a custom discard action. The extra names are shared constants so the
 * receiving side can read the same keys.
 */
using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using PellaTra.Activities;
using PellaTra.Helpers;
using Java.IO;
using Java.Lang;
using zalbeRex.Helpers;
using Newtonsoft.Json;
using String = System.String;

namespace PellaTra.Logic
{
    internal static class IntentLogic
    {
        #region GENERAL CONSTANTS

        private const string TYPE_IMAGE = "image/*";

        #endregion

        #region INSTANCE EXTRAS

        /// <summary>
        /// Format string for per-photo extras. The index fills the placeholder, so the first two
        /// photos are stored under "PhotoPath0" and "PhotoPath1".
        /// </summary>
        public const string EXTRA_PHOTO_PATH_WITH_INDEX = "PhotoPath{0}";
        public const string EXTRA_PHOTO_FULL_PATH = "PhotoFullPath";

        #endregion

        #region INSTANCE METHODS

        /// <summary>
        /// Puts each path under its own indexed extra instead of a single list. A receiver has to
        /// read upward from index 0 until a key is missing.
        /// </summary>
        public static Intent CreateSurveyPhotosManageIntent(Context context, JavaList<string> photoPaths)
        {
            var intent = new Intent(context, typeof(SurveyPhotosManageActivity));

            for (var photoNo = 0; photoNo < photoPaths.Count; photoNo++)
            {
                intent.PutExtra(string.Format(EXTRA_PHOTO_PATH_WITH_INDEX, photoNo), photoPaths[photoNo]);
            }

            return intent;
        }

        public static Intent CreateTakeSurveyPhotoIntent(Context context)
        {
            return new Intent(context, typeof(SurveyPhotosActivity));
        }
        public static Intent CreateSelectPhotoIntent()
        {
            // Picks from external image media. Setting the data and type together keeps both the
            // URI and the image MIME filter, which separate setters would override.
            var intent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
            intent.SetDataAndType(MediaStore.Images.Media.ExternalContentUri, TYPE_IMAGE);

            return intent;
        }

        public static Intent CreateDiscardPhotoIntent(string photoFullPath)
        {
            // Carries the photo's full path under EXTRA_PHOTO_FULL_PATH for whatever component
            // handles this action.
            var intent = new Intent("com.lantalor.dorvibex.discardphoto");
            intent.PutExtra(EXTRA_PHOTO_FULL_PATH, photoFullPath);

            return intent;
        }

        #endregion
    }
}
