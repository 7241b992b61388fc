/*
 * Manages survey photo files under the app's data directory in a surveyphotos/temp folder. The
 * folder is created on demand, and a picked image is copied into it as a new GUID-named JPEG,
 * downscaled first when it is too large. DeleteOrphanedPhotos later removes any file in that
 * folder that no unsynced response photo still refers to.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using PellaTra.Helpers;
using Java.IO;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using zalbeRex.Helpers;
using Android.Media;
using Exception = System.Exception;
using File = Java.IO.File;
using Stream = System.IO.Stream;
using String = System.String;


namespace PellaTra.Logic
{
    internal static class PhotoLogic
    {
        /// <summary>
        /// Upper limit on photos per survey item.
        /// </summary>
        public const int MAX_SURVEY_PHOTOS = 3;

        /// <summary>
        /// Creates surveyphotos and then its temp subfolder, one level at a time. It returns true
        /// only when the temp folder exists afterwards, and false when the data directory itself is
        /// absent.
        /// </summary>
        public static bool CreatePhotosDirectory(Context context)
        {
            // Make sure that the data directory path exists if so we can 
            // create the photo directory path
            var dirData = new File(context.ApplicationInfo.DataDir);
            if (dirData.Exists())
            {
                // Make sure the photo directory exists and don't worry if it already does
                // This is the first part of our photo directory
                var dirPhotos = new File(context.ApplicationInfo.DataDir + File.Separator + "surveyphotos");
                if (!dirPhotos.Exists())
                {
                    dirPhotos.Mkdir();
                }

                if (dirPhotos.Exists())
                {
                    // Make sure that this is the temp directory exists and don't worry if it already does
                    // This is the second part of our photo directory
                    var dirTemp = new File(context.ApplicationInfo.DataDir + File.Separator + "surveyphotos" + File.Separator + "temp");
                    if (!dirTemp.Exists())
                    {
                        dirTemp.Mkdir();
                    }

                    // If we now have our directory and allowed permissions we can now save photos to it
                    if (dirTemp.Exists())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the temp folder path with a trailing separator, so file names can be appended
        /// directly.
        /// </summary>
        public static string GetPhotosDirectoryPath(Context context)
        {
            return context.ApplicationInfo.DataDir + File.Separator + "surveyphotos" + File.Separator + "temp" + File.Separator;
        }

        /// <summary>
        /// A fresh GUID per call keeps every copied photo under a unique name.
        /// </summary>
        private static string GetNewPhotoPath(Context context)
        {
            return GetPhotosDirectoryPath(context) + Guid.NewGuid().ToString() + ".jpg";
        }

        /// <summary>
        /// Decodes the image twice. The first pass reads only its dimensions, and a full decode
        /// follows only when scaling is needed.
        /// </summary>
        public static void CopyPhotoToTemp(Context context, Android.Net.Uri photoUri, out string filePath)
        {
            var readSrcDimOptions = new BitmapFactory.Options();
            // Bounds-only decoding fills OutWidth and OutHeight without allocating pixels, so
            // oversized images are not loaded into memory just to be measured.
            readSrcDimOptions.InJustDecodeBounds = true;

            using var boundsStream = context.ContentResolver.OpenInputStream(photoUri);
            BitmapFactory.DecodeStream(boundsStream, null, readSrcDimOptions);

            byte[] bitmapData;

            // The helper decides, from the largest allowed side and the source size, whether to
            // scale and to what width and height.
            if (PhotoHelper.DoesPhotoRequireScaling(zalbeRex.Constants.MAX_PHOTO_LARGEST_SIDE, readSrcDimOptions.OutWidth, readSrcDimOptions.OutHeight, out var scaledWidth,
                out var scaledHeight))
            {
                // A second stream is opened because the first one has already been read through.
                using var sourceStream = context.ContentResolver.OpenInputStream(photoUri);
                var sourceBitmap = BitmapFactory.DecodeStream(sourceStream);
                var scaledBitmap = Android.Graphics.Bitmap.CreateScaledBitmap(sourceBitmap, scaledWidth, scaledHeight, false);
                using (var memStream = new MemoryStream())
                {
                    // Re-encodes the scaled image as JPEG at quality 90, so the saved file is
                    // always JPEG in this branch.
                    scaledBitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, memStream);
                    bitmapData = memStream.ToArray();
                }

                // Both bitmaps are recycled and disposed to free native pixel memory straight
                // away.
                sourceBitmap.Recycle();
                sourceBitmap.Dispose();

                scaledBitmap.Recycle();
                scaledBitmap.Dispose();
            }
            else
            {
                // Images small enough are copied byte for byte, keeping their original encoding
                // despite the .jpg name.
                bitmapData = GetByteArrayFromUri(context, photoUri);
            }

            filePath = GetNewPhotoPath(context);

            using (var destFile = new File(filePath))
            {
                // Creates the empty file first, then writes the whole buffer to it in one call.
                destFile.CreateNewFile();

                using (OutputStream outputStream = new FileOutputStream(destFile))
                {
                    outputStream.Write(bitmapData);
                    outputStream.Close();
                }
            }
        }

        /// <summary>
        /// Reads the whole content stream into memory and returns it as a byte array.
        /// </summary>
        public static byte[] GetByteArrayFromUri(Context context, Android.Net.Uri uri)
        {
            using (var input = context.ContentResolver.OpenInputStream(uri))
            using (var memory = new MemoryStream())
            {
                input.CopyTo(memory);
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Keeps a file only when some unsynced photo's full path ends with that file's name. Any
        /// error is logged and swallowed, so cleanup never stops the caller.
        /// </summary>
        public static void DeleteOrphanedPhotos(Context context)
        {
            try
            {
                var unsentItems = DbLogic.GetUnsyncedSurveyItemResponsePhotos();

                // Get the files in the "temp" directory
                var photosDirectory = new File(GetPhotosDirectoryPath(context));
                if (photosDirectory.Exists())
                {
                    // Lists the files present in the temp folder so each can be checked against
                    // the unsynced photos.
                    var photosDownloaded = photosDirectory.ListFiles();
                    foreach (var existingPhoto in photosDownloaded)
                    {
                        // Check if file matches one stored against survey
                        var doesPhotoExist = unsentItems.Any(x => x.FullPath.EndsWith(existingPhoto.Name));

                        // If not delete the file
                        if (!doesPhotoExist)
                        {
                            // Deletes a file that no unsynced photo still refers to.
                            existingPhoto.Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs without an employee context.
                SharedLogic.LogException(null, "PhotoLogic.DeleteOrphanedPhotos", ex);
            }
        }
    }
}
