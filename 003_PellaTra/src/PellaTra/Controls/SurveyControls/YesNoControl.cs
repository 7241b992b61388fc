/*
 * Yes/No control with an N/A choice that is shown only for optional items. Each radio button's tag
 * is the stored value: "1" for yes, "0" for no and "-" for N/A. Every change reruns the fragment's
 * validation, and Validate and GetResponse look the buttons up again by id on each call.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Fragments;
using PellaTra.Interfaces;
using static Android.Widget.CompoundButton;

namespace PellaTra.Controls.SurveyControls
{
    public class YesNoControl : SurveyControlBase, ISurveyControlGetResponse
    {
        #region Constructor

        public YesNoControl(SurveyItemFragment fragment, SurveyItem item) : base(fragment, item)
        {
	        Inflate(Context, Resource.Layout.Control_YesNo, this);
			Init();
		}

        #endregion
        #region Private methods
        private void Init()
        {
            SetupControls();
        }

        private void SetupControls()
		{
            var rYes = FindViewById<RadioButton>(Resource.Id.rYes);
			var rNo = FindViewById<RadioButton>(Resource.Id.rNo);
			var rNa = FindViewById<RadioButton>(Resource.Id.rNA);

            // N/A is hidden unless the item is optional.
            rNa.Visibility = Item.IsOptional ? ViewStates.Visible : ViewStates.Gone;
            // Validate recognises N/A by this "-" tag.
            rNa.Tag = "-";
            rNa.CheckedChange += ValidateEvent;

            rYes.Text = Context.GetText(Resource.String.Yes);
            rYes.SetButtonDrawable(Resource.Drawable.ic_rad_none);
            // Yes is stored as "1" and No as "0".
            rYes.Tag = "1";
			rYes.CheckedChange += ValidateEvent;

			rNo.Text = Context.GetText(Resource.String.No);
			rNo.SetButtonDrawable(Resource.Drawable.ic_rad_none);
			rNo.Tag = "0";
			rNo.CheckedChange += ValidateEvent;
		}

        #endregion
        #region Public methods

        public override bool Validate()
        {
			var rList = new List<RadioButton>();

			rList.Add(FindViewById<RadioButton>(Resource.Id.rYes));
			rList.Add(FindViewById<RadioButton>(Resource.Id.rNo));
			rList.Add(FindViewById<RadioButton>(Resource.Id.rNA));

			// Yes or No passes when checked; N/A counts only on optional items.
			return rList.Any(b => b.Tag.ToString() == "-" ? Item.IsOptional && b.Checked : b.Checked);
        }

        public string GetResponse()
        {
	        var rList = new List<RadioButton>();

	        rList.Add(FindViewById<RadioButton>(Resource.Id.rYes));
	        rList.Add(FindViewById<RadioButton>(Resource.Id.rNo));
	        rList.Add(FindViewById<RadioButton>(Resource.Id.rNA));

	        // Returns "1", "0" or "-" from the first checked button, or null when none is checked;
	        // unlike Validate it does not check IsOptional.
	        return rList.FirstOrDefault(b => b.Checked)?.Tag?.ToString();
        }


		#endregion
	}
}
