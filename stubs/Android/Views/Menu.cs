// Stand-in for Android.Views menus (Mono.Android): options, context and sub menus, and the menu inflater.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Host;

namespace Android.Views
{
	public interface IMenu
	{
		IMenuItem Add(int groupId, int itemId, int order, int titleRes);
		IMenuItem Add(int groupId, int itemId, int order, string title);
		IMenuItem Add(string title);
		IMenuItem Add(int titleRes);
		ISubMenu AddSubMenu(int groupId, int itemId, int order, string title);
		ISubMenu AddSubMenu(int groupId, int itemId, int order, int titleRes);
		IMenuItem FindItem(int id);
		IMenuItem GetItem(int index);
		int Size();
		bool HasVisibleItems { get; }
		void RemoveItem(int id);
		void RemoveGroup(int groupId);
		void Clear();
		void SetGroupVisible(int group, bool visible);
		void SetGroupEnabled(int group, bool enabled);
	}

	public interface ISubMenu : IMenu
	{
		IMenuItem Item { get; }
		ISubMenu SetHeaderTitle(string title);
	}

	public interface IContextMenu : IMenu
	{
		IContextMenu SetHeaderTitle(string title);
		IContextMenu SetHeaderTitle(int titleRes);
	}

	public interface IContextMenuContextMenuInfo
	{
	}

	[Flags]
	public enum ShowAsAction
	{
		Never = 0,
		IfRoom = 1,
		Always = 2,
		WithText = 4,
		CollapseActionView = 8
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		int GroupId { get; }
		int Order { get; }
		string Title { get; }
		Java.Lang.ICharSequence TitleFormatted { get; }
		bool IsVisible { get; }
		bool IsEnabled { get; }
		bool IsChecked { get; }
		bool HasSubMenu { get; }
		ISubMenu SubMenu { get; }
		IContextMenuContextMenuInfo MenuInfo { get; }
		int IconResource { get; }
		IMenuItem SetVisible(bool visible);
		IMenuItem SetEnabled(bool enabled);
		IMenuItem SetChecked(bool @checked);
		IMenuItem SetCheckable(bool checkable);
		IMenuItem SetIcon(int iconRes);
		IMenuItem SetTitle(string title);
		IMenuItem SetTitle(int titleRes);
		IMenuItem SetShowAsAction(ShowAsAction actionEnum);
	}

	internal class Menu : Java.Lang.Object, IContextMenu, ISubMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem>();
		internal IContextMenuContextMenuInfo Info;
		internal MenuItem Owner;

		public string HeaderTitle { get; private set; }

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem(this, groupId, itemId, order, title);
			var at = Items.FindLastIndex(i => i.Order <= order);
			Items.Insert(at + 1, item);
			return item;
		}

		public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, Android.Content.Res.Resources.Instance.GetString(titleRes));
		public IMenuItem Add(string title) => Add(0, 0, 0, title);
		public IMenuItem Add(int titleRes) => Add(0, 0, 0, titleRes);

		public ISubMenu AddSubMenu(int groupId, int itemId, int order, string title)
		{
			var item = (MenuItem)Add(groupId, itemId, order, title);
			item.Sub = new Menu { Owner = item, Info = Info };
			return item.Sub;
		}

		public ISubMenu AddSubMenu(int groupId, int itemId, int order, int titleRes) => AddSubMenu(groupId, itemId, order, Android.Content.Res.Resources.Instance.GetString(titleRes));
		public IMenuItem FindItem(int id) => Items.Select(i => i.ItemId == id ? i : (MenuItem)i.Sub?.FindItem(id)).FirstOrDefault(i => i != null);
		public IMenuItem GetItem(int index) => Items[index];
		public int Size() => Items.Count;
		public bool HasVisibleItems => Items.Any(i => i.IsVisible);
		public void RemoveItem(int id) => Items.RemoveAll(i => i.ItemId == id);
		public void RemoveGroup(int groupId) => Items.RemoveAll(i => i.GroupId == groupId);
		public void Clear() => Items.Clear();
		public void SetGroupVisible(int group, bool visible) => Items.Where(i => i.GroupId == group).ToList().ForEach(i => i.SetVisible(visible));
		public void SetGroupEnabled(int group, bool enabled) => Items.Where(i => i.GroupId == group).ToList().ForEach(i => i.SetEnabled(enabled));
		public IMenuItem Item => Owner;

		ISubMenu ISubMenu.SetHeaderTitle(string title)
		{
			HeaderTitle = title;
			return this;
		}

		public IContextMenu SetHeaderTitle(string title)
		{
			HeaderTitle = title;
			return this;
		}

		public IContextMenu SetHeaderTitle(int titleRes) => SetHeaderTitle(Android.Content.Res.Resources.Instance.GetString(titleRes));

		// Visible, enabled items by title (case-insensitive) or by id name / number.
		internal MenuItem Match(string titleOrId)
		{
			var all = Items.Where(i => i.IsVisible).SelectMany(i => i.Sub == null ? new[] { i } : new[] { i }.Concat(i.Sub.Items.Where(s => s.IsVisible))).ToList();
			return all.FirstOrDefault(i => string.Equals(i.Title, titleOrId, StringComparison.OrdinalIgnoreCase))
				?? all.FirstOrDefault(i => string.Equals(ResourceTable.EntryName(i.ItemId), titleOrId, StringComparison.OrdinalIgnoreCase) || i.ItemId.ToString() == titleOrId);
		}
	}

	internal sealed class MenuItem : Java.Lang.Object, IMenuItem
	{
		private readonly Menu menu;

		internal MenuItem(Menu menu, int groupId, int itemId, int order, string title)
		{
			this.menu = menu;
			GroupId = groupId;
			ItemId = itemId;
			Order = order;
			Title = title;
		}

		internal Menu Sub;
		public int ItemId { get; }
		public int GroupId { get; }
		public int Order { get; }
		public string Title { get; private set; }
		public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title);
		public bool IsVisible { get; private set; } = true;
		public bool IsEnabled { get; private set; } = true;
		public bool IsChecked { get; private set; }
		public bool IsCheckable { get; private set; }
		public bool HasSubMenu => Sub != null;
		public ISubMenu SubMenu => Sub;
		public IContextMenuContextMenuInfo MenuInfo => menu.Info;
		public int IconResource { get; private set; }

		public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
		public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
		public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }
		public IMenuItem SetCheckable(bool checkable) { IsCheckable = checkable; return this; }
		public IMenuItem SetIcon(int iconRes) { IconResource = iconRes; return this; }
		public IMenuItem SetTitle(string title) { Title = title; return this; }
		public IMenuItem SetTitle(int titleRes) => SetTitle(Android.Content.Res.Resources.Instance.GetString(titleRes));
		public IMenuItem SetShowAsAction(ShowAsAction actionEnum) => this;
		public override string ToString() => Title;
	}

	public class MenuInflater : Java.Lang.Object
	{
		public MenuInflater(Context context) { }

		public void Inflate(int menuRes, IMenu menu) => Fill(ResourceTable.File(menuRes).Root, menu);

		private static void Fill(XElement parent, IMenu menu, int groupId = 0)
		{
			foreach (var e in parent.Elements())
			{
				string A(string name) => (string)e.Attribute(ResourceTable.AndroidNs + name);
				if (e.Name.LocalName == "group")
				{
					Fill(e, menu, A("id") is string gid ? ResourceTable.ReferenceId(gid) : 0);
					continue;
				}
				if (e.Name.LocalName != "item") continue;
				var id = A("id") is string i ? ResourceTable.ReferenceId(i) : 0;
				var order = int.TryParse(A("orderInCategory"), out var o) ? o : 0;
				var title = ResourceTable.Text(A("title")) ?? "";
				var sub = e.Element("menu");
				var item = sub != null ? menu.AddSubMenu(groupId, id, order, title).Item : menu.Add(groupId, id, order, title);
				if (A("visible") == "false") item.SetVisible(false);
				if (A("enabled") == "false") item.SetEnabled(false);
				if (A("checkable") == "true") item.SetCheckable(true);
				if (A("checked") == "true") item.SetChecked(true);
				if (A("icon") is string icon) item.SetIcon(ResourceTable.ReferenceId(icon));
				if (sub != null) Fill(sub, item.SubMenu);
			}
		}
	}
}
