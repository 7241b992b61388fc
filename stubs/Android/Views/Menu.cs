// Stand-in for Android.Views menus (Mono.Android): options and context menus, and the menu inflater.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;

namespace Android.Views
{
	public interface IMenu
	{
		IMenuItem Add(int groupId, int itemId, int order, int titleRes);
		IMenuItem Add(int groupId, int itemId, int order, string title);
		IMenuItem FindItem(int id);
		IMenuItem GetItem(int index);
		int Size();
	}

	public interface IContextMenu : IMenu
	{
	}

	public interface IContextMenuContextMenuInfo
	{
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		string Title { get; }
		bool IsVisible { get; }
		bool IsEnabled { get; }
		int IconResource { get; }
		IContextMenuContextMenuInfo MenuInfo { get; }
		IMenuItem SetVisible(bool visible);
		IMenuItem SetEnabled(bool enabled);
		IMenuItem SetIcon(int iconRes);
	}

	internal class Menu : Java.Lang.Object, IContextMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem>();
		internal IContextMenuContextMenuInfo Info;

		/// <summary>
		/// groupId is dropped in this stub, so items keep no group; Android stores it on each item
		/// for group-wide calls.
		/// </summary>
		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem(this, itemId, order, title);
			Items.Insert(Items.FindLastIndex(i => i.Order <= order) + 1, item);
			return item;
		}

		public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, Android.Content.Res.Resources.Instance.GetString(titleRes));
		public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
		public IMenuItem GetItem(int index) => Items[index];
		public int Size() => Items.Count;
		internal bool HasVisibleItems => Items.Any(i => i.IsVisible);

		// A visible item by title (case-insensitive) or by id name / number.
		internal MenuItem Match(string titleOrId)
		{
			var shown = Items.Where(i => i.IsVisible).ToList();
			return shown.FirstOrDefault(i => string.Equals(i.Title, titleOrId, StringComparison.OrdinalIgnoreCase))
				?? shown.FirstOrDefault(i => string.Equals(ResourceTable.EntryName(i.ItemId), titleOrId, StringComparison.OrdinalIgnoreCase) || i.ItemId.ToString() == titleOrId);
		}
	}

	internal sealed class MenuItem : Java.Lang.Object, IMenuItem
	{
		private readonly Menu menu;

		internal MenuItem(Menu menu, int itemId, int order, string title)
		{
			this.menu = menu;
			ItemId = itemId;
			Order = order;
			Title = title;
		}

		public int ItemId { get; }
		public int Order { get; }
		public string Title { get; }
		public bool IsVisible { get; private set; } = true;
		public bool IsEnabled { get; private set; } = true;
		public int IconResource { get; private set; }
		public IContextMenuContextMenuInfo MenuInfo => menu.Info;

		public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
		public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
		public IMenuItem SetIcon(int iconRes) { IconResource = iconRes; return this; }
		public override string ToString() => Title;
	}

	public class MenuInflater : Java.Lang.Object
	{
		public MenuInflater(Context context) { }

		public void Inflate(int menuRes, IMenu menu)
		{
			// Only item elements directly under the root are read, and only their id,
			// orderInCategory, title, visible and enabled; Android's inflater also reads icons,
			// nested group elements and submenus, which this stub skips.
			foreach (var e in ResourceTable.File(menuRes).Root.Elements().Where(e => e.Name.LocalName == "item"))
			{
				string A(string name) => (string)e.Attribute(ResourceTable.AndroidNs + name);
				var item = menu.Add(0, A("id") is string id ? ResourceTable.ReferenceId(id) : 0, int.TryParse(A("orderInCategory"), out var o) ? o : 0, ResourceTable.Text(A("title")) ?? "");
				if (A("visible") == "false") item.SetVisible(false);
				if (A("enabled") == "false") item.SetEnabled(false);
			}
		}
	}
}
