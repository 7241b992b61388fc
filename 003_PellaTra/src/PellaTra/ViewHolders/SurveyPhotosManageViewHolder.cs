/*
 * Holds a photo row's thumbnail, info text, and its discard, select and take-photo buttons.
 */
using Android.Widget;

namespace PellaTra.ViewHolders
{
    public class SurveyPhotosManageViewHolder : Java.Lang.Object
    {
        public ImageView ImgVwThumbnail;
        public TextView TxtInfo;
        public Button BtnDiscardPhoto;
        public Button BtnSelectPhoto;
        public Button BtnTakePhoto;
    }
}
