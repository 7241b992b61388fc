/*
 * Shows one week of timesheets and a switchable totals summary for the signed-in employee, with
 * paging handed to a timesheet controller. OnCreateView creates a TimesheetController with this
 * fragment as its native side, sets it to the start of the current week, loads the timesheets as
 * its source, and then builds the controls. The Previous and Next buttons call the controller's
 * Back and Next. EnableBackButton and EnableNextButton let the button state be switched on or off
 * from outside. ViewSwitcher holds two children: child 0 is the timesheet view and child 1 is the
 * totals list that BindTotalView fills from extra data.
 */
using Android.OS;
using Android.Runtime;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using zalbeRex;
using static zalbeRex.Constants;
using zalbeRex.Controller;
using zalbeRex.Interfaces.Controllers;
using zalbeRex.Interfaces.Controls;
using zalbeRex.Interfaces.Timesheet;
using zalbeRex.Objects;
using PellaTra.Activities;
using PellaTra.Interfaces;
using PellaTra.ListAdapters;
using PellaTra.Logic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PellaTra.Fragments
{
    public partial class MainTimesheetFragment : FragmentBase, IFragmentCallback, ITimesheetNativeController
    {
        public ITimesheetController Controller { get; set; }

        public ListView LstExtraDataSummary { get; private set; }

        public ViewSwitcher ViewSwitcher { get; private set; }

        public IControlAlleriaImageButton ImgBtnPrevious { get; private set; }

        public TextView TxtHeader { get; private set; }

        public IControlAlleriaImageButton ImgBtnNext { get; private set; }

        public ITimesheetExpandable ExpandableList { get; private set; }

        public TextView TxtTotalsHeader { get; private set; }

        public TextView TxtTotalDuration { get; private set; }

        public TextView TxtTotalExpectedDuration { get; private set; }

        public IControlAlleriaButton BtnShowTotal { get; private set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                //We just created a view so save the current date context;
                var view = inflater.Inflate(Resource.Layout.page_main_timesheet, container, false);

                // The controller must exist before SetDate and SetSource, because both go through
                // it; the controls are built last.
                Controller = new TimesheetController(this);

                // The date is the first day of the week containing today, by the controller's
                // StartDayOfWeek. For example, with a Monday start, a Thursday gives the Monday
                // three days earlier.
                Controller.SetDate(Common.StartOfWeek(DateTime.Now.Date, Controller.StartDayOfWeek));

                Controller.SetSource(this.GetTimesheets<TimesheetDto>());

                this.BuildControls(view);
                
                return view;
            }
            catch(Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainTimesheetFragment.OnCreateView", ex);
                // The exception is logged and then rethrown, so view creation still fails instead
                // of returning a null view.
                throw;
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                IMenuItem gpsitem = menu.Add(0, (int)MenuItemEnum.SyncNow, 1, Resource.String.option_location);

                gpsitem.SetIcon(Android.Resource.Drawable.IcMenuMyLocation);

                IMenuItem helpitem = menu.Add(0, (int)MenuItemEnum.PhoneHelpdesk, 2, Resource.String.option_fait_help);

                helpitem.SetIcon(Android.Resource.Drawable.IcMenuHelp);

                if (string.IsNullOrEmpty(SharedLogic.HelpdeskNumber))
                {
                    helpitem.SetEnabled(false);
                }

                IMenuItem exititem = menu.Add(0, (int)MenuItemEnum.Settings, 3, Resource.String.option_exit);

                exititem.SetIcon(Android.Resource.Drawable.IcMenuCloseClearCancel);
            }
            catch(Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainTimesheetFragment.OnCreateOptionsMenu", ex);
                throw;
            }

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnShortBackPress()
        {
            try
            {
                // On the totals child (1), back steps to the timesheet child and returns false. On
                // child 0 it returns true and leaves the switcher alone.
                if(this.ViewSwitcher.DisplayedChild == 1)
                {
                    this.ViewSwitcher.ShowPrevious();
                    return false;
                }

                return true;
            }
            catch(Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainTimesheetFragment.OnShortBackPress", ex);
                throw;
            }
        }

        public void EnableBackButton(bool enabled)
        {
            // Until the button property has been assigned, the enable request is skipped instead
            // of throwing.
            if(this.ImgBtnPrevious != null) this.ImgBtnPrevious.SetEnabled(enabled);
        }

        public void EnableNextButton(bool enabled)
        {
            if (this.ImgBtnNext !=  null) this.ImgBtnNext.SetEnabled(enabled);
        }

        private void BindTotalView(IQueryable<TimesheetDto> source, string header)
        {
           
            // A null or whitespace header leaves whatever header text was shown before.
            if (!string.IsNullOrWhiteSpace(header))
            {
                TxtTotalsHeader.Text = header;
            }
                       
            JavaList<TimesheetExtraDataSummaryDetail> exList = new JavaList<TimesheetExtraDataSummaryDetail>();

            foreach (IList<ExtraDataDto> exds in source.Select(s => s.ExtraDatas))
            {
                foreach (ExtraDataDto exd in exds)
                {
                    // Rows are keyed by type, prompt and login flag together. Two entries with the
                    // same type and prompt, one at login and one at logout, give two separate
                    // rows.
                    var summaryDetail = exList.FirstOrDefault(r => r.ExtraDataType == exd.ExtraDataType && r.Prompt == exd.Prompt && r.IsLogin == exd.IsLogin);

                    if (summaryDetail == null)
                    {
                        summaryDetail = new TimesheetExtraDataSummaryDetail(exd.ExtraDataType, exd.Prompt, exd.IsLogin);
                        exList.Add(summaryDetail);
                    }

                    // Every value is added to its matched row, including the value that created
                    // the row.
                    summaryDetail.AddValue(exd.Value);                                       
                }
            }

            // A new adapter replaces the old one on each call, so rows from an earlier summary are
            // not kept.
            LstExtraDataSummary.Adapter = new TimesheetExtraDataSummaryAdapter(Activity, exList);
        }

        public void OnFocus()
        {

        }

        public void OnBlur()
        {
        }

        private void ImgBtnSettings_Click(object sender, EventArgs e)
        {
            (this.Activity as IParentCallback)?.RequestShowOptionsMenu();
        }

        private void ShowTotals(object sender, EventArgs e)
        {
            // Weekly totals are always built from the controller's whole-week source.
            BindTotalView(this.Controller.WeeklySource, "Weekly Totals");

            // ViewSwitcher.ShowNext wraps past the last child, so this guard stops a second tap
            // from flipping back to child 0.
            if (ViewSwitcher.DisplayedChild != 1)
            {
                this.ViewSwitcher.ShowNext();
            }   
        }

        private void ImgBtnPrevious_Click(object sender, EventArgs e)
        {
            this.Controller.Back();
        }

        private void ImgBtnNext_Click(object sender, EventArgs e)
        {
            this.Controller.Next();
        }

        private void ShowSummary(IList<TimesheetDto> timesheets, string header)
        {
            // AsQueryable lets a plain list use the same binding as the weekly totals.
            BindTotalView(timesheets.AsQueryable(), header);

            this.ViewSwitcher.ShowNext();
        }
    }
}
