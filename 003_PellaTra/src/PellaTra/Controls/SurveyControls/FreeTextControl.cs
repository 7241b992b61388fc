/*
 * A survey control for a free-text answer. It inflates its layout into itself and limits the text
 * box to SURVEY_TEXT_LIMIT characters on wrapped lines. It reruns validation on every text change.
 * Validate and GetResponse both read the same EditText each time they are called.
 */
using Android.Text;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Fragments;
using PellaTra.Interfaces;
using zalbeRex;

namespace PellaTra.Controls.SurveyControls
{
    public class FreeTextControl : SurveyControlBase, ISurveyControlGetResponse
    {
        #region Constructor

        public FreeTextControl(SurveyItemFragment fragment, SurveyItem item) : base(fragment, item)
        {
            Inflate(Context, Resource.Layout.control_freetext, this);
            Init();
        }

        #endregion

        #region Private methods

        private void Init()
        {
            var txtCharacterNote = FindViewById<TextView>(Resource.Id.txtCharacterNote);
            txtCharacterNote.Text = $"Please enter up to {Constants.SURVEY_TEXT_LIMIT} characters";

            var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);
            txtResponse.InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine;
            txtResponse.SetHorizontallyScrolling(false);
            // The length filter cuts off text beyond the limit, so the stored text never exceeds
            // SURVEY_TEXT_LIMIT.
            txtResponse.SetFilters(new IInputFilter[]
            {
                new InputFilterLengthFilter(Constants.SURVEY_TEXT_LIMIT)
            });
            txtResponse.TextChanged += ValidateEvent;
        }

        #endregion

        #region Public methods

        public override bool Validate()
        {
            // Optional items always pass. Required items need at least one non-whitespace
            // character, although GetResponse returns the text as typed, spaces included.
            return Item.IsOptional || !string.IsNullOrWhiteSpace(FindViewById<EditText>(Resource.Id.txtResponse).Text);
        }

        public string GetResponse()
        {
            return FindViewById<EditText>(Resource.Id.txtResponse).Text;
        }

        #endregion
    }
}
