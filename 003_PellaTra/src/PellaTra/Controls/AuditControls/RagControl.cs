/*
 * Records a red/amber/green rating for an audit item together with a free-text note. SetupControls
 * labels the three colour buttons and tags them RED, AMBER and GREEN. It shows a fourth "-" button
 * only for optional items and limits the note to AUDIT_TEXT_LIMIT characters; every change raises
 * ValidateEvent. SetResponse splits a stored answer back into a tag and a note, and GetResponse
 * joins the selected tag and the note as "tag|text". Validate, SetResponse and GetResponse all
 * match on the tags set here, so SetupControls has to run before any of them.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using zalbeRex.Helpers;
using PellaTra.Db;
using PellaTra.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaTra.Controls.AuditControls
{
    public class RagControl : AuditControlBase, IAuditControlGetResponse
    {
        /// <summary>
        /// Tag values stored on the colour buttons and written into the response string.
        /// </summary>
        private const string RagRedTag = "RED";
        private const string RagAmberTag = "AMBER";
        private const string RagGreenTag = "GREEN";

        public RagControl(Context context, AuditItem item, AuditResponseItem response)
            : base(context, item, response)
        {
            Inflate(context, Resource.Layout.control_rag, this);

            Init();
        }

        private void Init()
        {
            SetupControls();

            if (Response != null)
                SetResponse(Response);
        }

        private void SetupControls()
        {
            var rbRed = FindViewById<RadioButton>(Resource.Id.rdRed);
            var rbAmber = FindViewById<RadioButton>(Resource.Id.rdAmber);
            var rbGreen = FindViewById<RadioButton>(Resource.Id.rdGreen);
            var rbNone = FindViewById<RadioButton>(Resource.Id.rdNone);

            rbRed.Text = Context.GetText(Resource.String.red_text);
            rbRed.Tag = RagRedTag;
            rbRed.SetButtonDrawable(Resource.Drawable.redbutton);
            rbRed.CheckedChange += ValidateEvent;

            rbAmber.Text = Context.GetText(Resource.String.amber_text);
            rbAmber.Tag = RagAmberTag;
            rbAmber.SetButtonDrawable(Resource.Drawable.amberbutton);
            rbAmber.CheckedChange += ValidateEvent;

            rbGreen.Text = Context.GetText(Resource.String.green_text);
            rbGreen.Tag = RagGreenTag;
            rbGreen.SetButtonDrawable(Resource.Drawable.greenbutton);
            rbGreen.CheckedChange += ValidateEvent;

            // The "-" button means no rating and is hidden for required items.
            rbNone.Visibility = Item.IsOptional ? ViewStates.Visible : ViewStates.Gone;
            rbNone.SetButtonDrawable(Resource.Drawable.whitebutton);
            // Validate and GetResponse single out this tag.
            rbNone.Tag = "-";
            rbNone.CheckedChange += ValidateEvent;

            var txt = FindViewById<TextView>(Resource.Id.txtCharacterNote);
            txt.Text = string.Format("Please enter up to {0} characters", zalbeRex.Constants.AUDIT_TEXT_LIMIT);

            var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);
            txtResponse.TextChanged += ValidateEvent;
            txtResponse.InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine;

            txtResponse.SetHorizontallyScrolling(false);

            txtResponse.SetFilters(new IInputFilter[]
            {
                new InputFilterLengthFilter(zalbeRex.Constants.AUDIT_TEXT_LIMIT),
            });
        }

        public override bool Validate()
        {
            var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);

            var rbViews = new List<RadioButton>();
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdRed));
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdAmber));
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdGreen));
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdNone));

            // True when some button qualifies. The "-" button counts only when it is checked on an
            // optional item. A colour button counts when it is checked and, for free-text items,
            // the note is not blank. Example: a free-text item with Red checked and an empty note
            // fails, and adding "door stiff" makes it pass.
            return rbViews.Any(b => b.Tag.ToString() == "-"
                                    ? Item.IsOptional && b.Checked
                                    : b.Checked && (!Item.IsFreeText || !string.IsNullOrWhiteSpace(txtResponse?.Text)));
        }

        public void SetResponse(AuditResponseItem response)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            // All four buttons are searched, so a stored "-" can also be reselected.
            IList<RadioButton> rbViews = new List<RadioButton>();
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdRed));
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdAmber));
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdGreen));
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdNone));

            // GetRagResponse yields the tag to select; a tag that matches no button leaves every
            // button as it was.
            var radioTag = AuditHelper.GetRagResponse(response.Response, Item.IsYesNo, Item.IsScore);

            if (!string.IsNullOrWhiteSpace(radioTag))
            {
                var view = rbViews.FirstOrDefault(b => b.Tag.ToString() == radioTag);
                if (view != null)
                    view.Checked = true;
            }

            var textResponse = AuditHelper.GetTextResponse(response.Response,
                                                              Item.IsYesNo,
                                                              Item.IsScore,
                                                              Item.IsRAG);
            var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);

            // The note is restored only when a rating tag was found, so a stored answer with text
            // but no tag leaves the box unchanged.
            if (!string.IsNullOrWhiteSpace(radioTag))
            {
                txtResponse.Text = textResponse;
            }
        }

        public override void SetResponse(object response)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            if (response is AuditResponseItem)
            {
                SetResponse((AuditResponseItem)response);
                return;
            }

            throw new NotSupportedException("Type not supported: " + response.GetType());
        }

        public string GetResponse()
        {
            IList<RadioButton> rbViews = new List<RadioButton>();

            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdRed));
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdAmber));
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdGreen));
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdNone));
            var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);
            var text = txtResponse.Text;

            // The "-" button is picked only on optional items, so it never reaches the string for
            // required ones.
            var rag = rbViews.FirstOrDefault(b => b.Tag.ToString() == "-"
                                                  ? Item.IsOptional && b.Checked
                                                  : b.Checked);

            // Gives "AMBER|door stiff" for Amber with that note and "|door stiff" when no button
            // qualifies. An optional item left unrated with no note gives "-|".
            return string.Format("{0}|{1}", rag?.Tag, text);
        }
    }
}
