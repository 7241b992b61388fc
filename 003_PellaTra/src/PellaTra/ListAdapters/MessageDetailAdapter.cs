/*
 * Feeds a list view of messages drawn as chat bubbles. The constructor looks up each message's
 * related record id once, first as a live schedule and otherwise as a deleted one, and caches
 * whatever it finds. GetView then uses that cache to decide whether the link indicator appears.
 * Messages from other employees sit on the left with a red-cornered background; the current
 * employee's own sit on the right with a gray one.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Text;
using PellaTra.Db;
using PellaTra.Logic;
using System;
using System.Linq;

namespace PellaTra.ListAdapters
{
    internal class MessageDetailAdapter : BaseAdapter
    {
        private readonly Activity Activity;
        private readonly Android.Runtime.JavaList<Message> Objects;
        /// <summary>
        /// Mixes Schedule and ScheduleDeleted objects. Messages with no id or no match add nothing,
        /// so entries don't line up with Objects and are looked up by ScheduleId.
        /// </summary>
        private readonly Android.Runtime.JavaList<Java.Lang.Object> Schedules;

        public MessageDetailAdapter(Activity activity, Android.Runtime.JavaList<Message> objects)
        {
            Activity = activity;
            Objects = objects;

            Schedules = new Android.Runtime.JavaList<Java.Lang.Object>();
            foreach (var msg in objects)
            {
                if (msg.RelatedRecordId != null)
                {
                    var schedule = DbLogic.GetSchedule(msg.RelatedRecordId!.Value);
                    if (schedule != null)
                    {
                        Schedules.Add(schedule);
                    }
                    else
                    {
                        // Searched only when no live schedule exists, so a live schedule wins over
                        // its deleted copy.
                        var scheduleArch = DbLogic.GetScheduleDeleted(msg.RelatedRecordId!.Value);
                        if (scheduleArch != null)
                        {
                            Schedules.Add(scheduleArch);
                        }
                    }
                }
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return Objects[position].ToJavaObject();
        }

        public override long GetItemId(int position)
        {
            // Row ids are message ids, so each row keeps its id while the list stays the same.
            return Objects[position].MessageId;
        }
        public override int Count => Objects.Count;

        public override View GetView(int position, View row, ViewGroup parent)
        {
            var obj = Objects[position];

            // Reuses the recycled row when one is passed; otherwise inflates with attach set to
            // false, since the list view adds the row itself.
            var convertView = (row ?? Activity.LayoutInflater.Inflate(Resource.Layout.MessageDetailRow, parent, false))!;

            // Get controls
            var layout = convertView.FindViewById<LinearLayout>(Resource.Id.msgLayout)!;
            // These layout params are changed in place; every margin is set on each call because a
            // recycled row keeps the previous message's side.
            LinearLayout.LayoutParams param = (LinearLayout.LayoutParams)layout.LayoutParameters;

            if (obj.SenderEmployeeId != AlleriaApplication.Employee.EmployeeId)
            {
                //They are on the left side.
                param.LeftMargin = CommonLogic.DpToInt(Activity, 10);
                param.RightMargin = CommonLogic.DpToInt(Activity, 50);
                layout.SetBackgroundResource(Resource.Drawable.rounded_white_red_corners);
            }
            else
            {
                //We are on the right side.
                param.LeftMargin = CommonLogic.DpToInt(Activity, 50);
                param.RightMargin = CommonLogic.DpToInt(Activity, 10);
                layout.SetBackgroundResource(Resource.Drawable.rounded_white_gray_corners);
            }

            param.TopMargin = CommonLogic.DpToInt(Activity, 10);

            var createdDate = obj.CreatedAt.ToLocalTime();

            var txtDescription = convertView.FindViewById<TextView>(Resource.Id.msgtxtDescription)!;
            // Pipe characters in the stored text become line breaks.
            txtDescription.Text = obj.Text.Replace("|", "\r\n");

            var txtDateReceived = convertView.FindViewById<TextView>(Resource.Id.msgtxtDate)!;
            // Local time 14:05 on 3 March shows as "03/03 14:05".
            txtDateReceived.Text = createdDate.ToString("dd/MM HH:mm");

            var imgLink = convertView.FindViewById<TextView>(Resource.Id.msgLink)!;

            // Handle events who has a link.
            if (obj.RelatedRecordType == null || obj.RelatedRecordId == 0 || obj.MessageTypeName.EndsWith("Ack"))
            {
                // Invisible rather than gone, so the row keeps the indicator's space.
                imgLink.Visibility = ViewStates.Invisible;
            }
            else
            {
                if (SharedLogic.SupportSchedules)
                {
                    // Hidden by default, and shown only for "schedule" records (any letter case)
                    // that the cache holds as live or deleted.
                    imgLink.Visibility = ViewStates.Invisible;
                    if (obj.RelatedRecordType!.ToLower() == "schedule")
                    {
                        if ((obj.RelatedRecordId != null) && (Schedules.OfType<Schedule>().FirstOrDefault(p => p.ScheduleId == obj.RelatedRecordId!.Value).ToJavaObject() ?? Schedules.OfType<ScheduleDeleted>().FirstOrDefault(p => p.ScheduleId == obj.RelatedRecordId!.Value).ToJavaObject()) != null)
                        {
                            imgLink.Visibility = ViewStates.Visible;
                        }
                    }
                }
                else
                {
                    // Without schedule support, any linked message shows the indicator, whatever
                    // its record type.
                    imgLink.Visibility = ViewStates.Visible;
                }
            }

            return convertView;
        }
    }
}
