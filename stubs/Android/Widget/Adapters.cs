// Stand-in for the Android.Widget adapters (Mono.Android): BaseAdapter, ArrayAdapter (with filtering), BaseExpandableListAdapter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Android.Database
{
	public abstract class DataSetObserver : Java.Lang.Object
	{
		public virtual void OnChanged() { }
		public virtual void OnInvalidated() { }
	}

	internal sealed class ActionObserver : DataSetObserver
	{
		private readonly Action action;
		public ActionObserver(Action action) => this.action = action;
		public override void OnChanged() => action();
		public override void OnInvalidated() => action();
	}
}

namespace Android.Widget
{
	using Android.Database;

	public interface IAdapter
	{
		int Count { get; }
		bool HasStableIds { get; }
		bool IsEmpty { get; }
		int ViewTypeCount { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		int GetItemViewType(int position);
		View GetView(int position, View convertView, ViewGroup parent);
		void RegisterDataSetObserver(DataSetObserver observer);
		void UnregisterDataSetObserver(DataSetObserver observer);
	}

	public interface IListAdapter : IAdapter
	{
		bool AreAllItemsEnabled();
		bool IsEnabled(int position);
	}

	public interface ISpinnerAdapter : IAdapter
	{
		View GetDropDownView(int position, View convertView, ViewGroup parent);
	}

	public interface IFilterable
	{
		Filter Filter { get; }
	}

	public abstract class Filter : Java.Lang.Object
	{
		/// <summary>
		/// Filtering runs synchronously in this stub, so the adapter's shown list has changed
		/// before the call returns; Android's Filter.filter works on a background thread and
		/// publishes results later on the UI thread.
		/// </summary>
		public abstract void DoFilter(string constraint);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		private readonly List<DataSetObserver> observers = new List<DataSetObserver>();

		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
		public virtual bool HasStableIds => false;
		public virtual bool IsEmpty => Count == 0;
		public virtual int ViewTypeCount => 1;
		public virtual int GetItemViewType(int position) => 0;
		public virtual bool AreAllItemsEnabled() => true;
		public virtual bool IsEnabled(int position) => true;
		public virtual void RegisterDataSetObserver(DataSetObserver observer) => observers.Add(observer);
		public virtual void UnregisterDataSetObserver(DataSetObserver observer) => observers.Remove(observer);
		public virtual void NotifyDataSetChanged() => observers.ToList().ForEach(o => o.OnChanged());
		public virtual void NotifyDataSetInvalidated() => observers.ToList().ForEach(o => o.OnInvalidated());
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	public class ArrayAdapter : BaseAdapter, IFilterable
	{
		private readonly Context context;
		private readonly int resource, fieldId;
		private int dropDownResource;
		private readonly List<object> objects;
		private List<object> shown;

		public ArrayAdapter(Context context, int resource) : this(context, resource, 0, new List<object>()) { }
		public ArrayAdapter(Context context, int resource, IList objects) : this(context, resource, 0, objects) { }
		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList objects)
		{
			this.context = context;
			this.resource = dropDownResource = resource;
			fieldId = textViewResourceId;
			this.objects = objects.Cast<object>().ToList();
		}

		public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId) => new ArrayAdapter(context, textViewResId, context.Resources.GetStringArray(textArrayResId));

		internal IList<object> Items => shown ?? objects;
		public Context Context => context;
		public override int Count => Items.Count;
		public override Java.Lang.Object GetItem(int position) => Wrap(Items[position]);
		public override long GetItemId(int position) => position;
		public int GetPosition(Java.Lang.Object item) => Items.ToList().FindIndex(o => Equals(Wrap(o), item) || Equals(o, item));
		public void SetDropDownViewResource(int resource) => dropDownResource = resource;
		public void Add(Java.Lang.Object item) => Insert(item, objects.Count);
		public void Insert(Java.Lang.Object item, int index)
		{
			objects.Insert(index, item is Java.Lang.String s ? s.ToString() : item);
			shown = null;
			NotifyDataSetChanged();
		}
		public void Clear()
		{
			objects.Clear();
			shown = null;
			NotifyDataSetChanged();
		}

		internal static Java.Lang.Object Wrap(object o) => o switch
		{
			null => null,
			Java.Lang.Object j => j,
			string s => new Java.Lang.String(s),
			_ => new Java.Lang.Object.Boxed(o)
		};

		public override View GetView(int position, View convertView, ViewGroup parent) => Make(position, resource, parent);
		public override View GetDropDownView(int position, View convertView, ViewGroup parent) => Make(position, dropDownResource, parent);

		private View Make(int position, int layout, ViewGroup parent)
		{
			var text = Items[position]?.ToString() ?? "";
			// A layout id from the android package (top byte 0x01) is not inflated here; a bare
			// TextView with id Text1 is built instead, whatever that layout holds.
			if (layout >> 24 == 0x01)
			{
				return new TextView(context) { Text = text, Id = Android.Resource.Id.Text1 };
			}
			var view = LayoutInflater.From(context).Inflate(layout, parent, false);
			var field = fieldId != 0 ? view.FindViewById<TextView>(fieldId) : view as TextView ?? view.Find(v => v is TextView) as TextView;
			if (field == null) throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
			field.Text = text;
			return view;
		}

		/// <summary>
		/// This stub creates a new filter on each read, while Android's ArrayAdapter keeps one.
		/// </summary>
		public Filter Filter => new ArrayFilter(this);

		// Prefix match on the whole text or on any word, case-insensitive, as Android's ArrayFilter.
		private sealed class ArrayFilter : Filter
		{
			private readonly ArrayAdapter adapter;
			public ArrayFilter(ArrayAdapter adapter) => this.adapter = adapter;

			public override void DoFilter(string constraint)
			{
				if (string.IsNullOrEmpty(constraint)) adapter.shown = null;
				else
				{
					var prefix = constraint.ToLowerInvariant();
					adapter.shown = adapter.objects.Where(o =>
					{
						var t = (o?.ToString() ?? "").ToLowerInvariant();
						return t.StartsWith(prefix) || t.Split(' ').Any(w => w.StartsWith(prefix));
					}).ToList();
				}
				adapter.NotifyDataSetChanged();
			}
		}
	}

	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context context, int resource) : base(context, resource) { }
		public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, (IList)objects.ToList()) { }
		public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource, (IList)objects) { }
		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, (IList)objects.ToList()) { }

		public T this[int position] => (T)Items[position];
		public int GetPosition(T item) => Items.IndexOf(item);
	}

	public interface IExpandableListAdapter
	{
		int GroupCount { get; }
		bool HasStableIds { get; }
		bool IsEmpty { get; }
		int GetChildrenCount(int groupPosition);
		Java.Lang.Object GetGroup(int groupPosition);
		Java.Lang.Object GetChild(int groupPosition, int childPosition);
		long GetGroupId(int groupPosition);
		long GetChildId(int groupPosition, int childPosition);
		View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
		View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
		bool IsChildSelectable(int groupPosition, int childPosition);
		void RegisterDataSetObserver(DataSetObserver observer);
		void UnregisterDataSetObserver(DataSetObserver observer);
	}

	public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
	{
		private readonly List<DataSetObserver> observers = new List<DataSetObserver>();

		public abstract int GroupCount { get; }
		public abstract bool HasStableIds { get; }
		public virtual bool IsEmpty => GroupCount == 0;
		public abstract int GetChildrenCount(int groupPosition);
		public abstract Java.Lang.Object GetGroup(int groupPosition);
		public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
		public abstract long GetGroupId(int groupPosition);
		public abstract long GetChildId(int groupPosition, int childPosition);
		public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
		public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
		public abstract bool IsChildSelectable(int groupPosition, int childPosition);
		public virtual void RegisterDataSetObserver(DataSetObserver observer) => observers.Add(observer);
		public virtual void UnregisterDataSetObserver(DataSetObserver observer) => observers.Remove(observer);
		public virtual void NotifyDataSetChanged() => observers.ToList().ForEach(o => o.OnChanged());
		public virtual void NotifyDataSetInvalidated() => observers.ToList().ForEach(o => o.OnInvalidated());
	}
}
