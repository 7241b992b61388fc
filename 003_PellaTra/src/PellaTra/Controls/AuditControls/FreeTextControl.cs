/*
 * Shows one multi-line text box for an audit item and reports its contents as the answer. The
 * constructor inflates the layout into the control before Init runs, because every later lookup
 * goes through FindViewById. Init wires the box and, when a stored response was supplied, fills it
 * back in. Edits raise the base ValidateEvent, and GetResponse hands back the raw text.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using zalbeRex.Helpers;
using PellaTra.Db;
using PellaTra.Interfaces;
using Java.Lang;
using System;

namespace PellaTra.Controls.AuditControls
{
    public class FreeTextControl : AuditControlBase, IAuditControlGetResponse
    {
        public FreeTextControl(Context context, AuditItem item, AuditResponseItem response)
            : base(context, item, response)
        {
            Inflate(context, Resource.Layout.control_freetext, this);

            Init();
        }

        private void Init()
        {
            // Setup runs before the stored answer is restored, so the TextChanged handler is
            // already attached when that text is assigned.
            SetupControls();

            if (Response != null)
                SetResponse(Response);
        }

        private void SetupControls()
        {
            var txt = FindViewById<TextView>(Resource.Id.txtCharacterNote);
            txt.Text = string.Format("Please enter up to {0} characters", zalbeRex.Constants.AUDIT_TEXT_LIMIT);

            var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);
            txtResponse.InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine;
            txtResponse.SetHorizontallyScrolling(false);
            // Caps typed input at AUDIT_TEXT_LIMIT characters, the same figure shown in the note
            // above.
            txtResponse.SetFilters(new IInputFilter[]
            {
                new InputFilterLengthFilter(zalbeRex.Constants.AUDIT_TEXT_LIMIT),
            });
            txtResponse.TextChanged += ValidateEvent;
        }

        public override bool Validate()
        {
            var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);

            var blank = string.IsNullOrWhiteSpace(txtResponse?.Text);

            // Optional items pass even when empty. A required item passes only when the text has a
            // non-whitespace character, so "   " fails.
            if (Item.IsOptional)
                return true;

            return !blank && !Item.IsOptional;
        }

        public void SetResponse(AuditResponseItem response)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            // The stored value is turned into display text using the item's yes/no, score and RAG
            // flags.
            var textResponse = AuditHelper.GetTextResponse(response.Response,
                                                              Item.IsYesNo,
                                                              Item.IsScore,
                                                              Item.IsRAG);
            var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);

            // A blank conversion leaves the box's current text in place rather than clearing it.
            if (!string.IsNullOrWhiteSpace(textResponse))
            {
                txtResponse.Text = textResponse;
            }
        }

        public override void SetResponse(object response)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            // Only AuditResponseItem is accepted; any other type raises NotSupportedException.
            if (response is AuditResponseItem)
            {
                SetResponse((AuditResponseItem)response);
                return;
            }

            throw new NotSupportedException("Type not supported: " + response.GetType());
        }

        public string GetResponse()
        {
            var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);
            // Returns the text as typed, without trimming or checking it.
            return txtResponse.Text;
        }
    }
}
