/*
 * Red/amber/green rating control with an N/A choice for optional items and a multi-line comment
 * box. The tag on each radio button is the value that is stored. Every radio change or text edit
 * reruns the fragment's validation. Validate and GetResponse look the views up again by id on each
 * call, and the response combines the selected tag and the comment text in the form "TAG|text".
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Fragments;
using PellaTra.Interfaces;
using static Android.Widget.CompoundButton;

namespace PellaTra.Controls.SurveyControls
{
    public class RagControl : SurveyControlBase, ISurveyControlGetResponse
    {

		#region Constructor

		/// <summary>
		/// These tags are written into the response to identify the chosen colour.
		/// </summary>
		private const string RagRedTag = "RED";
		private const string RagAmberTag = "AMBER";
		private const string RagGreenTag = "GREEN";
		/// <summary>
		/// Shared by the hint label and the input length filter so the two agree.
		/// </summary>
		private const int TextAreaMaxLength = zalbeRex.Constants.SURVEY_TEXT_LIMIT;

        public RagControl(SurveyItemFragment fragment, SurveyItem item) : base(fragment, item)
        {
			Inflate(Context, Resource.Layout.Control_RAG, this);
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
			var rRed = FindViewById<RadioButton>(Resource.Id.rRed);
			var rAmber = FindViewById<RadioButton>(Resource.Id.rAmber);
			var rGreen = FindViewById<RadioButton>(Resource.Id.rGreen);
			var rNa = FindViewById<RadioButton>(Resource.Id.rNA);

			//red
			rRed.Text = Context.GetText(Resource.String.RAGRed);
			rRed.Tag = RagRedTag;
			rRed.SetButtonDrawable(Resource.Drawable.ic_rad_red);
			rRed.CheckedChange += ValidateEvent;

			//amber
			rAmber.Text = Context.GetText(Resource.String.RAGAmber);
			rAmber.Tag = RagAmberTag;
			rAmber.SetButtonDrawable(Resource.Drawable.ic_rad_amber);
			rAmber.CheckedChange += ValidateEvent;

			//green
			rGreen.Text = Context.GetText(Resource.String.RAGGreen);
			rGreen.Tag = RagGreenTag;
			rGreen.SetButtonDrawable(Resource.Drawable.ic_rad_green);
			rGreen.CheckedChange += ValidateEvent;

			//n/a
			rNa.Visibility = Item.IsOptional ? ViewStates.Visible : ViewStates.Gone;
			rNa.SetButtonDrawable(Resource.Drawable.ic_rad_none);
			// "-" marks N/A; Validate and GetResponse recognise N/A by this tag rather than by the
			// view id.
			rNa.Tag = "-";
			rNa.CheckedChange += ValidateEvent;

            var lblMaxChars = FindViewById<TextView>(Resource.Id.lblMaxCharsTextArea);
			lblMaxChars.Text = $"Please enter up to {TextAreaMaxLength} characters";

			var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);
			// Text edits also trigger validation because, for free-text items, a blank comment
			// makes an otherwise valid choice fail.
			txtResponse.TextChanged += ValidateEvent;
			//this is required in order to make it resemble a textarea.
			txtResponse.InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine;
			txtResponse.SetHorizontallyScrolling(false);
            // The length filter stops typed or pasted text beyond the limit from being entered.
            txtResponse.SetFilters(new IInputFilter[]
            {
                new InputFilterLengthFilter(TextAreaMaxLength)
            });
        }

        #endregion

        #region Public methods

        public override bool Validate()
        {
	        var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);

	        var rragList = new List<RadioButton>
	        {
		        FindViewById<RadioButton>(Resource.Id.rRed),
		        FindViewById<RadioButton>(Resource.Id.rAmber),
		        FindViewById<RadioButton>(Resource.Id.rGreen),
		        FindViewById<RadioButton>(Resource.Id.rNA)
	        };

	        // Passes when N/A is checked on an optional item, whatever the text, or when a colour
	        // is checked and the item is either not free-text or has non-blank text; for example
	        // Green with an empty box on a free-text item fails.
	        return rragList.Any(b => b.Tag.ToString() == "-" ? Item.IsOptional && b.Checked : b.Checked && (!Item.IsFreeText || !string.IsNullOrWhiteSpace(txtResponse?.Text)));

        }

        public string GetResponse()
        {
	        var rragList = new List<RadioButton>
	        {
		        FindViewById<RadioButton>(Resource.Id.rRed),
		        FindViewById<RadioButton>(Resource.Id.rAmber),
		        FindViewById<RadioButton>(Resource.Id.rGreen),
		        FindViewById<RadioButton>(Resource.Id.rNA)
	        };

            var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);

	        // A checked N/A counts only on optional items; otherwise it is skipped when picking
	        // the selection.
	        var rragSelected = rragList.FirstOrDefault(b => b.Tag.ToString() == "-" ? Item.IsOptional && b.Checked : b.Checked);

	        //return value as string following pipe delimited format
	        return $"{rragSelected?.Tag}|{txtResponse.Text}";
        }

        #endregion
    }
}
