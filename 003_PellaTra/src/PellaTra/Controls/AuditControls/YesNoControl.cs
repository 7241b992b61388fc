/*
 * Audit item control that records a Yes, No or N/A answer with three radio buttons, each holding
 * its answer in its Tag: "1" for yes, "0" for no and "-" for N/A. The N/A button is shown only
 * when the audit item is optional. GetResponse returns the tag of the checked button. SetResponse
 * turns a stored response into one of these tags through AuditHelper and checks the matching
 * button. Every button reports its checked changes to ValidateEvent.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using PellaTra.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using PellaTra.Logic;
using Android.Locations;
using Debug = System.Diagnostics.Debug;
using Android.OS;
using PellaTra.Interfaces;
using zalbeRex.Helpers;
using Android.Widget;
using Android.Runtime;

namespace PellaTra.Controls.AuditControls
{
    public class YesNoControl : AuditControlBase, IAuditControlGetResponse
    {
        public YesNoControl(Context context, AuditItem item, AuditResponseItem response) : base(context, item, response)
        {
            Inflate(Context, Resource.Layout.layout_audit_item_yes_no, this);
            Init();
        }

        private void Init()
        {
            SetupControls();

            if (Response != null)
            {
                SetResponse(Response);
            }
        }

        private void SetupControls()
        {
            var yesButton = FindViewById<RadioButton>(Resource.Id.yes_checked_textView);
            var noButton = FindViewById<RadioButton>(Resource.Id.no_checked_textView);
            var naButton = FindViewById<RadioButton>(Resource.Id.na_checked_textView);
            // Hidden N/A is Gone, so it takes no space in the layout when the item is mandatory.
            naButton.Visibility = this.Item.IsOptional ? ViewStates.Visible : ViewStates.Gone;
            naButton.Tag = "-";
            // The handlers are attached here, before Init calls SetResponse, so restoring a saved
            // answer also runs ValidateEvent.
            naButton.CheckedChange += ValidateEvent;

            yesButton.Text = this.Context.GetText(Resource.String.yes_label);
            yesButton.SetButtonDrawable(Resource.Drawable.audit_completed_btn);
            yesButton.Tag = "1";
            yesButton.CheckedChange += ValidateEvent;

            noButton.Text = this.Context.GetText(Resource.String.no_label);
            noButton.SetButtonDrawable(Resource.Drawable.audit_completed_btn);
            noButton.Tag = "0";
            noButton.CheckedChange += ValidateEvent;
        }

        public override bool Validate()
        {
            // N/A counts only for optional items; for example, on a mandatory item with only N/A
            // checked, the result is false.
            return new List<RadioButton>
                {
                    FindViewById<RadioButton>(Resource.Id.yes_checked_textView),
                    FindViewById<RadioButton>(Resource.Id.no_checked_textView),
                    FindViewById<RadioButton>(Resource.Id.na_checked_textView),
                }.Any(b => b.Tag.ToString() == "-" ?
                Item.IsOptional && b.Checked : b.Checked);
        }

        public void SetResponse(AuditResponseItem response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            // The selection is compared with the button tags, so it has to come back as "1", "0"
            // or "-".
            var selection = AuditHelper.GetYesNoResponse(response.Response);
            var button = new List<RadioButton>
                {
                    FindViewById<RadioButton>(Resource.Id.yes_checked_textView),
                    FindViewById<RadioButton>(Resource.Id.no_checked_textView),
                    FindViewById<RadioButton>(Resource.Id.na_checked_textView),
                }.FirstOrDefault(b => b.Tag.ToString() == selection);

            // A value that matches no tag leaves every button unchecked instead of failing.
            if (button != null)
            {
                button.Checked = true;
            }
        }

        public override void SetResponse(object response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            if(response is AuditResponseItem)
            {
                base.SetResponse(response);
                return;
            }

            throw new NotSupportedException("Type not supported: " + response.GetType()?.ToString());
        }

        public string GetResponse()
        {
            var checkedButton = new List<RadioButton>
                {
                    FindViewById<RadioButton>(Resource.Id.yes_checked_textView),
                    FindViewById<RadioButton>(Resource.Id.no_checked_textView),
                    FindViewById<RadioButton>(Resource.Id.na_checked_textView)
                }.FirstOrDefault(b => b.Checked);

            // Returns null when no button is checked; otherwise the first checked button wins, in
            // the order yes, no, N/A.
            return checkedButton?.Tag?.ToString();
        }
    }
}
