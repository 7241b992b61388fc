/*
 * A Button that re-raises Android's Click as its own Clicked event, with chainable setters for
 * margins, padding, size in dp, text and visibility. Each setter returns the interface so calls
 * can be strung together. Because Clicked is a field-like event of this class,
 * RemoveAllClickedEvents can drop every subscriber at once, which C# does not allow for the
 * inherited Click event from outside its declaring class.
 */
using System;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using PellaTra.Logic;
using zalbeRex.Interfaces.Controls;

namespace PellaTra.Controls.AlleriaControls
{
    public class AlleriaButton : Button, IControlAlleriaButton
    {
        public event EventHandler Clicked;

        public AlleriaButton(Context context) : base(context)
        {
            Click += AlleriaButton_Click;
        }

        public AlleriaButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Click += AlleriaButton_Click;
        }

        private void AlleriaButton_Click(object sender, EventArgs e)
        {
            // Forwards the event with this as sender, so handlers receive the AlleriaButton.
            Clicked?.Invoke(this, e);
        }

        public void SetEnabled(bool enabled)
        {
            Enabled = enabled;
        }

        public void RemoveAllClickedEvents()
        {
            Clicked = null;
        }

        public IControlAlleriaButton SetMargins(int? left, int? top, int? right, int? bottom)
        {
            if (LayoutParameters is ViewGroup.MarginLayoutParams margins)
            {
                // A null side keeps its current margin. When LayoutParameters is null or is not
                // margin params, nothing changes. Reassigning the params makes the view lay out
                // again.
                margins.SetMargins(left ?? margins.LeftMargin, top ?? margins.TopMargin, right ?? margins.RightMargin, bottom ?? margins.BottomMargin);
                LayoutParameters = margins;
            }
            return this;
        }

        public IControlAlleriaButton SetPaddings(int? left, int? top, int? right, int? bottom)
        {
            // Unlike SetMargins, a null side sets that padding to 0 instead of keeping it.
            SetPadding(left ?? 0, top ?? 0, right ?? 0, bottom ?? 0);
            return this;
        }

        public IControlAlleriaButton SetWidthDp(int width)
        {
            var layoutParams = LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // The width is given in dp and converted to pixels. Context must be an Activity or the
            // cast throws. If the view has no layout params yet, WrapContent params are created
            // first.
            layoutParams.Width = CommonLogic.DpToInt((Activity)Context, width);
            LayoutParameters = layoutParams;
            return this;
        }

        public IControlAlleriaButton SetHeightDp(int height)
        {
            var layoutParams = LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.Height = CommonLogic.DpToInt((Activity)Context, height);
            LayoutParameters = layoutParams;
            return this;
        }

        public IControlAlleriaButton SetText(string text)
        {
            Text = text;
            return this;
        }

        public IControlAlleriaButton SetVisibility(bool visible)
        {
            // Hiding sets Gone, so the button gives up its space in the layout.
            Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            return this;
        }
    }
}
