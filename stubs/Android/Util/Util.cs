// Stand-in for Android.Util (Mono.Android): log priorities, display metrics, dimension units and layout attribute sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Util
{
	public enum LogPriority
	{
		Verbose = 2,
		Debug = 3,
		Info = 4,
		Warn = 5,
		Error = 6
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 1920;
		public float Density { get; set; } = 3f;
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2
	}

	public interface IAttributeSet
	{
		int AttributeCount { get; }
		string GetAttributeName(int index);
		string GetAttributeValue(int index);
		string GetAttributeValue(string namespaceUri, string name);
		bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue);
		int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue);
	}

	// The attributes of one layout element, by local name (the namespace is ignored).
	internal sealed class AttributeSet : Java.Lang.Object, IAttributeSet
	{
		private readonly List<KeyValuePair<string, string>> items;

		internal AttributeSet(IEnumerable<KeyValuePair<string, string>> items) => this.items = items.ToList();

		internal string this[string name] => items.FirstOrDefault(i => i.Key == name).Value;
		public int AttributeCount => items.Count;
		public string GetAttributeName(int index) => items[index].Key;
		public string GetAttributeValue(int index) => items[index].Value;
		public string GetAttributeValue(string namespaceUri, string name) => this[name];
		public bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue) => bool.TryParse(this[attribute], out var b) ? b : defaultValue;
		public int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue) => int.TryParse(this[attribute], out var i) ? i : defaultValue;
	}
}
