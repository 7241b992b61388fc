// Stand-in for Android.Views.LayoutInflater (Mono.Android): builds a new view tree from the app's layout XML on every call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Host;
using Android.Util;

namespace Android.Views
{
	public class InflateException : Java.Lang.Exception
	{
		public InflateException(string message) : base(message) { }
	}

	public class LayoutInflater : Java.Lang.Object
	{
		private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

		internal LayoutInflater(Context context, AndroidX.Fragment.App.FragmentManager fragments = null)
		{
			Context = context;
			Fragments = fragments;
		}

		public Context Context { get; }
		internal AndroidX.Fragment.App.FragmentManager Fragments { get; }

		public static LayoutInflater From(Context context) => context is Android.App.Activity a ? a.LayoutInflater : new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var doc = ResourceTable.File(resource);
			if (doc.Root.Name.LocalName == "merge")
			{
				if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				AddChildren(doc.Root, root);
				return root;
			}
			var view = Create(doc.Root, root);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		private View Create(XElement e, ViewGroup parent)
		{
			var attrs = new AttributeSet(e.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => new KeyValuePair<string, string>(a.Name.LocalName, a.Value)));
			var name = e.Name.LocalName;
			if (name == "include")
			{
				var included = ResourceTable.File(ResourceTable.ReferenceId(attrs["layout"])).Root;
				var v = Create(included, parent);
				// Only id and visibility carry over from the include tag; Android also lets its
				// layout_ attributes override those of the included root.
				if (attrs["id"] is string iid) v.Id = ResourceTable.ReferenceId(iid);
				if (attrs["visibility"] is string vis) v.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
				return v;
			}
			if (name == "fragment" || name == "androidx.fragment.app.FragmentContainerView")
			{
				var fm = Fragments ?? (Context as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager ?? throw new InflateException("<fragment> needs a FragmentActivity");
				return fm.InflateFragment(attrs["name"] ?? attrs["class"], ResourceTable.ReferenceId(attrs["id"] ?? ""), attrs["tag"], parent, this);
			}
			var type = ViewType(name);
			var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null)
				?? throw new InflateException($"{type.FullName} has no (Context, IAttributeSet) constructor");
			View view;
			try
			{
				view = (View)ctor.Invoke(new object[] { Context, attrs });
			}
			catch (TargetInvocationException ex)
			{
				// The constructor's own exception is rethrown as is, where Android wraps it in an
				// InflateException.
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
			int width = Size(attrs["layout_width"]), height = Size(attrs["layout_height"]);
			view.LayoutParameters ??= parent is Android.Widget.TableRow ? new Android.Widget.TableRow.LayoutParams() : parent is Android.Widget.LinearLayout ? new Android.Widget.LinearLayout.LayoutParams(width, height)
				: parent is Android.Widget.FrameLayout ? new Android.Widget.FrameLayout.LayoutParams(width, height) : new ViewGroup.MarginLayoutParams(width, height);
			if (view is ViewGroup group) AddChildren(e, group);
			view.FinishInflate();
			return view;
		}

		private void AddChildren(XElement e, ViewGroup group)
		{
			foreach (var c in e.Elements())
			{
				// Android gives focus to the enclosing view for this tag; here the tag is dropped.
				if (c.Name.LocalName == "requestFocus") continue;
				var child = Create(c, group);
				if (child.Parent == null) group.AddView(child);
			}
		}

		/// <summary>
		/// Explicit sizes such as dp values become 0 here, whereas Android parses them into pixels.
		/// </summary>
		private static int Size(string value) => value == "wrap_content" ? ViewGroup.LayoutParams.WrapContent : value == null || value == "match_parent" || value == "fill_parent" ? ViewGroup.LayoutParams.MatchParent : 0;

		// Framework views by simple name, AndroidX views by Java name, the app's own views by full C# name.
		internal static Type ViewType(string name)
		{
			lock (Types)
			{
				if (Types.TryGetValue(name, out var cached)) return cached;
				var types = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
				{
					try { return a.GetTypes(); }
					catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); }
				}).Where(t => typeof(View).IsAssignableFrom(t)).ToList();
				var type = !name.Contains('.')
					? new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => typeof(View).Assembly.GetType(ns + name)).FirstOrDefault(t => t != null)
					: types.FirstOrDefault(t => t.FullName == name) ?? types.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
				return Types[name] = type ?? throw new InflateException("Error inflating class " + name);
			}
		}
	}
}
