/*
 * A Button subclass whose two constructors only pass the context, and the layout attributes when
 * given, to the base class.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace PellaTra.Controls
{
    public class HapticButton : Button
    {
        public HapticButton(Context context) : base(context)
        {
        }

        public HapticButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
