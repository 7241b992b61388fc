/*
 * Binds a list of audit summaries to audit_detail_row rows, one row per entry, comparing the
 * responses given against the mandatory count. The list passed in is kept by reference, not
 * copied, so later changes to it appear once the list view redraws. GetView colours a side block
 * from that comparison and writes the counts and a bold-labelled name. GetItem and GetItemId serve
 * the list view from the same indexed list.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Java.Lang;
using PellaTra.Db;
using AndroidX.Core.Text;
using PellaTra.Logic;
using AndroidX.Core.Widget;

namespace PellaTra.ListAdapters
{
    public class AuditDetailAdapter : BaseAdapter
    {
        private readonly Activity Activity;
        private readonly Android.Runtime.JavaList<AuditDetail> Objects;

        private readonly Color GreenColour = Color.Rgb(44, 255, 110);
        private readonly Color RedColour = Color.Rgb(255, 60, 60);

        public AuditDetailAdapter(Activity activity, Android.Runtime.JavaList<AuditDetail> objects)
        {
            Activity = activity;
            Objects = objects;
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return CommonLogic.ToJavaObject<AuditDetail>(Objects[position]);
        }

        public override long GetItemId(int position)
        {
            return Objects[position].AuditId;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var AuditDetailItem = Objects[position];
            // A recycled row is reused as it is, so every view below is set on each call;
            // otherwise colours or text from an earlier position could remain.
            var v = convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.audit_detail_row, parent, false);

            var res = v.FindViewById<LinearLayout>(Resource.Id.vwRes);
            var resValue = v.FindViewById<TextView>(Resource.Id.txtResValue);
            var resDescription = v.FindViewById<TextView>(Resource.Id.txtResDescription);

            // Any mismatch gives red, whether there are fewer or more responses than mandatory.
            // For example, 3 / 5 is red with white text and 5 / 5 is green with black text.
            res.SetBackgroundColor(AuditDetailItem.ResponseCount != AuditDetailItem.MandatoryCount ? RedColour : GreenColour);
            // Sizes the block to a quarter of the list's current width, so a 1600 px list gives
            // 400 px.
            res.LayoutParameters.Width = parent.Width / 4;

            resValue.Text = $"{AuditDetailItem.ResponseCount} / {AuditDetailItem.MandatoryCount}";
            resValue.SetTextColor(AuditDetailItem.ResponseCount != AuditDetailItem.MandatoryCount ? Color.White : Color.Black);
            resDescription.TextFormatted = HtmlCompat.FromHtml("<b>" + Application.Context.GetText(Resource.String.detail) + ":</b> " + AuditDetailItem.Name, HtmlCompat.FromHtmlModeLegacy);

            return v;
        }

        public override int Count => Objects.Count;

        public class AuditDetail
        {
            public int AuditId;
            public string Name;
            public int MandatoryCount;
            public int ResponseCount;
        }
    }
}
