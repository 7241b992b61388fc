using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using PellaTra.Db;
using PellaTra.Logic;
using System;

namespace PellaTra.ListAdapters
{
    /// <summary>
    /// Rows are either date headers (MessageId 0) or message summaries, and both share one row
    /// layout.
    /// </summary>
    internal class MessageSummaryAdapter : BaseAdapter
    {
        private readonly Activity Activity;
        private readonly Android.Runtime.JavaList<Message> Objects;

        public MessageSummaryAdapter(Activity activity, Android.Runtime.JavaList<Message> objects)
        {
            this.Activity = activity;
            this.Objects = objects;
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return Objects[position].ToJavaObject();
        }

        public override long GetItemId(int position)
        {
            // All date header rows share id 0.
            return Objects[position].MessageId;
        }
        public override int Count => Objects.Count;

        public override View GetView(int position, View row, ViewGroup parent)
        {
            Message obj = Objects[position];

            LinearLayout convertView = (LinearLayout)(row ?? Activity.LayoutInflater.Inflate(Resource.Layout.MessageSummaryRow, parent, false));

            LinearLayout layout = convertView.FindViewById<LinearLayout>(Resource.Id.msgsummLayout);
            LinearLayout.LayoutParams param = (LinearLayout.LayoutParams)layout.LayoutParameters;

            TextView txtDescription = convertView.FindViewById<TextView>(Resource.Id.msgsummtxtDesription);
            TextView txtDate = convertView.FindViewById<TextView>(Resource.Id.msgsummtxtDate);

            var screenWidth = CommonLogic.GetDisplayWidth(Activity);

            // MessageId 0 marks a date header row, whose label is carried in MessageTypeName.
            if (obj.MessageId == 0)
            {
                //it's the date.
                param.LeftMargin = CommonLogic.DpToInt(Activity, 5);
                txtDescription.Text = obj.MessageTypeName;
                TextViewCompat.SetTextAppearance(txtDescription, Resource.Style.DorviBexTextViewH2);
                txtDescription.SetWidth(screenWidth);
                txtDate.Visibility = ViewStates.Gone;
            }
            else
            {
                param.LeftMargin = CommonLogic.DpToInt(Activity, 10);
                // Together the two columns take 95% of the display width, for example 864 and 162
                // px on a 1080 px display.
                txtDescription.SetWidth((int)(screenWidth * 0.8));
                txtDate.SetWidth((int)(screenWidth * 0.15));
                txtDate.Visibility = ViewStates.Visible;

                var bold = false;
                // A message is bold only when someone else sent it and it is either unread, or its
                // ReplyTypeId is 2 or more and no reply has been made yet.
                if ((obj.SenderEmployeeId != AlleriaApplication.Employee.EmployeeId) && (obj.ReadAt == null || (obj.RepliedAt == null && obj.ReplyTypeId >= 2)))
                {
                    bold = true;
                }

                // Bold rows use one style for ReplyTypeId 2 and another for any other reply type.
                var style = (bold) ? (obj.ReplyTypeId == 2 ? Resource.Style.DorviBexTextViewListB : Resource.Style.DorviBexTextViewListB2) : Resource.Style.DorviBexTextViewList;

                var createdDate = obj.CreatedAt.ToLocalTime();
                // Shows the time for messages created on the current day, and day/month for older
                // ones.
                var strDate = createdDate.ToString((obj.CreatedAt.Date == CommonLogic.Fixed(DateTime.Now).Date) ? "HH:mm" : "dd/MM");

                txtDescription.Text = obj.Text.Replace("|", "\r\n");
                txtDate.Text = strDate;

                TextViewCompat.SetTextAppearance(txtDescription, style);
                TextViewCompat.SetTextAppearance(txtDate, style);
                txtDescription.SetSingleLine(true);
            }

            return convertView;

        }
    }

}
