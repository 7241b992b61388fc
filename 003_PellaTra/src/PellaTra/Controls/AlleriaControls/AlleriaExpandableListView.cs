/*
 * Abstract expandable list view that holds a list of data items for subclasses to turn into groups
 * and children. Every constructor runs the same setup, which makes the view fill a frame-layout
 * parent and use a transparent cache colour hint. Callers hand the data in through SetSource,
 * which returns the control itself so further calls can be chained. Build and expanding a group by
 * name are left to subclasses, while expanding by index is handled here.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using zalbeRex.Interfaces.Controls;

namespace PellaTra.Controls.AlleriaControls
{
    public abstract class AlleriaExpandableListView<TData> : ExpandableListView, IControlAlleriaExpandableList<TData> where TData : class
    {
        #region Protected member variables
        protected Activity Activity;
        public IList<TData> SourceData { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor used when the runtime wraps an existing Java object; it still runs the
        /// shared setup so wrapped views look the same as new ones.
        /// </summary>
        public AlleriaExpandableListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) {
            this.BindEvents();
        }

        public AlleriaExpandableListView(Context context) : base(context)
        {
            BindEvents();
        }
        public AlleriaExpandableListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            BindEvents();
        }
        public AlleriaExpandableListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            BindEvents();
        }
        public AlleriaExpandableListView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            BindEvents();
        }

        #endregion

        #region Public Methods
        private void BindEvents()
        {
            // The layout parameters are typed for a FrameLayout parent and fill both width and
            // height.
            LayoutParameters = new FrameLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
            CacheColorHint = Android.Graphics.Color.Transparent;
        }

        public IControlAlleriaExpandableList<TData> SetSource(IList<TData> source)
        {
            // SourceData stays null until this is called; a null source throws instead of clearing
            // it.
            SourceData = source ?? throw new ArgumentNullException(nameof(source));
            return this;
        }

        public abstract void Build();

        public abstract void Expand(string name);

        public void Expand(int index)
        {
            // The second argument animates the expansion.
            ExpandGroup(index, true);
        }
        #endregion


    }
}
