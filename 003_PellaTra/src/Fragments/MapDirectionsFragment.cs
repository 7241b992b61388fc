/*
 * Shows driving directions from the current position to a site, as a list with a summary row.
 * OnCreateView takes the site name from the hosting activity's intent. SetDirections stores a
 * directions response and schedules SetupList on the UI thread. SetupList either shows an error
 * text, or lists a distance-and-time header followed by the route's steps and its attribution. The
 * SiteName and Directions fields carry state from those calls into SetupList.
 */
using Android.OS;
using Android.Runtime;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using BrataNor;
using static BrataNor.Models.DirectionsResult;
using PellaTra.Interfaces;
using PellaTra.ListAdapters;
using PellaTra.Logic;
using System;
using System.Collections.Generic;

namespace PellaTra.Fragments
{
    public class MapDirectionsFragment : FragmentBase, IMappingCallback
    {
        private string SiteName;

        private DirectionsResponse Directions;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                View view = inflater.Inflate(Resource.Layout.page_map_directions, container, false);

                try
                {
                    // A missing extra gives null rather than an exception. The fallback name is
                    // used only when reading the intent throws.
                    SiteName = this.Activity.Intent.GetStringExtra(@"SiteName");
                }
                catch
                {
                    SiteName = "(Unknown)";
                }

                var menuButton = view.FindViewById<ImageButton>(Resource.Id.menu_toggle);

                #region Set Event Handlers

                menuButton.Click += (object sender, EventArgs e) =>
                {
                    ((IParentCallback)this.Activity).RequestShowOptionsMenu();
                };

                #endregion

                return view;
            }
            catch(Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MapDirectionsFragment.OnCreateView", ex);
                throw;
            }
        }

        private void SetupList()
        {
            try
            {
                // SetupList can run before the view exists or when no employee is set, and then it
                // does nothing.
                if (this.View == null || AlleriaApplication.Employee == null)
                {
                    return;
                }

                var dirList = this.View.FindViewById<ListView>(Resource.Id.directions_listview);

                var progressBar = this.View.FindViewById<ProgressBar>(Resource.Id.directions_progress_bar);

                var textAttribution = this.View.FindViewById<TextView>(Resource.Id.directions_attribution);

                if (dirList == null)
                {
                    return;
                }

                // A null response or any result other than OK shows the error text and hides the
                // list, progress bar and attribution.
                if (Directions == null || Directions.Result != GoogleResultEnum.OK)
                {
                    this.View.FindViewById<TextView>(Resource.Id.directions_text_error).Visibility = ViewStates.Visible;

                    dirList.Visibility = ViewStates.Gone;

                    progressBar.Visibility = ViewStates.Gone;

                    textAttribution.Visibility = ViewStates.Gone;

                    return;
                }

                // Only the first leg of the first route is listed.
                List<Step> steps = Directions.ResultDirections.routes[0].legs[0].steps;

                var dir = new JavaList<Step>();

                // TravelTime is taken as minutes, and TimeSpan splits them up. For example, 135
                // gives Hours 2 and Minutes 15 in the label below.
                var distanceTime = new TimeSpan(0, Convert.ToInt32(Directions.TravelTime), 0);

                string time = @"<b>From here to " + SiteName + @":</b><br/>";

                // The unit label is " kms" for Km and " miles" for any other unit.
                time += Directions.Distance.ToString() + (Directions.UnitOfMeasure == UnitOfMeasureEnum.Km ? " kms" : " miles");

                time += string.Format(" ({0} {1} {2} {3})", distanceTime.Hours, this.Activity.GetText(Resource.String.directions_hh), distanceTime.Minutes, this.Activity.GetText(Resource.String.directions_mm));

                // The summary is added as the first row, as a Step that has only its instruction
                // text set, ahead of the real steps.
                dir.Add(new Step() { html_instructions = time });

                foreach (var item in steps)
                {
                    dir.Add(item);
                }

                MapDirectionsDetailAdapter dirAdapter = new MapDirectionsDetailAdapter(this.Activity, dir);

                dirList.Adapter = dirAdapter;

                // The attribution text comes from the same first route whose steps are listed.
                textAttribution.Text = Directions.ResultDirections.routes[0].copyrights;

                this.View.FindViewById<TextView>(Resource.Id.directions_text_error).Visibility = ViewStates.Gone;

                dirList.Visibility = ViewStates.Visible;

                progressBar.Visibility = ViewStates.Gone;
            }
            catch(Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MapDirectionsFragment.SetupList", ex);
                throw;
            }
        }

        public void SetDirections(DirectionsResponse directions)
        {
            this.Directions = directions;

            // SetupList changes views, so it is posted to the UI thread whatever thread calls
            // SetDirections.
            this.Activity.RunOnUiThread(SetupList);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                // The help item is added disabled when no helpdesk number is configured.
                IMenuItem helpitem = menu.Add(0, (int)MenuItemEnum.PhoneHelpdesk, 1, Resource.String.option_fait_help);

                helpitem.SetIcon(Android.Resource.Drawable.IcMenuHelp);

                if (string.IsNullOrEmpty(SharedLogic.HelpdeskNumber))
                {
                    helpitem.SetEnabled(false);
                }

            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MapDirectionsFragment.OnCreateOptionsMenu", ex);
                throw;
            }

            base.OnCreateOptionsMenu(menu, inflater);
        }
    }
}
