/*
 * Shows the checklist items of an audit as rows with HTML-formatted text, a completion checkbox
 * and a marker on mandatory items. The constructor copies the incoming items into a new sorted
 * list, so the adapter's order does not follow later changes to the caller's list. Positions, item
 * ids and HasFinished all read that sorted copy.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Text;
using PellaTra.Logic;
using Java.Lang;
using System.Linq;

namespace PellaTra.ListAdapters
{
    public class AuditItemDetailAdapter : BaseAdapter
    {
        private readonly Activity Activity;
        private readonly Android.Runtime.JavaList<AuditItemDetail> Objects;

        public AuditItemDetailAdapter(Activity activity, Android.Runtime.JavaList<AuditItemDetail> objects)
        {
            Activity = activity;
            // LINQ sorts are stable, so the last OrderBy on Completed keeps the earlier order
            // within each group. The result puts incomplete items first, then mandatory before
            // optional, then sorts by text.
            Objects = new Android.Runtime.JavaList<AuditItemDetail>(objects.OrderBy(Item => Item.IsOptional).ThenBy(Item => Item.Text).OrderBy(Item => Item.Completed));
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return CommonLogic.ToJavaObject<AuditItemDetail>(Objects[position]);
        }

        public override long GetItemId(int position)
        {
            return Objects[position].AuditItemId;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var AuditItemDetailItem = Objects[position];
            var v = convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.audit_item_detail_row, parent, false);

            var text = v.FindViewById<TextView>(Resource.Id.txtText);
            var optional = v.FindViewById<ImageView>(Resource.Id.imgOptional);
            var completed = v.FindViewById<CheckBox>(Resource.Id.chkCompleted);

            // Item text is parsed as HTML, so markup in it is rendered and not shown literally.
            text.TextFormatted = HtmlCompat.FromHtml(AuditItemDetailItem.Text, HtmlCompat.FromHtmlModeLegacy);
            completed.Checked = AuditItemDetailItem.Completed;
            // Optional items get a transparent image, so only mandatory items show the marker.
            optional.SetImageResource(AuditItemDetailItem.IsOptional ? Android.Resource.Color.Transparent : Resource.Drawable.button_radio_mandatory);

            return v;
        }

        public override int Count => Objects.Count;

        public class AuditItemDetail
        {
            public string Text;
            public int AuditItemId;
            public string GroupName;
            public bool IsOptional;
            public bool Completed;
        }

        public bool HasFinished()
        {
            if (Objects != null)
            {
                // Counts the items that are mandatory and not completed, and passes only when that
                // count is zero. For example, one done mandatory item, one open mandatory item and
                // one open optional item give 0+1+0 = 1, so the result is false. An empty list
                // gives 0 and returns true.
                return Objects.Aggregate(seed: 0, func: (acc, x) => acc + (x.IsOptional || !x.IsOptional && x.Completed ? 0 : 1)) == 0;
            }
            return false;
        }
    }
}
