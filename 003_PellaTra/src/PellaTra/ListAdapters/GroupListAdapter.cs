/*
 * Backs an expandable list of audit item details grouped by group name, keeping an unfiltered
 * source list and a working list that searches rebuild from it. Group headers are recomputed from
 * the working list on every access, so group positions and counts follow the current filter. Child
 * lookups filter the working list by group name each time and rely on its sort order for
 * positions. Completion is judged on the source list, so a search never changes it.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Text;
using PellaTra.Logic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaTra.ListAdapters
{
    public class GroupListAdapter : BaseExpandableListAdapter
    {
        private readonly Activity Context;

        /// <summary>
        /// Working list the rows are drawn from; FilterData replaces or refills it.
        /// </summary>
        private List<AuditItemDetailAdapter.AuditItemDetail> ListDataChild;

        /// <summary>
        /// Unfiltered source that every reset and search is rebuilt from.
        /// </summary>
        private readonly Android.Runtime.JavaList<AuditItemDetailAdapter.AuditItemDetail> OriginalListDataChild;

        /// <summary>
        /// Sorted, distinct group names of the working list, rebuilt on each read; a group whose
        /// items are all filtered out disappears and later groups move up a position.
        /// </summary>
        private List<string> ListDataHeader => ListDataChild.OrderBy(item => item.GroupName).Select(item => item.GroupName).Distinct().ToList();

        public GroupListAdapter(Activity context, Android.Runtime.JavaList<AuditItemDetailAdapter.AuditItemDetail> listChildData)
        {
            Context = context;
            // The source is held in its own JavaList, apart from the working list built from it
            // next.
            OriginalListDataChild = new Android.Runtime.JavaList<AuditItemDetailAdapter.AuditItemDetail>(listChildData);
            ListDataChild = GetAuditItemDetails();
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            var groupName = GetGroupName(groupPosition);
            // Where keeps the working list's order, so childPosition indexes the group's items in
            // their sorted order; a position past the group's end throws.
            return ListDataChild.Where(x => x.GroupName == groupName).ToList()[childPosition].ToJavaObject();
        }

        public override Android.Views.View GetChildView(int groupPosition, int childPosition, bool isLastChild,
            Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            AuditItemDetailAdapter.AuditItemDetail item = GetAuditItem(groupPosition, childPosition);
            convertView = Context.LayoutInflater.Inflate(Resource.Layout.AuditItemDetail, null);

            TextView lblListItem = convertView.FindViewById<TextView>(Resource.Id.auditItemDetailText);
            ImageView ivRequired = convertView.FindViewById<ImageView>(Resource.Id.ivRequired);
            CheckBox chkCompleted = convertView.FindViewById<CheckBox>(Resource.Id.chkCompleted);

            // Item text is parsed as legacy-mode HTML, so markup in it is rendered.
            lblListItem.TextFormatted = HtmlCompat.FromHtml(item.Text, HtmlCompat.FromHtmlModeLegacy);
            chkCompleted.Checked = item.Completed;
            // Optional items get a transparent image, while required ones show the error-outline
            // icon.
            ivRequired.SetImageResource(item.IsOptional ? Android.Resource.Color.Transparent : Resource.Drawable.ic_error_outline);

            return convertView;
        }

        public List<AuditItemDetailAdapter.AuditItemDetail> GetGroupList(int groupPosition)
        {
            var groupName = GetGroupName(groupPosition);
            return ListDataChild.Where(x => x.GroupName == groupName).ToList();
        }

        public string GetGroupName(int groupPosition)
        {
            return (string)GetGroup(groupPosition);
        }

        public AuditItemDetailAdapter.AuditItemDetail GetAuditItem(int groupPosition, int childPosition)
        {
            return GetChild(groupPosition, childPosition).ToNetObject<AuditItemDetailAdapter.AuditItemDetail>();
        }

        public bool HasFinished()
        {
            // Counts required items that are not completed (IsOptional || Completed is the passing
            // test); e.g. one optional open, one required done and one required open gives 1, so
            // false. An empty source gives 0, so true.
            return OriginalListDataChild != null ? OriginalListDataChild.Aggregate(0, (acc, x) => acc + ((x.IsOptional || (!x.IsOptional && x.Completed)) ? 0 : 1)) == 0 : false;
        }

        public bool UngroupedItemsExist()
        {
            // Checks only the current headers, treating blank names and the literal "Ungrouped"
            // alike, as GetGroupView labels blank names "Ungrouped".
            return ListDataHeader.Exists(x => string.IsNullOrWhiteSpace(x) || x == "Ungrouped");
        }

        public void FilterData(string query)
        {
            // Both query and item text are lowercased, so "Door" matches "Front DOOR seal".
            query = query.ToLower();

            ListDataChild.Clear();

            if (string.IsNullOrWhiteSpace(query))
            {
                ListDataChild = GetAuditItemDetails();
            }
            else
            {
                // Matches are collected group by group over every source group, so the working
                // list ends up ordered by group name and then by the GetAuditItemDetails sort.
                foreach (string group in GetHeaderGroupNames())
                {
                    foreach (AuditItemDetailAdapter.AuditItemDetail item in GetAuditItemDetails().Where(x => x.GroupName == group))
                    {
                        if (item.Text.ToLower().Contains(query))
                            ListDataChild.Add(item);
                    }
                }
            }
            // Makes the list view re-read GroupCount, children and views against the new working
            // list.
            this.NotifyDataSetChanged();
        }

        private List<AuditItemDetailAdapter.AuditItemDetail> GetAuditItemDetails()
        {
            // A null source yields an empty list rather than an exception.
            if (OriginalListDataChild == null)
                return new List<AuditItemDetailAdapter.AuditItemDetail>();

            // Sort the "Required" items first, by "Completed", then Text
            return OriginalListDataChild
                .OrderBy(item => item.IsOptional)
                .ThenBy(item => item.Completed)
                .ThenBy(item => item.Text)
                .ToList();
        }

        private List<string> GetHeaderGroupNames()
        {
            if (OriginalListDataChild == null)
                return new List<string>();

            // Same projection as ListDataHeader but over the source list, so a search visits
            // groups the previous filter had emptied.
            return OriginalListDataChild.OrderBy(item => item.GroupName).Select(item => item.GroupName).Distinct().ToList();
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            // Ids are plain positions, matching HasStableIds being false.
            return childPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            // Recounts by filtering the working list on every call.
            return GetGroupList(groupPosition).Count;
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return ListDataHeader[groupPosition];
        }

        public override int GroupCount => ListDataHeader.Count;

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            var group = GetGroupName(groupPosition);

            // Group rows reuse the recycled view, unlike child rows, which inflate a new layout
            // every call.
            convertView = convertView ?? Context.LayoutInflater.Inflate(Resource.Layout.AuditItemGroup, null);

            var listHeader = (TextView)convertView.FindViewById(Resource.Id.auditItemGroupLabel);
            listHeader.Text = (string.IsNullOrWhiteSpace(group)) ? "Ungrouped" : group;
            listHeader.SetTextColor(Android.Graphics.Color.Black);

            return convertView;
        }

        public override bool HasStableIds => false;

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        private class ViewHolderItem : Java.Lang.Object
        {

        }
    }
}
