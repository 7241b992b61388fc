/*
 * Shows totals of timesheet extra data as rows with a header and a value. Each
 * TimesheetExtraDataSummaryDetail holds one extra-data type, a login or logout flag, and a running
 * Value that AddValue builds up. The adapter turns each detail into a lowercased description
 * followed by " (LI)" or " (LO)", plus the value formatted with the invariant culture. Rows come
 * from timesheet_summary_data_list_item, and their holder is obtained through GetHolder.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Views;
using Android.Widget;
using PellaTra.Extensions;
using PellaTra.Logic;
using PellaTra.ViewHolders;

using static zalbeRex.Constants;
using Android.Runtime;

namespace PellaTra.ListAdapters
{
    public class TimesheetExtraDataSummaryAdapter : BaseAdapter
    {
        public JavaList<TimesheetExtraDataSummaryDetail> Source { get; }


        public Activity Activity { get; }


        public TimesheetExtraDataSummaryAdapter(Activity activity, JavaList<TimesheetExtraDataSummaryDetail> source)
        {
            // A null activity or source throws here, at construction, and not later in GetView.
            Activity = activity ?? throw new ArgumentNullException(nameof(activity));
            Source = source ?? throw new ArgumentNullException(nameof(source));
        }


        public string GetHeader(int position)
        {
            var item = Source[position];
            // A login entry with the description "Mileage" gives the header "mileage (LI)", and a
            // logout entry gives "mileage (LO)".
            var inOutCode = item.IsLogin ? " (LI)" : " (LO)";

            return zalbeRex.Common.GetDescription(item.ExtraDataType).ToLowerInvariant() + inOutCode;
        }


        public string GetValue(int position)
        {
            // The invariant culture always uses a dot as the decimal separator whatever the device
            // locale, so 2.5 never shows as "2,5".
            return Source[position].Value.ToString(CultureInfo.InvariantCulture);
        }


        public override int Count
        {
            get { return Source.Count; }
        }


        public override Java.Lang.Object GetItem(int position)
        {
            return Source[position].ToJavaObject();
        }


        public override long GetItemId(int position)
        {
            // The position serves as the id, because a detail carries no id of its own.
            return position;
        }


        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.timesheet_summary_data_list_item, parent, false)) as RelativeLayout;

            // Passes whether the row was recycled, so GetHolder can tell a reused row from a newly
            // inflated one.
            var holder = view.GetHolder<TimesheetExtraDataSummaryViewHolder>(convertView != null);
            holder.TxtHeader.Text = GetHeader(position);
            holder.TxtValue.Text = GetValue(position);

            return view;
        }
    }


    public class TimesheetExtraDataSummaryDetail
    {
        public SupportedExtraData ExtraDataType { get; }
        public string Prompt { get; }
        public bool IsLogin { get; }


        /// <summary>
        /// Starts at 0 and changes only through AddValue.
        /// </summary>
        public double Value { get; private set; }


        public TimesheetExtraDataSummaryDetail(SupportedExtraData extraData, string prompt, bool isLogin)
        {
            ExtraDataType = extraData;
            Prompt = prompt;
            IsLogin = isLogin;
        }


        public void AddValue(double value)
        {
            // Each call adds to the running total, so adding 1.5 and then 2 gives 3.5.
            Value += value;
        }
    }
}
