/*
 * Score item control with two modes chosen by IsSmallScore. In small mode it shows a row of up to
 * five radio buttons labelled with consecutive scores starting at MinScore. In large mode it shows
 * a text field that must hold an integer from MinScore to MaxScore inclusive. Setup reveals only
 * the layout for the chosen mode, and Validate and GetResponse branch on the same flag. Changes in
 * either mode rerun the fragment's validation.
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
    public class ScoreControl : SurveyControlBase, ISurveyControlGetResponse
    {
        #region Constructor

        public ScoreControl(SurveyItemFragment fragment, SurveyItem item) : base(fragment, item)
        {
			Inflate(Context, Resource.Layout.Control_Score, this);
			Init();
		}

        #endregion

        #region Private methods

		private void Init()
        {
			if (Item.IsSmallScore)
			{
				SetupSmallScore();
			}
			else
			{
				SetupLargeScore();
			}
        }

        private void SetupSmallScore()
		{
			// Only the layout for the active mode is made visible.
			var lSmallScore = FindViewById<LinearLayout>(Resource.Id.lSmallScale);
            lSmallScore.Visibility = ViewStates.Visible;

            var rNa = FindViewById<RadioButton>(Resource.Id.rNA);
            // N/A is shown only for optional items.
            rNa.Visibility = Item.IsOptional ? ViewStates.Visible : ViewStates.Gone;
            rNa.CheckedChange += ValidateEvent;

            var radScores = new List<RadioButton>();

			radScores.Add(FindViewById<RadioButton>(Resource.Id.rScore1));
			radScores.Add(FindViewById<RadioButton>(Resource.Id.rScore2));
			radScores.Add(FindViewById<RadioButton>(Resource.Id.rScore3));
			radScores.Add(FindViewById<RadioButton>(Resource.Id.rScore4));
			radScores.Add(FindViewById<RadioButton>(Resource.Id.rScore5));

            // i advances only when a button is shown, so the labels run MinScore, MinScore+1 and
            // so on.
            int i = 0;
			foreach (var radScore in radScores)
			{
                radScore.SetButtonDrawable(Resource.Drawable.ic_rad_none);

                //If range is 1 (2 radio buttons), then only radio1 and radio2 are visible for range purposes.
                //if range is 1, then i <= Item.ScoreRange means that only 2 radio buttons are visible to the user
                //if range is 2, then only 3 radio buttons are visible... etc.
                if (i <= Item.ScoreRange)
				{
					radScore.Visibility = ViewStates.Visible;
					radScore.Text = (Item.MinScore + i++).ToString();
					radScore.CheckedChange += ValidateEvent;
				}

			}
		}

		private bool ValidateSmallScore()
		{
			var radScores = new List<RadioButton>();

			radScores.Add(FindViewById<RadioButton>(Resource.Id.rScore1));
			radScores.Add(FindViewById<RadioButton>(Resource.Id.rScore2));
			radScores.Add(FindViewById<RadioButton>(Resource.Id.rScore3));
			radScores.Add(FindViewById<RadioButton>(Resource.Id.rScore4));
			radScores.Add(FindViewById<RadioButton>(Resource.Id.rScore5));
			radScores.Add(FindViewById<RadioButton>(Resource.Id.rNA));

			// Any checked score button passes; the button tagged "-" counts only on optional
			// items.
			return radScores.Any(b => b.Tag.ToString() == "-" ? Item.IsOptional && b.Checked : b.Checked);

		}

		private void SetupLargeScore()
		{
			//large score
			var lLargeScore = FindViewById<LinearLayout>(Resource.Id.lLargeScore);
            lLargeScore.Visibility = ViewStates.Visible;

			var lblRange = FindViewById<TextView>(Resource.Id.lblRange);
			lblRange.Text = $"Please enter a value between {Item.MinScore} and {Item.MaxScore}";

			var txtScore = FindViewById<EditText>(Resource.Id.txtScore);
			// The tag stores the bounds as "min|max", for example "1|10"; it is not read in this
			// class.
			txtScore.Tag = $"{Item.MinScore}|{Item.MaxScore}";
			txtScore.TextChanged += ValidateEvent;
		}

		private bool ValidateLargeScore()
		{
			var txtScore = FindViewById<EditText>(Resource.Id.txtScore);

			// A blank entry is accepted only on optional items; otherwise the text must parse as
			// an integer within the inclusive bounds, so with 1 and 10, "10" passes while "11" and
			// "abc" fail.
			if (Item.IsOptional && string.IsNullOrWhiteSpace(txtScore.Text))
			{
				return true;
			}

			if(!int.TryParse(txtScore.Text, out var score))
			{
				return false;
			}

			return score <= Item.MaxScore && score >= Item.MinScore;
		}

        #endregion

        #region Public methods

        public override bool Validate()
        {
	        if(!Item.IsSmallScore)
	        {
		        // Large mode is validated as text; small mode as radio buttons.
		        return ValidateLargeScore();
	        }

	        return ValidateSmallScore();
        }

        public string GetResponse()
        {
	        if(Item.IsSmallScore)
	        {
		        var choiceList = new List<RadioButton>();
		        choiceList.Add(FindViewById<RadioButton>(Resource.Id.rScore1));
		        choiceList.Add(FindViewById<RadioButton>(Resource.Id.rScore2));
		        choiceList.Add(FindViewById<RadioButton>(Resource.Id.rScore3));
		        choiceList.Add(FindViewById<RadioButton>(Resource.Id.rScore4));
		        choiceList.Add(FindViewById<RadioButton>(Resource.Id.rScore5));
                choiceList.Add(FindViewById<RadioButton>(Resource.Id.rNA));

				// The first checked button gives the answer: "-" for the N/A tag, otherwise the
				// button label, which is the score; null when nothing is checked.
				var checkedScore = choiceList.FirstOrDefault(b => b.Checked);
				return checkedScore?.Tag?.ToString() == "-" ? "-" : checkedScore?.Text;
	        }

	        //editext as textview
			return FindViewById<EditText>(Resource.Id.txtScore).Text;
        }

        #endregion
    }
}
