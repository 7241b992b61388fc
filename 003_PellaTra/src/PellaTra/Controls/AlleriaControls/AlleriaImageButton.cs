/*
 * An ImageButton that re-raises Click as Clicked and offers chainable padding, size and image
 * setters. Its only constructor takes an attribute set, the form used when a view is inflated from
 * a layout.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using zalbeRex.Interfaces.Controls;
using static zalbeRex.Constants;

namespace PellaTra.Controls.AlleriaControls
{
    public class AlleriaImageButton : ImageButton, IControlAlleriaImageButton
    {
        public event EventHandler Clicked;

        public AlleriaImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Click += (sender, e) => Clicked?.Invoke(this, e);
        }

        public void SetEnabled(bool enabled)
        {
            Enabled = enabled;
        }

        public IControlAlleriaImageButton SetPaddings(int? left, int? top, int? right, int? bottom)
        {
            // A null side becomes 0.
            SetPadding(left ?? 0, top ?? 0, right ?? 0, bottom ?? 0);
            return this;
        }

        public IControlAlleriaImageButton SetWidth(int width)
        {
            var layoutParams = LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // Width and height here are raw pixels, unlike AlleriaButton.SetWidthDp, which
            // converts from dp.
            layoutParams.Width = width;
            LayoutParameters = layoutParams;
            return this;
        }

        public IControlAlleriaImageButton SetHeight(int height)
        {
            var layoutParams = LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.Height = height;
            LayoutParameters = layoutParams;
            return this;
        }

        public IControlAlleriaImageButton SetImage(ImageButtonType type)
        {
            if (type != ImageButtonType.None)
            {
                // None leaves the current image. Back uses the platform's previous icon, and every
                // other value uses the next icon.
                SetImageResource(type == ImageButtonType.Back ? Android.Resource.Drawable.IcMediaPrevious : Android.Resource.Drawable.IcMediaNext);
            }
            return this;
        }
    }
}
