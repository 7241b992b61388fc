/*
 * Lists survey photo slots, each an image file path where a blank path means no photo yet, and
 * lets the user take, pick or discard a photo for each row. GetView reuses a cached view holder
 * and uses the discard button's tag to remember which path the row shows. It reloads the thumbnail
 * and rewires the buttons only when that path changes. Take and select start activities for a
 * result on the hosting activity, while discard sends a broadcast built from the stored path; no
 * handler edits Objects.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using PellaTra.Logic;
using PellaTra.ViewHolders;
using Android.Content;
using Java.Lang;
using Android.Graphics;
using Android.Graphics.Drawables;
using String = System.String;
using Object = Java.Lang.Object;
using Android.Runtime;

namespace PellaTra.ListAdapters
{
    class SurveyPhotosManageAdapter : BaseAdapter
    {
	    readonly Activity Activity;
	    /// <summary>
	    /// Loaded once and compared by reference, so the shared placeholder can be told apart from
	    /// decoded thumbnails and is not recycled.
	    /// </summary>
	    readonly Drawable NoPhotoDrawable;

        public JavaList<System.String> Objects { get; set; }

        public SurveyPhotosManageAdapter(Activity activity, JavaList<System.String> objects)
        {
            Activity = activity;
            Objects = objects;

            NoPhotoDrawable = Activity.Resources.GetDrawable(Resource.Drawable.no_pic);
        }


        public override int Count => Objects.Count;

        public override Object GetItem(int position)
        {
            return Objects[position].ToJavaObject();
        }

        public override long GetItemId(int position)
        {
            // Paths carry no id, so the position serves as the row id.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            SurveyPhotosManageViewHolder holder = null;

            var view = (RelativeLayout)(convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.manage_photos_list_item, parent, false));

            // A new row gets a holder kept in the view's tag; recycled rows reuse it and skip the
            // view lookups.
            if (convertView == null)
            {
                holder = new SurveyPhotosManageViewHolder
                {
                    ImgVwThumbnail = view.FindViewById<ImageView>(Resource.Id.manage_photos_thumbnail),
                    BtnDiscardPhoto = view.FindViewById<Button>(Resource.Id.btnPhotoDelete ),
                    BtnSelectPhoto = view.FindViewById<Button>(Resource.Id.btnPhotoSelect ),
                    BtnTakePhoto   = view.FindViewById<Button>(Resource.Id.btnPhotoTake   ),

                    TxtInfo       = view.FindViewById<TextView>(Resource.Id.manage_photos_info)
                };

                view.Tag = holder;
            }
            else
                holder = (SurveyPhotosManageViewHolder)view.Tag;

            var filePath = Objects[position];

            // When the row last showed a different decoded photo, that bitmap is recycled before
            // being replaced. If the path is unchanged, the bitmap stays in use. Any image other
            // than the placeholder is set through SetImageBitmap, which wraps it in a
            // BitmapDrawable.
            if (holder.ImgVwThumbnail.Drawable != null && holder.ImgVwThumbnail.Drawable != NoPhotoDrawable &&
                holder.BtnDiscardPhoto.Tag != null && !holder.BtnDiscardPhoto.Tag.ToString().Equals(filePath))
                // Recycle the old bitmap
                ((BitmapDrawable) holder.ImgVwThumbnail.Drawable).Bitmap.Recycle();

            if (!System.String.IsNullOrWhiteSpace(filePath))
            {
                // When the path matches the one from the last bind, the row is already correct, so
                // decoding and rewiring are skipped.
                if (holder.BtnDiscardPhoto.Tag == null || !holder.BtnDiscardPhoto.Tag.ToString().Equals(filePath))
                {
                    holder.ImgVwThumbnail.SetImageDrawable(null);

                    // DecodeFile returns null when the file cannot be decoded, which leaves the
                    // thumbnail empty.
                    holder.ImgVwThumbnail.SetImageBitmap(BitmapFactory.DecodeFile(filePath));

                    // A row with a photo can only be discarded; take and select stay disabled
                    // until the slot is empty again.
                    holder.BtnTakePhoto.Enabled = false;
                    holder.BtnSelectPhoto.Enabled = false;
                    holder.BtnDiscardPhoto.Enabled = true;

                    // Handlers are removed before one is added, so a recycled row keeps only the
                    // handlers of its current state and none fires twice.
                    holder.BtnTakePhoto.Click -= BtnTakePhoto_Click;
                    holder.BtnSelectPhoto.Click -= BtnSelectPhoto_Click;
                    holder.BtnDiscardPhoto.Click -= BtnDiscardPhoto_Click;
                    holder.BtnDiscardPhoto.Click += BtnDiscardPhoto_Click;

                    // The shown path is stored for the next bind's comparison and for the discard
                    // handler.
                    holder.BtnDiscardPhoto.Tag = filePath;

                    holder.TxtInfo.Text = "Photo selected";
                }
            }
            else
            if (holder.BtnDiscardPhoto.Tag == null || !holder.BtnDiscardPhoto.Tag.ToString().Equals(filePath))
            {
                // A blank path on a row that was not already a placeholder shows the no-photo
                // image and allows only take or select.
                holder.ImgVwThumbnail.SetImageDrawable(null);
                holder.ImgVwThumbnail.SetImageDrawable(NoPhotoDrawable);

                holder.BtnTakePhoto.Enabled = true;
                holder.BtnSelectPhoto.Enabled = true;
                holder.BtnDiscardPhoto.Enabled = false;

                holder.BtnTakePhoto.Click -= BtnTakePhoto_Click;
                holder.BtnTakePhoto.Click += BtnTakePhoto_Click;
                holder.BtnSelectPhoto.Click -= BtnSelectPhoto_Click;
                holder.BtnSelectPhoto.Click += BtnSelectPhoto_Click;
                holder.BtnDiscardPhoto.Click -= BtnDiscardPhoto_Click;

                // An empty string marks a placeholder row, so a later bind with an empty path
                // matches and is skipped. A whitespace-only path never matches and rebinds on
                // every call.
                holder.BtnDiscardPhoto.Tag = String.Empty;

                holder.TxtInfo.Text = "No Photo selected";
            }

            return view;
        }

        void BtnTakePhoto_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The request code lets the hosting activity tell which result it is receiving.
                var intent = IntentLogic.CreateTakeSurveyPhotoIntent(Activity);
                Activity.StartActivityForResult(intent, (int)DataCache.SharedPreferences.RequestCodes.TakeSurveyPhoto);
            }
            catch (System.Exception ex)
            {
                // The failure is logged with the current employee and the handler name, then
                // rethrown.
                SharedLogic.LogException(AlleriaApplication.Employee, "SurveyPhotosManageAdapter.BtnTakePhoto_Click", ex);
                throw;
            }
        }


        void BtnSelectPhoto_Click(object sender, System.EventArgs e)
        {
            try
            {
                var intent = IntentLogic.CreateSelectPhotoIntent();
                Activity.StartActivityForResult(intent, (int)DataCache.SharedPreferences.RequestCodes.SelectPhoto);
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "SurveyPhotosManageAdapter.BtnSelectPhoto_Click", ex);
                throw;
            }
        }


        void BtnDiscardPhoto_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The tag holds the path set at bind time, and that path becomes the target of the
                // discard intent.
                var button = (Button) sender;

                if (button != null)
                {
                    // Remove from gallery
                    var intent = IntentLogic.CreateDiscardPhotoIntent(button.Tag.ToString());
                    Activity.SendBroadcast(intent);
                }
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "SurveyPhotosManageAdapter.BtnDiscardPhoto_Click", ex);
                throw;
            }
        }
    }
}
