/*
 * Sizes every child of a frame layout for a camera preview once the camera's supported sizes are
 * known. SetSupportedSizes only touches children present when it runs, so it has to be called
 * after the preview views are added.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Hardware;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace PellaTra.Controls
{
    // Holds the camera preview at the full width, as high as the largest preview size's aspect makes it
    public class PhotoCameraLayout : FrameLayout
    {
        public PhotoCameraLayout(Context context) : base(context)
        {
        }

        public PhotoCameraLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetSupportedSizes(IList<Camera.Size> supportedSizes)
        {
            // Picks the size with the most pixels, so a 1920x1080 entry beats a 1280x960 one.
            var previewSize = supportedSizes?.OrderByDescending(s => s.Width * s.Height).FirstOrDefault();
            // A null or empty list, or a zero width, leaves the layout as it was, and the width
            // check keeps the division below from dividing by zero.
            if (previewSize == null || previewSize.Width == 0)
            {
                return;
            }

            // Integer arithmetic keeps the preview's aspect at the screen's width: a
            // 1080-pixel-wide screen and a 1920x1080 preview give 1080 * 1080 / 1920 = 607.
            var height = Resources.DisplayMetrics.WidthPixels * previewSize.Height / previewSize.Width;
            for (int i = 0; i < ChildCount; i++)
            {
                GetChildAt(i).LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, height);
            }
        }
    }
}
