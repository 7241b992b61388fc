// Stand-in for the phone's screen and touch: prints what the app shows as text and performs a user's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.App;
using Android.Host;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;

namespace PellaTra.Device
{
	public class Phone
	{
		public static readonly TimeSpan WaitTimeout = TimeSpan.FromSeconds(60);

		public Phone(string dataDir)
		{
			Android.Host.Device.Start(typeof(PellaTra.Resource).Assembly, dataDir);
		}

		public Activity Activity => Android.Host.Device.CurrentActivity;

		public string Run(string line)
		{
			var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			var verb = parts[0];
			var rest = parts.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : string.Empty;
			string error = null;
			try
			{
				error = Execute(verb, parts, rest);
			}
			catch (Exception ex)
			{
				error = "the app failed: " + ex;
			}
			Android.Host.Device.Pump();
			var screen = Screen();
			return error == null ? screen : "!! " + error + "\n" + screen;
		}

		string Execute(string verb, string[] parts, string rest)
		{
			int n;
			switch (verb)
			{
				case "screen":
					return null;
				case "wait":
					return Android.Host.Device.Wait(WaitTimeout) ? null : "still busy after " + WaitTimeout.TotalSeconds + "s";
				case "back":
					Android.Host.Device.Back();
					return null;
				case "tap":
				case "long":
				{
					var view = Find(Arg(parts, 1), parts.Length > 2 && !(Find(Arg(parts, 1)) is AdapterView) ? Number(parts, 2) : 0);
					if (view == null) return "no view " + Arg(parts, 1);
					if (view is AdapterView list && parts.Length > 2)
					{
						n = Number(parts, 2);
						var items = Android.Host.Device.ItemViews(list);
						if (n < 0 || n >= items.Count) return "no item " + n;
						if (verb == "tap") list.PerformItemClick(items[n], n, list.GetItemIdAtPosition(n));
						else list.PerformItemLongClick(items[n], n, list.GetItemIdAtPosition(n));
						return null;
					}
					if (!view.Enabled) return Arg(parts, 1) + " is disabled";
					if (verb == "tap") view.PerformClick(); else view.PerformLongClick();
					return null;
				}
				case "type":
				{
					if (Find(Arg(parts, 1)) is SearchView search)
					{
						search.SetQuery(rest.Length > parts[1].Length ? rest.Substring(parts[1].Length).Trim() : string.Empty, false);
						return null;
					}
					var view = Find(Arg(parts, 1)) as TextView;
					if (view == null) return "no text field " + Arg(parts, 1);
					view.Error = null;
					view.Text = rest.Length > parts[1].Length ? rest.Substring(parts[1].Length).Trim() : string.Empty;
					return null;
				}
				case "select":
				{
					var view = Find(Arg(parts, 1));
					n = Number(parts, 2);
					if (view is AutoCompleteTextView auto)
					{
						if (n < 0 || n >= auto.Suggestions.Count) return "no suggestion " + n;
						auto.PerformCompletion(n);
						return null;
					}
					if (view is AbsSpinner spinner)
					{
						if (n < 0 || n >= spinner.Count) return "no item " + n;
						spinner.SetSelection(n);
						return null;
					}
					return "no list " + Arg(parts, 1);
				}
				case "check":
				{
					var view = Find(Arg(parts, 1), parts.Length > 2 ? Number(parts, 2) : 0) as CompoundButton;
					if (view == null) return "no check box " + Arg(parts, 1);
					if (!view.Enabled) return Arg(parts, 1) + " is disabled";
					view.PerformClick();
					return null;
				}
				case "page":
				{
					var pager = Visible(Root()).OfType<ViewPager>().FirstOrDefault();
					if (pager == null) return "no pages";
					n = Number(parts, 1);
					if (n < 0 || n >= pager.Adapter.Count) return "no page " + n;
					pager.CurrentItem = n;
					return null;
				}
				case "menu":
					if (parts.Length == 1)
					{
						Android.Host.Device.OpenOptionsMenu();
						return null;
					}
					return Android.Host.Device.SelectMenuItem(rest) ? null : "no menu item " + rest;
				case "dialog":
					return Android.Host.Device.ClickDialog(rest) ? null : "no dialog choice " + rest;
				case "date":
				{
					var view = Find(Arg(parts, 1));
					if (view == null) return "no view " + Arg(parts, 1);
					var when = DateTime.ParseExact(string.Join(" ", parts.Skip(2)), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
					view.PerformClick();
					Android.Host.Device.Pump();
					if (!Android.Host.Device.AnswerPicker(when)) return "no date picker";
					Android.Host.Device.Pump();
					Android.Host.Device.AnswerPicker(when);
					return null;
				}
				case "scan":
					return Android.Host.Device.Scan(rest) ? null : "nothing is scanning";
				case "nfc":
					return Android.Host.Device.Nfc(rest) ? null : "nothing reads NFC tags";
				case "gps":
					Android.Host.Device.Gps(double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture));
					return null;
				case "photo":
					return Android.Host.Device.Photo() ? null : "no camera is open";
				case "sign":
				{
					var view = Find(Arg(parts, 1));
					return view != null && Android.Host.Device.Sign(view) ? null : "no signature pad " + Arg(parts, 1);
				}
				default:
					return "unknown command " + verb;
			}
		}

		static string Arg(string[] parts, int i) => parts.Length > i ? parts[i] : string.Empty;

		static int Number(string[] parts, int i) => int.Parse(Arg(parts, i), CultureInfo.InvariantCulture);

		#region Finding views

		View Root()
		{
			return Activity?.ContentView;
		}

		// The visible views of a tree; a pager shows only its current page.
		public static IEnumerable<View> Visible(View view)
		{
			if (view == null || view.Visibility != ViewStates.Visible) yield break;
			yield return view;
			if (view is AdapterView) yield break;
			if (view is ViewGroup group)
			{
				foreach (var child in Android.Host.Device.VisibleChildren(group).SelectMany(Visible)) yield return child;
			}
		}

		// ID is an id name, or for views without one the type name as printed, e.g. EditText or EditText:1 (the second).
		public View Find(string idName, int occurrence = 0)
		{
			var at = idName.LastIndexOf(':');
			if (at > 0 && int.TryParse(idName.Substring(at + 1), out var nth)) (idName, occurrence) = (idName.Substring(0, at), nth);
			var id = Android.Host.Device.ResourceId("Id", idName);
			var matches = Visible(Root()).Where(v => id != 0 ? v.Id == id : v.GetType().Name == idName).ToList();
			if (matches.Count == 0)
			{
				foreach (var list in Visible(Root()).OfType<AdapterView>())
				{
					matches.AddRange(Android.Host.Device.ItemViews(list).SelectMany(Visible).Where(v => v.Id == id && id != 0));
				}
			}
			return occurrence < matches.Count ? matches[occurrence] : null;
		}

		#endregion

		#region Printing

		public string Screen()
		{
			var sb = new StringBuilder();
			var activity = Activity;
			sb.AppendLine("== " + (activity == null ? "(no activity: the app has closed)" : activity.GetType().Name) + " ==");
			if (activity != null)
			{
				foreach (var line in Describe(activity.ContentView, "  ")) sb.AppendLine(line);
			}
			foreach (var dialog in Android.Host.Device.Dialogs)
			{
				sb.AppendLine("-- dialog: " + dialog.Title);
				if (dialog is AlertDialog alert)
				{
					if (!string.IsNullOrEmpty(alert.Message)) sb.AppendLine("   " + alert.Message);
					for (var i = 0; i < (alert.Items?.Length ?? 0); i++) sb.AppendLine($"   [{i}] {alert.Items[i]}");
				}
				if (dialog.Choices.Count > 0) sb.AppendLine("   choices: " + string.Join("  ", dialog.Choices.Select(b => "[" + b + "]")));
			}
			var menu = Android.Host.Device.OpenMenu;
			if (menu != null)
			{
				sb.AppendLine("-- menu:");
				for (var i = 0; i < menu.Size(); i++)
				{
					var item = menu.GetItem(i);
					if (item.IsVisible) sb.AppendLine($"   {item.ItemId}: {item.Title}{(item.IsEnabled ? string.Empty : " (disabled)")}");
				}
			}
			foreach (var toast in Android.Host.Device.Toasts) sb.AppendLine("-- toast: " + toast);
			Android.Host.Device.Toasts.Clear();
			foreach (var notification in Android.Host.Device.Notifications) sb.AppendLine("-- notification: " + notification);
			foreach (var uri in Android.Host.Device.OpenedUris) sb.AppendLine("-- opened: " + uri);
			Android.Host.Device.OpenedUris.Clear();
			return sb.ToString().TrimEnd();
		}

		static IEnumerable<string> Describe(View view, string indent)
		{
			if (view == null || view.Visibility != ViewStates.Visible) yield break;
			var own = DescribeOne(view);
			if (own != null) yield return indent + own;
			if (view is AdapterView list)
			{
				var items = Android.Host.Device.ItemViews(list);
				for (var i = 0; i < items.Count; i++)
				{
					var texts = Visible(items[i]).Select(DescribeItemPart).Where(t => !string.IsNullOrEmpty(t));
					var selected = list is AbsSpinner spinner && spinner.SelectedItemPosition == i ? " (selected)" : string.Empty;
					yield return $"{indent}  [{i}] {string.Join(" | ", texts)}{selected}";
				}
				yield break;
			}
			if (view is ViewPager pager)
			{
				var titles = Enumerable.Range(0, pager.Adapter?.Count ?? 0).Select(i => (i == pager.CurrentItem ? "*" : string.Empty) + pager.Adapter.GetPageTitle(i));
				yield return $"{indent}  pages: {string.Join(" | ", titles)}";
				foreach (var line in Describe(pager.CurrentPageView, indent + "  ")) yield return line;
				yield break;
			}
			if (view is ViewGroup group)
			{
				for (var i = 0; i < group.ChildCount; i++)
				{
					foreach (var line in Describe(group.GetChildAt(i), indent)) yield return line;
				}
			}
		}

		static string Name(View view)
		{
			var name = view.Id == 0 || view.Id == -1 ? null : Android.Host.Device.ResourceName(view.Id);
			return name == null ? string.Empty : " #" + name.Substring(name.IndexOf('/') + 1);
		}

		static string DescribeOne(View view)
		{
			var type = view.GetType().Name;
			var state = new StringBuilder();
			if (!view.Enabled) state.Append(" (disabled)");
			switch (view)
			{
				case CompoundButton check:
					return $"{type}{Name(view)} [{(check.Checked ? "x" : " ")}] \"{check.Text}\"{state}";
				case TextView text:
					if (!string.IsNullOrEmpty(text.Hint)) state.Append($" hint=\"{text.Hint}\"");
					if (!string.IsNullOrEmpty(text.Error)) state.Append($" error=\"{text.Error}\"");
					if (string.IsNullOrEmpty(text.Text) && state.Length == 0 && view.Id <= 0 && !(view is EditText)) return null;
					return $"{type}{Name(view)} \"{text.Text}\"{state}";
				case AdapterView list:
					return $"{type}{Name(view)} ({Android.Host.Device.ItemViews(list).Count} items){state}";
				case ViewPager _:
					return $"{type}{Name(view)}";
				case SearchView search:
					return $"{type}{Name(view)} \"{search.Query}\"";
				case Android.Gms.Maps.MapView map:
					return $"{type}{Name(view)} {map}";
				case ViewGroup _:
					return null;
				default:
					return view.Id > 0 ? $"{type}{Name(view)}{state}" : null;
			}
		}

		static string DescribeItemPart(View view)
		{
			switch (view)
			{
				case CompoundButton check:
					return $"[{(check.Checked ? "x" : " ")}] {check.Text}".TrimEnd();
				case TextView text:
					return string.IsNullOrEmpty(text.Text) ? null : text.Text;
				default:
					return null;
			}
		}

		#endregion
	}
}
