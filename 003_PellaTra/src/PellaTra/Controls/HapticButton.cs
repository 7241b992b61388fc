using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace PellaTra.Controls
{
    public class HapticButton : Button
    {
        public HapticButton(Context context) : base(context)
        {
            Click += HapticButton_Click;
        }

        public HapticButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Click += HapticButton_Click;
        }

        private void HapticButton_Click(object sender, EventArgs e)
        {
            PerformHapticFeedback(FeedbackConstants.VirtualKey);
        }
    }
}
