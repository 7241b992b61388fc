/*
 * Shows SiteDetail entries, each a site name with a count, as two text columns in rows inflated
 * from team_summary_list_item. Rows are reused through a ViewHolder kept in the row's Tag. Each
 * filled row gets the list text style and column widths based on CommonLogic.GetDisplayWidth: half
 * the display width for the name and a quarter for the count. GetItemId reports each entry's own
 * Id.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using PellaTra.Logic;
using Java.Lang;
using Object = Java.Lang.Object;
using Android.Runtime;

namespace PellaTra.ListAdapters
{
	class TeamDetailAdapter : BaseAdapter
	{
		/// <summary>
		/// The holder derives from Java.Lang.Object so that it can be stored in a View's Tag.
		/// </summary>
		class ViewHolder : Object
		{
			public TextView TextSiteName;
			public TextView TextSiteCount;
		}

		public static class SiteDetailType
		{
			public const int SiteCount = 1;
		}

		/// <summary>
		/// Plain data for one row; the constructor takes the unique id before the numeric id, so
		/// the argument order differs from the field order.
		/// </summary>
		public class SiteDetail
		{
			public string TextSiteName;
			public int TextSiteCount;
			public long Id;
			public Guid SiteUniqueId;


			public SiteDetail(string siteName, int siteCount, Guid uniqueId, long id)
			{
				TextSiteName = siteName;
				TextSiteCount = siteCount;
				SiteUniqueId = uniqueId;
				Id = id;
			}
		}

		readonly Activity Activity;
		readonly JavaList<SiteDetail> Objects;


		public TeamDetailAdapter(Activity activity, JavaList<SiteDetail> objects)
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
			return Objects[position].Id;
		}

		public override int Count => Objects.Count;

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// The cast requires the root of the inflated layout to be a LinearLayout.
			var view = (LinearLayout)(convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.team_summary_list_item, parent, false));

			ViewHolder holder;
			if (convertView == null)
			{
				holder = new ViewHolder()
				{
					TextSiteName = view.FindViewById<TextView>(Resource.Id.textSiteName),
					TextSiteCount = view.FindViewById<TextView>(Resource.Id.textSiteCount)
				};
				view.Tag = holder;
			}
			else
				holder = (ViewHolder)view.Tag;

			var textStyle = Resource.Style.listTextStyle;
		
			var siteDetail = Objects[position];
			// Rows with no name or a zero count, and layouts missing either view, are returned
			// without being filled or styled.
			if (siteDetail.TextSiteName == null || siteDetail.TextSiteCount == 0 || holder.TextSiteName == null || holder.TextSiteCount == null)
				return view;

			holder.TextSiteName.Text = siteDetail.TextSiteName;
			holder.TextSiteCount.Text = siteDetail.TextSiteCount.ToString();

			AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(holder.TextSiteName, textStyle);
			AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(holder.TextSiteCount, textStyle);

			var screenWidth = CommonLogic.GetDisplayWidth(Activity);

			// For example, on a display 1080 pixels wide the name column gets 540 pixels and the
			// count column 270.
			holder.TextSiteName.SetWidth((int)(screenWidth * 0.5));
			holder.TextSiteCount.SetWidth((int)(screenWidth * 0.25));

			holder.TextSiteName.Visibility = ViewStates.Visible;
			holder.TextSiteCount.Visibility = ViewStates.Visible;

			return view;
		}
	}
}
