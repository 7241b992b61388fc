/*
 * Builds the Android input row for one extra-data item and stores the created controls back on
 * that item. CreateExtraDataTableRow chooses the control from the item's definition. With no
 * option list it uses the data type and maximum value to pick a number spinner, a numeric box or a
 * multi-line box. With options it builds a spinner of their texts, which may be paired with a
 * prompted value box. The private Create helpers each build one widget with shared styling and,
 * unless told not to, full-row layout parameters.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Hardware;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PellaTra.Activities;
using PellaTra.Extensions;
using PellaTra.Fragments;
using PellaTra.Helpers;
using Java.IO;
using Java.Lang;
using zalbeRex.Helpers;
using Newtonsoft.Json;
using Orientation = Android.Widget.Orientation;
using File = Java.IO.File;
using String = System.String;
using Android.Text;
using PellaTra.Db;


namespace PellaTra.Logic
{
    internal static class ExtraDataLogic
    {
        #region LAYOUT

        /// <summary>
        /// Returns a new TableRow holding the controls and changes the item so that PrimaryView,
        /// and for prompted lists SecondaryView, point at the widgets inside the row. A null or
        /// empty option list means free entry governed by the item's TimeXDef.
        /// </summary>
        public static TableRow CreateExtraDataTableRow(Activity Activity, ExtraDataItem ExtraDataItem, JavaList<TimeXDefList> TimeXDefList)
        {
            // Full row + single full width text box
            // Full row + list of options

            // Create the parent Table Row
            var myRow = new TableRow(Activity);

            var itemTimeXDef = ExtraDataItem.TimeXDef;

            // Add the extra view items

            // Check if it is a free for all data type
            if (TimeXDefList == null || TimeXDefList.Count == 0)
            {
                // Only Number, DecimalNumber and Text are handled here. Any other data type yields
                // an empty row and leaves the item's views and control type as they were.
                switch ((ExtraDataDataTypeEnum)itemTimeXDef.DataType)
                {
                    case ExtraDataDataTypeEnum.Number:
                    case ExtraDataDataTypeEnum.DecimalNumber:
                        // Small ranges become a spinner of every whole value from MinValue to
                        // MaxValue inclusive. For example, MinValue 1 and MaxValue 5 give an array
                        // of length 5 holding 1 to 5. This also applies to DecimalNumber, so that
                        // spinner offers whole numbers only.
                        if (itemTimeXDef.MaxValue <= 10)
                        {
                            // Create a spinner
                            var myNumericArray = new int[itemTimeXDef.MaxValue + 1 - itemTimeXDef.MinValue];
                            for (int mv = 0; mv < myNumericArray.Length; mv++)
                            {
                                myNumericArray[mv] = itemTimeXDef.MinValue + mv;
                            }
                            var mySpinner = ExtraDataLogic.CreateSpinner(Activity, myNumericArray);
                            myRow.AddView(mySpinner);

                            ExtraDataItem.PrimaryView = mySpinner;
                            ExtraDataItem.ExtraDataControlType = ExtraDataControlTypeEnum.Number;
                        }
                        else
                        {
                            // Create a filtered text box
                            var myText = ExtraDataLogic.CreateNumberText(Activity);
                            myRow.AddView(myText);

                            ExtraDataItem.PrimaryView = myText;
                            // The numeric box is recorded as Text, not Number, so the control type
                            // describes the widget built rather than the data type.
                            ExtraDataItem.ExtraDataControlType = ExtraDataControlTypeEnum.Text;
                        }
                        break;
                    case ExtraDataDataTypeEnum.Text:
                        // Create a free text box
                        var myText2 = ExtraDataLogic.CreateMultiText(Activity);
                        myRow.AddView(myText2);

                        ExtraDataItem.PrimaryView = myText2;
                        ExtraDataItem.ExtraDataControlType = ExtraDataControlTypeEnum.Text;
                        break;
                }
            }
            else
            {
                // We have a list of items to choose from
                var myArray = TimeXDefList.Select(p => p.Text).ToArray();
                // Spinner entries are the options' Text values in list order, so a spinner
                // position matches the same index in TimeXDefList. When ListPromptForValue is set,
                // the spinner and a value box are stacked in a vertical LinearLayout that alone
                // takes the full-row layout, which is why both children are built with ApplyLayout
                // false.
                if (itemTimeXDef.ListPromptForValue)
                {
                    var myRow2View = new LinearLayout(Activity) { LayoutParameters = LayoutLogic.GetRowLayoutParamsForSingleFullView(Activity), Orientation = Orientation.Vertical };

                    // Create a spinner
                    var mySpinner = ExtraDataLogic.CreateSpinner(Activity, myArray, ApplyLayout: false);

                    // Create a filtered text box
                    EditText myText;
                    // The value box follows the definition's data type: numeric input with
                    // validation for Number and DecimalNumber, and a 50-character plain box for
                    // anything else.
                    if (itemTimeXDef.DataType == (int)ExtraDataDataTypeEnum.Number || itemTimeXDef.DataType == (int)ExtraDataDataTypeEnum.DecimalNumber)
                    {
                        myText = ExtraDataLogic.CreateNumberText(Activity, ApplyLayout: false);
                    }
                    else
                    {
                        myText = ExtraDataLogic.CreateSingleText(Activity, ApplyLayout: false);
                    }
                    // The hint shows ListPromptText while the box is empty.
                    myText.Hint = itemTimeXDef.ListPromptText;

                    myRow2View.AddView(mySpinner);
                    myRow2View.AddView(myText);

                    myRow.AddView(myRow2View);

                    // This is the only branch that sets SecondaryView, with the spinner as primary
                    // and the typed value as secondary.
                    ExtraDataItem.PrimaryView = mySpinner;
                    ExtraDataItem.SecondaryView = myText;
                    ExtraDataItem.ExtraDataControlType = ExtraDataControlTypeEnum.ListWithValue;

                }
                else
                {
                    // Just a plain list view
                    var mySpinner = ExtraDataLogic.CreateSpinner(Activity, myArray);
                    myRow.AddView(mySpinner);

                    ExtraDataItem.PrimaryView = mySpinner;
                    ExtraDataItem.ExtraDataControlType = ExtraDataControlTypeEnum.List;
                }
            }

            return myRow;
        }
        
        /// <summary>
        /// Generic so that both the int range array and the option strings can feed the adapter.
        /// Items show through spinner_layout and open in spinner_dropdown_layout. Passing
        /// ApplyLayout false leaves the layout parameters to the parent container.
        /// </summary>
        private static Android.Widget.Spinner CreateSpinner<T>(Activity Activity, T[] Data, bool ApplyLayout = true)
        {
            var myArrayAdapter = new ArrayAdapter<T>(Activity, Resource.Layout.spinner_layout, Data);
            myArrayAdapter.SetDropDownViewResource(Resource.Layout.spinner_dropdown_layout);

            var mySpinner = new Android.Widget.Spinner(Activity) { Adapter = myArrayAdapter };

            if (ApplyLayout)
            {
                mySpinner.LayoutParameters = LayoutLogic.GetRowLayoutParamsForSingleFullView(Activity);
            }

            return mySpinner;
        }

        private static EditText CreateNumberText(Activity Activity, bool ApplyLayout = true)
        {
            // Entry is capped at 10 characters. The input type gives a numeric keyboard that
            // allows a decimal point; no sign flag is set.
            var myMaxLengthFilter = new InputFilterLengthFilter(10);
            var MyText = new EditText(Activity) { InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal };
            AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(MyText, Resource.Style.LabelSmall);
            MyText.SetBackgroundResource(Resource.Drawable.edit_text_border);
            MyText.SetFilters(new IInputFilter[] { myMaxLengthFilter });
            if (ApplyLayout)
            {
                MyText.LayoutParameters = LayoutLogic.GetRowLayoutParamsForSingleFullView(Activity);
            }
            // Validation runs on every edit. Non-empty text that decimal.TryParse rejects shows
            // the localized error, and parsable text clears it. Empty or null text skips both
            // branches.
            MyText.TextChanged += (sender, args) =>
            {
                if (args.Text != null && args.Text.ToString() != string.Empty)
                {
                    if (!decimal.TryParse(args.Text.ToString(), out _))
                    {
                        MyText.Error = Activity.GetText(Resource.String.ENTER_A_VALID_NUMBER);
                    }
                    else
                    {
                        MyText.Error = null;
                    }
                }
            };

            return MyText;
        }

        private static EditText CreateMultiText(Activity Activity, bool ApplyLayout = true)
        {
            // Free text is capped at 255 characters.
            var myMaxLengthFilter = new InputFilterLengthFilter(255);
            var MyText = new EditText(Activity) { InputType = Android.Text.InputTypes.ClassText };
            AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(MyText, Resource.Style.LabelSmall);
            MyText.SetBackgroundResource(Resource.Drawable.edit_text_border);
            MyText.SetFilters(new IInputFilter[] { myMaxLengthFilter });
            if (ApplyLayout)
            {
                MyText.LayoutParameters = LayoutLogic.GetRowLayoutParamsForSingleFullView(Activity);
            }
            // Shown as four lines, top-aligned, with horizontal scrolling off so that long input
            // wraps inside the box.
            MyText.SetLines(4);
            MyText.Gravity = GravityFlags.Top;
            MyText.SetHorizontallyScrolling(false);

            return MyText;
        }

        private static EditText CreateSingleText(Activity Activity, bool ApplyLayout = true)
        {
            // Single-line entry capped at 50 characters. No InputType is set, so the EditText
            // default applies. Here it is used only as the value box beside a prompted list.
            var myMaxLengthFilter = new InputFilterLengthFilter(50);
            var MyText = new EditText(Activity);
            AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(MyText, Resource.Style.LabelSmall);
            MyText.SetBackgroundResource(Resource.Drawable.edit_text_border);
            MyText.SetFilters(new IInputFilter[] { myMaxLengthFilter });
            if (ApplyLayout)
            {
                MyText.LayoutParameters = LayoutLogic.GetRowLayoutParamsForSingleFullView(Activity);
            }

            return MyText;
        }



        #endregion

    }
}
