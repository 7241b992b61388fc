/*
 * Binds a list of Schedule records to ListView rows built from schedule_summary, reusing each row
 * through a view holder kept in the row's Tag. Each row shows a site name and a start-and-duration
 * line. Its background colour depends on whether the schedule has a matched time, has already
 * ended or was updated, and a ScheduleId of 0 is shown as an unstructured entry. When Selectable
 * is set, a radio button is shown and checked only on the row whose position equals
 * SelectedPosition; the adapter does not redraw by itself when that field changes.
 */
using System;
using PellaTra.Activities;
using PellaTra.Logic;
using Android.App;
using Android.Views;
using Android.Widget;
using PellaTra.Db;
using Java.Lang;
using PellaTra.ViewHolders;
using String = System.String;
using Object = Java.Lang.Object;
using Android.Runtime;

namespace PellaTra.ListAdapters
{
    class ScheduleSummaryAdapter : BaseAdapter
    {
	    readonly Activity Activity;
        readonly JavaList<Schedule> Objects;
        readonly bool Selectable;

	    /// <summary>
	    /// A value of -1 means no row is selected, since no position equals -1, so every radio
	    /// button stays unchecked.
	    /// </summary>
	    public int SelectedPosition = -1;

        public ScheduleSummaryAdapter(Activity activity, JavaList<Schedule> objects, bool selectable)
        {
            Activity = activity;
            Objects = objects;
            Selectable = selectable;
        }


        public override Object GetItem(int position)
        {
            return Objects[position].ToJavaObject();
        }

        public override long GetItemId(int position)
        {
            // Unstructured items all report id 0 here, because their ScheduleId is 0.
            return Objects[position].ScheduleId;
        }

        public override int Count => Objects.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ScheduleSummaryViewHolder holder = null;

            // Reuses the recycled row when one is given; the cast requires the root of the
            // schedule_summary layout to be a RelativeLayout.
            var view = (RelativeLayout)(convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.schedule_summary, parent, false));
            if (convertView == null)
            {
                holder = new ScheduleSummaryViewHolder 
                {
                    RbSelected = view.FindViewById<RadioButton>(Resource.Id.rbSelected ),
                    LnlColour = view.FindViewById<LinearLayout>(Resource.Id.lnlColour),
                    TxtSite   = view.FindViewById<TextView>(Resource.Id.txtSite),
                    TxtStart  = view.FindViewById<TextView>(Resource.Id.txtStart)
                };
                // Keeping the holder in Tag lets recycled rows skip the FindViewById lookups on
                // later calls.
                view.Tag = holder;
            }
            else
                holder = (ScheduleSummaryViewHolder)view.Tag;

            //use holder to set the view attributes base on position of data item
            //use the Rb to now what row to check.
            holder.RbSelected.Visibility = Selectable ? ViewStates.Visible : ViewStates.Gone;

            var item = Objects[position];

            // The default divider colour stays unless a status check below replaces it, and
            // unstructured rows always keep it.
            var def = Resource.Color.calendar_divider;
            if (item.ScheduleId == 0)
            {
                holder.TxtSite.Text = Activity.GetText(Resource.String.txt_Unstructured);
                holder.TxtStart.Text = item.Notes ?? String.Empty;
            }
            else
            {
                // Returns before setting the text, colour or check state when either time is
                // missing.
                if (!item.StartTime.HasValue ||
                    !item.EndTime.HasValue)
                    return view;

                // A start on today's date, taken from CommonLogic.Fixed of now, shows as "HH:mm";
                // other days add the day name, for example "Tue 09:30".
                var start = item.StartTime.Value.ToString(item.StartTime.Value.Date == CommonLogic.Fixed(System.DateTime.Now).Date ? "HH:mm" : "ddd HH:mm");
                var duration = item.EndTime.Value.Subtract(item.StartTime.Value);
                // Hours come from TotalHours, so spans longer than a day keep counting: 26 hours
                // 15 minutes shows as "26h  15m", not 2h.
                var elapsed = $"{(int)duration.TotalHours}h  {duration.Minutes}m";
                var site = DbLogic.GetSiteName(item.SiteUniqueId) ?? Activity.GetText(Resource.String.prompt_list_unknown);
                holder.TxtSite.Text = site;
                holder.TxtStart.Text = string.Format(Activity.GetText(Resource.String.schedule_summary_start), start) + " " + string.Format(Activity.GetText(Resource.String.schedule_summary_duration), elapsed);

                // Select the background colour of row based on data item
                if (item.MatchedTimeId == 0)
                {
                    // An unmatched schedule whose end has passed is marked expired, while a future
                    // unmatched one keeps the default colour.
                    if (item.EndTime < CommonLogic.Fixed(System.DateTime.Now))
                        def = Resource.Color.list_expired;
                }
                else
                {
                    def = Resource.Color.list_completed;
                    // Marks the schedule that LoginData reports as open by putting "* " in front
                    // of its site name.
                    if (AlleriaApplication.LoginData.OpenScheduleId == item.ScheduleId)
                    {
                        holder.TxtSite.Text = "* " + holder.TxtSite.Text;
                    }
                }

                // The updated flag only applies while the row still has the default colour, so the
                // expired and completed colours take precedence over it.
                if (def == Resource.Color.calendar_divider && item.IsUpdated)
                    def = Resource.Color.list_cancelled;
            }

            holder.LnlColour.SetBackgroundResource(def);

            holder.RbSelected.Checked = (SelectedPosition == position);
            holder.TxtSite.Selected = true;
            holder.TxtStart.Selected = true;

            return view;
        }
    }
}
