using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Hardware;
using Android.Util;
using Android.Views;

namespace PellaTra.Controls
{
    // Lays its child (the camera preview) out at the full width, with the height of the largest preview size's aspect
    public class PhotoCameraLayout : ViewGroup
    {
        private Camera.Size PreviewSize;

        public PhotoCameraLayout(Context context) : base(context)
        {
        }

        public PhotoCameraLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetSupportedSizes(IList<Camera.Size> supportedSizes)
        {
            PreviewSize = supportedSizes?.OrderByDescending(s => s.Width * s.Height).FirstOrDefault();
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            var width = r - l;
            var height = b - t;

            if (PreviewSize != null && PreviewSize.Width > 0)
            {
                height = System.Math.Min(height, width * PreviewSize.Height / PreviewSize.Width);
            }

            for (int i = 0; i < ChildCount; i++)
            {
                GetChildAt(i).Layout(0, 0, width, height);
            }
        }
    }
}
