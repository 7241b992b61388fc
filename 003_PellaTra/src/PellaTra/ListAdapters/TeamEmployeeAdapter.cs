/*
 * Shows each team employee as a row with a name and a PIN, each column half the display width, and
 * colours both red when the entry has an error message. GetView inflates or recycles a row, caches
 * its two text views in a holder kept in the view's tag, and restyles them on every bind.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using PellaTra.Activities;
using PellaTra.Logic;
using Java.Lang;
using String = System.String;
using Object = Java.Lang.Object;
using Android.Runtime;

namespace PellaTra.ListAdapters
{
    public class TeamEmployeeAdapter : BaseAdapter
    {
        /// <summary>
        /// Extends Java.Lang.Object so that it can be stored in View.Tag.
        /// </summary>
        class ViewHolder : Object
        {
            public TextView TxtEmployeeName;
            public TextView TxtEmployeePin;
        }

        readonly Activity Activity;
        readonly JavaList<TeamActivity.TeamEmployeeDetail> Objects;
        
        
        public TeamEmployeeAdapter(Activity activity, JavaList<TeamActivity.TeamEmployeeDetail> objects)
        {
            Activity = activity;
            Objects = objects;
        }        
       

        public override Object GetItem(int position)
        {
            return Objects[position].ToJavaObject();
        }

        public override long GetItemId(int position)
        {
            // Row ids are employee ids.
            return Objects[position].EmployeeId;
        }

        public override int Count => Objects.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (LinearLayout)(convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.team_detail_list_item, parent, false));

            ViewHolder holder;
            if (convertView == null)
            {
                holder = new ViewHolder()
                {
                    TxtEmployeeName = view.FindViewById<TextView>(Resource.Id.txtEmployeeName),
                    TxtEmployeePin = view.FindViewById<TextView>(Resource.Id.txtEmployeePin)
                };
                view.Tag = holder;
            }
            else
                holder = (ViewHolder)view.Tag;

            var textStyle = Resource.Style.listTextStyle;

            var teamEmployeeDetail = Objects[position];
            if (teamEmployeeDetail == null)
                return null;

            holder.TxtEmployeeName.Text = teamEmployeeDetail.EmployeeName;
            holder.TxtEmployeePin.Text = teamEmployeeDetail.PinNo.ToString();

            AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(holder.TxtEmployeeName, textStyle);
            AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(holder.TxtEmployeePin, textStyle);

            // Each text view gets half the display width, e.g. 540 px each on a display 1080 px
            // wide.
            var screenWidth = CommonLogic.GetDisplayWidth(Activity);

            holder.TxtEmployeeName.SetWidth((int)(screenWidth * 0.5));
            holder.TxtEmployeePin.SetWidth((int)(screenWidth * 0.5));

            holder.TxtEmployeeName.Visibility = ViewStates.Visible;
            holder.TxtEmployeePin.Visibility = ViewStates.Visible;

            // Red is applied after the text appearance, so the style set on this bind does not
            // replace it.
            if (!String.IsNullOrEmpty(teamEmployeeDetail.ErrorMessage))
            {
                holder.TxtEmployeeName.SetTextColor(Color.Red);
                holder.TxtEmployeePin.SetTextColor(Color.Red);
            }

            return view;
        }       
    }
}
