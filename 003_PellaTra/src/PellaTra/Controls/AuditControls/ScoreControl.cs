/*
 * Captures a numeric score for an audit item in one of two forms, chosen by IsSmallScore. One form
 * is a row of up to five radio buttons labelled from MinScore upward; the other is a text box
 * checked against MinScore and MaxScore. Init shows the matching panel, wires change events and
 * restores any stored response. Validate, SetResponse and GetResponse each branch on the same flag
 * and read the form Init set up. Small-score answers come back as the chosen button's label or
 * "-", and large-score answers as the raw text.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using zalbeRex.Helpers;
using PellaTra.Activities;
using PellaTra.Db;
using PellaTra.Interfaces;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaTra.Controls.AuditControls
{
    public class ScoreControl : AuditControlBase, IAuditControlGetResponse
    {
        public ScoreControl(Context context, AuditItem item, AuditResponseItem response)
            : base(context, item, response)
        {
            Inflate(context, Resource.Layout.control_score, this);

            Init();
        }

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

            if (Response != null)
                SetResponse(Response);
        }

        private void SetupSmallScore()
        {
            var rbNone = FindViewById<RadioButton>(Resource.Id.rdNone);
            var spSmallScore = FindViewById<LinearLayout>(Resource.Id.spSmallScore);

            spSmallScore.Visibility = ViewStates.Visible;

            // The "-" button stands for no score and is offered only on optional items.
            rbNone.Visibility = Item.IsOptional ? ViewStates.Visible : ViewStates.Gone;

            rbNone.CheckedChange += ValidateEvent;

            var views = new List<RadioButton>();

            views.Add(FindViewById<RadioButton>(Resource.Id.rdScore1));
            views.Add(FindViewById<RadioButton>(Resource.Id.rdScore2));
            views.Add(FindViewById<RadioButton>(Resource.Id.rdScore3));
            views.Add(FindViewById<RadioButton>(Resource.Id.rdScore4));
            views.Add(FindViewById<RadioButton>(Resource.Id.rdScore5));

            var i = 0;

            // i advances only when a button is shown, so the first ScoreRange + 1 buttons, at most
            // five, get labels and handlers. With MinScore 1 and ScoreRange 2 they read "1", "2"
            // and "3", and the rest keep their layout state.
            foreach (var v in views)
            {
                v.SetButtonDrawable(Resource.Drawable.whitebutton);
                if (i <= Item.ScoreRange)
                {
                    v.Visibility = ViewStates.Visible;
                    v.Text = (Item.MinScore + i++).ToString();

                    v.CheckedChange += ValidateEvent;
                }
            }
        }

        /// <summary>
        /// Tag values come from the layout, not from this code, and every button needs one because
        /// Tag.ToString() is called on each.
        /// </summary>
        private bool ValidateSmallScore()
        {
            var rbViews = new List<RadioButton>();

            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdScore1));
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdScore2));
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdScore3));
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdScore4));
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdScore5));
            rbViews.Add(FindViewById<RadioButton>(Resource.Id.rdNone));

            // The "-" button counts only when the item is optional; any other checked button is a
            // valid answer.
            return rbViews.Any(b => b.Tag.ToString() == "-"
                                    ? Item.IsOptional && b.Checked
                                    : b.Checked);
        }

        private void SetupLargeScore()
        {
            var spLargeScore = FindViewById<LinearLayout>(Resource.Id.spLargeScore);
            spLargeScore.Visibility = ViewStates.Visible;

            var txtHint = FindViewById<TextView>(Resource.Id.txtHint);
            txtHint.Text =
                $"Please enter a value between {Item.MinScore} and {Item.MaxScore}";

            var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);
            // Holds the accepted range as "min|max", e.g. "1|10".
            txtResponse.Tag = Item.MinScore + "|" + Item.MaxScore;

            // This goes straight to the hosting AuditItemActivity rather than ValidateEvent. In
            // any other context a text change triggers nothing.
            txtResponse.TextChanged += (s, e) => (Context as AuditItemActivity)?.ValidateControls(s, e);
        }

        private bool ValidateLargeScore()
        {
            var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);

            // An optional item may be left blank.
            if (Item.IsOptional && string.IsNullOrWhiteSpace(txtResponse.Text))
                return true;

            var parsable = int.TryParse(txtResponse.Text, out var value);

            // Bounds are inclusive: with a range of 1 to 10, "10" passes while "11" and "abc"
            // fail.
            return parsable && (Item.MaxScore >= value) && value >= Item.MinScore;
        }

        public override bool Validate()
        {
            return Item.IsSmallScore ? ValidateSmallScore() : ValidateLargeScore();
        }

        public void SetResponse(AuditResponseItem response)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            // The stored answer is reduced to a score string; a blank one leaves the controls
            // untouched.
            var score = AuditHelper.GetScoreResponse(response.Response, Item.IsYesNo);

            if (Item.IsSmallScore)
            {
                IList<RadioButton> views = new List<RadioButton>();

                views.Add(FindViewById<RadioButton>(Resource.Id.rdScore1));
                views.Add(FindViewById<RadioButton>(Resource.Id.rdScore2));
                views.Add(FindViewById<RadioButton>(Resource.Id.rdScore3));
                views.Add(FindViewById<RadioButton>(Resource.Id.rdScore4));
                views.Add(FindViewById<RadioButton>(Resource.Id.rdScore5));
                views.Add(FindViewById<RadioButton>(Resource.Id.rdNone));

                if (!string.IsNullOrWhiteSpace(score))
                {
                    var parsable = int.TryParse(score, out var realScore);

                    if (parsable)
                    {
                        // Buttons are matched by the 1-based offset from MinScore: with MinScore 0
                        // and a stored "3", the tag sought is "4".
                        var view = views.FirstOrDefault(b => b.Tag.ToString() == (realScore - Item.MinScore + 1).ToString());

                        if (view != null)
                        {
                            view.Checked = true;
                        }
                    }
                    else
                    {
                        // A non-numeric "-" selects the last entry, rdNone; any other non-number
                        // selects nothing.
                        if (score == "-")
                        {
                            views.Last().Checked = true;
                        }
                    }
                }
            }
            else
            {
                var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);

                if (!string.IsNullOrWhiteSpace(score))
                {
                    txtResponse.Text = score;
                }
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
            if (Item.IsSmallScore)
            {
                IList<RadioButton> views = new List<RadioButton>();

                views.Add(FindViewById<RadioButton>(Resource.Id.rdScore1));
                views.Add(FindViewById<RadioButton>(Resource.Id.rdScore2));
                views.Add(FindViewById<RadioButton>(Resource.Id.rdScore3));
                views.Add(FindViewById<RadioButton>(Resource.Id.rdScore4));
                views.Add(FindViewById<RadioButton>(Resource.Id.rdScore5));
                views.Add(FindViewById<RadioButton>(Resource.Id.rdNone));

                // First throws InvalidOperationException when no button is checked, so this
                // assumes a selection exists.
                var checkedScore = views.First(b => b.Checked);
                // Returns the button's label, which is the score value itself, rather than its
                // tag.
                return checkedScore.Tag.ToString() == "-" ? "-" : checkedScore.Text;
            }

            var txtResponse = FindViewById<EditText>(Resource.Id.txtResponse);
            // Large scores are returned as typed, even outside the range; only Validate checks
            // them.
            return txtResponse.Text;
        }
    }
}
