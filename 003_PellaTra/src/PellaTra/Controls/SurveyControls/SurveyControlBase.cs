/*
 * Abstract base for survey item controls: a LinearLayout on the fragment's activity that holds the
 * survey item and its fragment. A static factory builds every control an item needs from its type
 * flags. Subclasses attach ValidateEvent to their inputs so that any change reruns validation
 * across the fragment, and each subclass supplies its own Validate.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Fragments;
using PellaTra.Logic;

namespace PellaTra.Controls.SurveyControls
{
    public abstract class SurveyControlBase : LinearLayout
    {
        #region Public methods

        public abstract bool Validate();
        #endregion

        #region Protected methods

        protected SurveyItem Item { get; private set; }
		protected SurveyItemFragment Fragment { get; }
		protected void ValidateEvent(object sender, System.EventArgs e)
        {
	        // The sender and arguments are passed through unchanged to the fragment.
	        Fragment?.ValidateControls(sender, e);
        }
		#endregion


		#region Constructor

		/// <summary>
		/// The type flags are not exclusive, so one item can produce several controls, added in the
		/// order photo, score, yes/no, multi-select, RAG, free text; an item with no flags set
		/// gives an empty list.
		/// </summary>
		public static IList<SurveyControlBase> GetAllControlClasses(SurveyItemFragment fragment, SurveyItem item)
		{
            //Creates the controls for each supported item type
            IList<SurveyControlBase> controls = new List<SurveyControlBase>();

            //special handling for photos.
            if (item.IsPhoto && SharedLogic.SupportPhotos)
			{
                // Photo items produce no control when photo support is turned off.
                controls.Add(new PhotoControl(fragment, item));
            }


            if (item.IsScore)
			{
				controls.Add(new ScoreControl(fragment, item));
            }

            if (item.IsYesNo)
			{
	            controls.Add(new YesNoControl(fragment, item));
            }

            if (item.IsMultiSelect)
			{
				controls.Add(new MultiselectControl(fragment, item));
            }

			if (item.IsRAG)
			{
				controls.Add(new RagControl(fragment, item));
			}

			// RAG items skip the separate free-text control because RagControl has its own text
			// box.
			if (item.IsFreeText && !item.IsRAG)
			{
				controls.Add(new FreeTextControl(fragment, item));
			}

            return controls;
		}

        /// <summary>
        /// The view's context is the fragment's activity, so the fragment must be attached to one
        /// when the control is built.
        /// </summary>
        protected SurveyControlBase(SurveyItemFragment fragment, SurveyItem item) : base(fragment.Activity)
        {
	        Fragment = fragment;
	        Item = item;
        }

		#endregion

	}
}
