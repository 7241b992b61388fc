/*
 * A button that shows a date or a date and time and lets the user change it through pickers.
 * Initialise must be called first: it sets the allowed range, the display type, the error text or
 * picker titles, and the starting value, which is shown without validation. A click opens a date
 * picker. For DateOnly the picked day is set at once; otherwise a time picker follows, and its
 * time is added to the picked day. Each value the user picks is checked against the range, and an
 * out-of-range value sets the button's Error.
 */
using System;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Widget;
using PellaTra.Logic;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace PellaTra.Controls
{
    public class DateButton : Button
    {
        public enum DateButtonTypeEnum
        {
            DateOnly,
            ShortDateTimeTwoLines,
            DateTimeSingleLine
        }

        private DateTime SelectedDateTime;
        /// <summary>
        /// Holds the day picked in the date dialog until the time dialog returns.
        /// </summary>
        private DateTime PickedDate;
        private DateTime MinDateTime;
        private DateTime MaxDateTime;
        private DateButtonTypeEnum DateButtonType;
        private string ErrorMessage;
        private string[] PickerTitles;

        public DateButton(Context context) : base(context)
        {
            Click += DateButton_Click;
        }

        public DateButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Click += DateButton_Click;
        }

        // p_DateButtonResourceId: a string shown as the error when the date is out of range,
        // or a string array of the date and time picker titles
        public void Initialise(FragmentManager p_FragmentManager, DateTime p_DateTime, DateTime p_MinDateTime, DateTime p_MaxDateTime, DateButtonTypeEnum p_DateButtonType, int p_DateButtonResourceId)
        {
            MinDateTime = p_MinDateTime;
            MaxDateTime = p_MaxDateTime;
            DateButtonType = p_DateButtonType;

            // The resource's kind is read from its full name: a name containing ":array/" supplies
            // picker titles, and any other resource is read as the error text.
            if (Resources.GetResourceName(p_DateButtonResourceId).Contains(":array/"))
            {
                PickerTitles = Resources.GetStringArray(p_DateButtonResourceId);
                // When titles are given, the error text comes from a fixed string resource
                // instead.
                ErrorMessage = Context.GetString(Resource.String.AttemptedValve);
            }
            else
            {
                PickerTitles = null;
                ErrorMessage = Context.GetString(p_DateButtonResourceId);
            }

            // The starting value is not range-checked, and any previous error is cleared.
            SetDate(p_DateTime, false);
        }

        public DateTime GetDate()
        {
            return SelectedDateTime;
        }

        private void SetDate(DateTime dateTime, bool validate)
        {
            // DateOnly drops the time of day, so a value at 14:30 is kept as midnight of the same
            // day.
            SelectedDateTime = DateButtonType == DateButtonTypeEnum.DateOnly ? dateTime.Date : dateTime;

            switch (DateButtonType)
            {
                case DateButtonTypeEnum.DateOnly:
                    // In these formats '/' is the current culture's date separator, so it may not
                    // print as a slash. HH gives 24-hour time.
                    Text = SelectedDateTime.ToString("dd/MM/yyyy");
                    break;
                case DateButtonTypeEnum.ShortDateTimeTwoLines:
                    Text = SelectedDateTime.ToString("ddd dd/MM") + "\n" + SelectedDateTime.ToString("HH:mm");
                    break;
                default:
                    Text = SelectedDateTime.ToString("dd/MM/yyyy HH:mm");
                    break;
            }

            if (!validate)
            {
                Error = null;
                return;
            }

            // DateOnly compares against the dates of the limits, so the min and max days are
            // allowed whatever their times. The other types compare full timestamps.
            var outOfRange = DateButtonType == DateButtonTypeEnum.DateOnly
                ? SelectedDateTime < MinDateTime.Date || SelectedDateTime > MaxDateTime.Date
                : SelectedDateTime < MinDateTime || SelectedDateTime > MaxDateTime;

            Error = outOfRange ? ErrorMessage : null;
        }

        private void DateButton_Click(object sender, EventArgs e)
        {
            try
            {
                // A disabled button opens no picker.
                if (!Enabled)
                {
                    return;
                }

                // Android's date picker counts months from 0, hence Month - 1. The picker opens on
                // the current value.
                var dialog = new DatePickerDialog(Context, OnDateSet, SelectedDateTime.Year, SelectedDateTime.Month - 1, SelectedDateTime.Day);
                // Titles are optional. The first one titles the date picker.
                if (PickerTitles != null && PickerTitles.Length > 0)
                {
                    dialog.SetTitle(PickerTitles[0]);
                }
                dialog.Show();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "DateButton.DateButton_Click", ex);
                throw;
            }
        }

        private void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            PickedDate = e.Date.Date;

            if (DateButtonType == DateButtonTypeEnum.DateOnly)
            {
                SetDate(PickedDate, true);
                return;
            }

            // The time picker opens on the current value's hour and minute, in 24-hour mode.
            var dialog = new TimePickerDialog(Context, OnTimeSet, SelectedDateTime.Hour, SelectedDateTime.Minute, true);
            if (PickerTitles != null && PickerTitles.Length > 1)
            {
                dialog.SetTitle(PickerTitles[1]);
            }
            dialog.Show();
        }

        private void OnTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            // The picked time is added to the picked day with seconds set to 0: 18:05 adds 18
            // hours and 5 minutes to midnight of that day.
            SetDate(PickedDate.Add(new TimeSpan(e.HourOfDay, e.Minute, 0)), true);
        }
    }
}
