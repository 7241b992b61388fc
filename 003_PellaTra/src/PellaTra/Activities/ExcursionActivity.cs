/*
 * Lets the user edit the excursion linked to the currently open time record. It loads that
 * excursion, builds one input row per excursion extra-data definition, and on OK writes a TimeX
 * record per definition plus the edited start and end dates. OnCreate must load the excursion
 * before CreateExtraDataItems and RenderDataTables run, because the date rows read its StartDate.
 * RenderDataTables creates the date buttons and the extra-data views that Validate and
 * SaveAndFinish later read back, so both of those depend on rendering having happened. Cancel and
 * a missing excursion both finish with a Canceled result, and a successful save finishes with Ok.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using PellaTra.Controls;
using PellaTra.Db;
using PellaTra.Logic;

namespace PellaTra.Activities
{
    [Activity(WindowSoftInputMode = SoftInput.AdjustResize)]
    public class ExcursionActivity : BaseActivity
    {
        /// <summary>
        /// Extra-data items in definition order; each holds its definition and, once rendered, the
        /// views whose values are validated and saved.
        /// </summary>
        private global::Android.Runtime.JavaList<ExtraDataItem> ExtraDataItems;
        /// <summary>
        /// Both date buttons are created only while rendering the rows; Validate reads their Error
        /// text and SaveAndFinish reads their dates.
        /// </summary>
        private DateButton StartDateButton;
        private DateButton EndDateButton;
        private Excursion Excursion;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                this.ExtraDataItems = new global::Android.Runtime.JavaList<ExtraDataItem>();

                // The excursion is looked up by the open time id, so this screen only has data
                // while a time record is open; null means there is nothing to edit.
                this.Excursion = DbLogic.GetExcursionByTimeId(AlleriaApplication.LoginData.OpenTimeId);

                if (this.Excursion == null)
                {
                    // Cancel/close
                    SetResult(Result.Canceled);
                    Finish();
                    return;
                }

                this.CreateExtraDataItems();
                RenderDataTables();
            }
            catch (Exception ex)
            {
                // Logs against the current employee, then rethrows so the failure still surfaces.
                SharedLogic.LogException(AlleriaApplication.Employee, "ExcursionActivity.OnCreate", ex);
                throw;
            }
        }

        private void CreateExtraDataItems()
        {
            // Only definitions flagged to show on excursions for this site and employee are used;
            // null or empty leaves the list empty and only the two date rows are rendered.
            var timeXDefs = DbLogic.GetTimeXDefs(SharedLogic.TimeXDefFilterEnum.ShowOnExcursion, AlleriaApplication.LoginData.SiteUniqueId, AlleriaApplication.Employee.PeopleUniqueId);
            if (timeXDefs == null || timeXDefs.Count == 0)
            {
                return;
            }

            foreach (var timeXDef in timeXDefs)
            {
                // Definitions whose DataType has no ExtraDataDataTypeEnum member are skipped, so
                // they get neither a row nor a saved TimeX.
                if (!Enum.IsDefined(typeof(ExtraDataDataTypeEnum), timeXDef.DataType))
                {
                    continue;
                }

                this.ExtraDataItems.Add(new ExtraDataItem(timeXDef));
            }
        }

        void RenderDataTables()
        {
            // Set our view from the layout resource
            SetContentView(Resource.Layout.activity_excursion);

            var tableContainer = FindViewById<LinearLayout>(Resource.Id.tableLayout);

            // Render tables
            var tableLayout = new TableLayout(this);
            // i is the insertion index, so rows land in the order added: with two extra-data
            // items, rows 0-3 are the date header and button pairs and rows 4-7 the two label and
            // control pairs.
            var i = 0;

            tableLayout.AddView(LayoutLogic.CreateKeyTableRow(this, Application.Context.GetText(Resource.String.Header_Start_Date)), i); i++;
            tableLayout.AddView(this.CreateStartDateItemRow(), i); i++;

            tableLayout.AddView(LayoutLogic.CreateKeyTableRow(this, Application.Context.GetText(Resource.String.Header_End_Date)), i); i++;
            tableLayout.AddView(this.CreateEndDateItemRow(), i); i++;

            foreach (var extraDataItem in this.ExtraDataItems)
            {
                // Each item adds a label row then a control row; CreateExtraDataTableRow fills the
                // item's views, which the validate and save steps later cast back according to
                // control type.
                var row = LayoutLogic.CreateKeyTableRow(this, extraDataItem.TimeXDef.DataLabel);
                tableLayout.AddView(row, i);
                i++;

                // Get the extraData's List
                var extraDataLists = DbLogic.GetTimeXDefLists(extraDataItem.TimeXDef.TimeXDefId);

                // Create the Row, assigns its views, and bind its values to the row
                var tr = ExtraDataLogic.CreateExtraDataTableRow(this, extraDataItem, extraDataLists);

                tableLayout.AddView(tr, i);
                i++;
            }

            // Render and wire up buttons
            tableContainer.AddView(tableLayout);
            var btnOK = FindViewById<Button>(Resource.Id.btn_ok);
            var btnCancel = FindViewById<Button>(Resource.Id.btn_cancel);

            // Handlers are attached only after SetContentView, because both buttons come from the
            // activity_excursion layout.
            btnOK.Click += BtnOK_Click;
            btnCancel.Click += BtnCancel_Click;
        }

        private TableRow CreateStartDateItemRow()
        {
            var tableRow = new TableRow(this);

            // The start button opens on the stored start date and cannot go earlier than the login
            // time.
            this.StartDateButton = new DateButton(this) { LayoutParameters = LayoutLogic.GetRowLayoutParamsForSingleFullView(this) };
            this.StartDateButton.Initialise(
                    p_FragmentManager: this.SupportFragmentManager,
                    p_DateTime: Excursion.StartDate,
                    p_MinDateTime: AlleriaApplication.LoginData.LoggedInDateTime,
                    p_MaxDateTime: DateTime.MaxValue,
                    p_DateButtonType: DateButton.DateButtonTypeEnum.DateTimeSingleLine,
                    p_DateButtonResourceId: Resource.Array.datebutton_labels_start_date);

            tableRow.AddView(this.StartDateButton);

            return tableRow;
        }

        private TableRow CreateEndDateItemRow()
        {
            var tableRow = new TableRow(this);

            // The end button defaults to the current time passed through CommonLogic.Fixed and
            // cannot go earlier than the excursion start.
            this.EndDateButton = new DateButton(this) { LayoutParameters = LayoutLogic.GetRowLayoutParamsForSingleFullView(this) };
            this.EndDateButton.Initialise(
                    p_FragmentManager: this.SupportFragmentManager,
                    p_DateTime: CommonLogic.Fixed(DateTime.Now),
                    p_MinDateTime: Excursion.StartDate,
                    p_MaxDateTime: DateTime.MaxValue,
                    p_DateButtonType: DateButton.DateButtonTypeEnum.DateTimeSingleLine,
                    p_DateButtonResourceId: Resource.Array.datebutton_labels_end_date);

            tableRow.AddView(this.EndDateButton);

            return tableRow;
        }

        void BtnCancel_Click(object sender, EventArgs e)
        {
            SetResult(Result.Canceled);
            Finish();
        }

        private void SaveAndFinish()
        {
            // Validation runs first; on failure nothing is saved and the activity stays open so
            // the field errors remain visible.
            if (!this.Validate())
            {
                return;
            } 

            // Save Extra Data
            foreach (var extraDataItem in this.ExtraDataItems)
            {
                // One TimeX per item, tied to the open time, its definition and this excursion;
                // the switch below sets its value by control type.
                var timex = new Db.TimeX { TimeId = AlleriaApplication.LoginData.OpenTimeId, TimeXDefId = extraDataItem.TimeXDef.TimeXDefId, DataInOut = 1 };

                timex.DataCode = extraDataItem.TimeXDef.DataLabel;
                timex.TimeXDefListId = null;
                timex.ExcursionId = this.Excursion.ExcursionId;

                switch (extraDataItem.ExtraDataControlType)
                {
                    case ExtraDataControlTypeEnum.Text:
                        var editText = (EditText)extraDataItem.PrimaryView;
                        if (editText.Error != string.Empty)
                        {
                            // Blank text is replaced by the definition's MinValue formatted with
                            // invariant culture, so a MinValue of 0 saves "0".
                            timex.DataValue = editText.Text.Trim();
                            if (timex.DataValue == "")
                            {
                                timex.DataValue = extraDataItem.TimeXDef.MinValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                        break;

                    case ExtraDataControlTypeEnum.Number:
                        var numericSpinner = (Spinner)extraDataItem.PrimaryView;
                        // The spinner's selected entry text is stored as it is.
                        timex.DataValue = numericSpinner.SelectedItem.ToString();
                        break;

                    case ExtraDataControlTypeEnum.List:
                        var listSpinner = (Spinner)extraDataItem.PrimaryView;
                        // The selected text is mapped back to its list entry, and that entry's
                        // Value is stored with invariant formatting.
                        var selectedtimeXDefList = DbLogic.GetTimeXDefListByText(timex.TimeXDefId, listSpinner.SelectedItem.ToString());
                        timex.TimeXDefListId = null;
                        timex.DataValue = selectedtimeXDefList.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        break;

                    case ExtraDataControlTypeEnum.ListWithValue:
                        var listSpinnerWithValue = (Spinner)extraDataItem.PrimaryView;
                        var editedValue = (EditText)extraDataItem.SecondaryView;
                        // Here both the chosen list entry's id and the trimmed free text from the
                        // secondary view are stored.
                        var selectedtimeXDefListWithValue = DbLogic.GetTimeXDefListByText(timex.TimeXDefId, listSpinnerWithValue.SelectedItem.ToString());
                        timex.TimeXDefListId = selectedtimeXDefListWithValue.TimeXDefListId;
                        timex.DataValue = editedValue.Text.Trim();
                        break;
                }

                // Records are saved item by item, so an exception partway leaves the earlier TimeX
                // rows written and the excursion dates unchanged.
                DbLogic.SaveTimeX(timex);
            }

            // Save start/end date
            this.Excursion.StartDate = this.StartDateButton.GetDate();
            this.Excursion.EndDate = this.EndDateButton.GetDate();
            // Clearing IsInSync marks the excursion as changed locally before it is saved.
            this.Excursion.IsInSync = false;
            DbLogic.SaveExcursion(this.Excursion);

            SetResult(Result.Ok);
            Finish();
        }

        void BtnOK_Click(object sender, EventArgs e)
        {
            try
            {
                this.SaveAndFinish();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "ExcursionActivity.OKButton_Click", ex);
                throw;
            }
        }

        bool Validate()
        {
            var valid = true;

            foreach (var extraDataItem in this.ExtraDataItems)
            {
                // Needs validation if TextBox and has a value MaxValue
                var primaryViewEditText = extraDataItem.PrimaryView as EditText;
                if (primaryViewEditText != null)
                {
                    // &= is used rather than && so every field is checked and each failing field
                    // gets its own error shown, not just the first one.
                    valid &= ValidateEditText(extraDataItem, primaryViewEditText);
                }

                var secondaryViewEditText = extraDataItem.SecondaryView as EditText;
                if (secondaryViewEditText != null)
                {
                    valid &= ValidateEditText(extraDataItem, secondaryViewEditText);
                }
            }

            // Each date button counts as valid only when its error text is null or empty.
            valid &= string.IsNullOrEmpty(StartDateButton.Error);
            valid &= string.IsNullOrEmpty(EndDateButton.Error);

            return valid;
        }

        private static bool ValidateEditText(ExtraDataItem extraDataItem, EditText editText)
        {
            // An error already on the field fails it without parsing again.
            if (!string.IsNullOrWhiteSpace(editText.Error))
            {
                return false;
            }

            // Text-type definitions have no range check.
            if (extraDataItem.TimeXDef.DataType == (int)ExtraDataDataTypeEnum.Text)
            {
                return true;
            }

            decimal dValue;
            // A failed parse leaves dValue at 0, so non-numeric text passes only when 0 lies
            // within the range.
            decimal.TryParse(editText.Text, out dValue);
            // Bounds are inclusive: with MinValue 1 and MaxValue 10, "10" passes and "11" sets
            // "Must be between 1 and 10".
            if (dValue < (decimal)extraDataItem.TimeXDef.MinValue || dValue > (decimal)extraDataItem.TimeXDef.MaxValue)
            {
                editText.Error = "Must be between " + extraDataItem.TimeXDef.MinValue + " and " + extraDataItem.TimeXDef.MaxValue;
                return false;
            }

            return true;
        }
    }
}
