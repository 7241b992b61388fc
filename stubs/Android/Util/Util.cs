// Stand-in for Android.Util (Mono.Android): the log, display metrics, dimension units and layout attribute sets.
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
		Error = 6,
		Assert = 7
	}

	public static class Log
	{
		public static readonly List<string> Lines = new List<string>();

		public static int WriteLine(LogPriority priority, string tag, string msg)
		{
			lock (Lines) Lines.Add($"{priority.ToString()[0]}/{tag}: {msg}");
			return 0;
		}

		public static int Verbose(string tag, string msg) => WriteLine(LogPriority.Verbose, tag, msg);
		public static int Debug(string tag, string msg) => WriteLine(LogPriority.Debug, tag, msg);
		public static int Info(string tag, string msg) => WriteLine(LogPriority.Info, tag, msg);
		public static int Warn(string tag, string msg) => WriteLine(LogPriority.Warn, tag, msg);
		public static int Error(string tag, string msg) => WriteLine(LogPriority.Error, tag, msg);
		public static int Error(string tag, string msg, Java.Lang.Throwable tr) => WriteLine(LogPriority.Error, tag, msg + " " + tr);
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 1920;
		public float Density { get; set; } = 3f;
		public float ScaledDensity { get; set; } = 3f;
		public int DensityDpi { get; set; } = 480;
		public float Xdpi { get; set; } = 480f;
		public float Ydpi { get; set; } = 480f;
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
		Pt = 3,
		In = 4,
		Mm = 5
	}

	public static class TypedValue
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
		{
			ComplexUnitType.Dip => value * metrics.Density,
			ComplexUnitType.Sp => value * metrics.ScaledDensity,
			ComplexUnitType.Pt => value * metrics.Xdpi / 72,
			ComplexUnitType.In => value * metrics.Xdpi,
			ComplexUnitType.Mm => value * metrics.Xdpi / 25.4f,
			_ => value
		};
	}

	public interface IAttributeSet
	{
		int AttributeCount { get; }
		string GetAttributeName(int index);
		string GetAttributeValue(int index);
		string GetAttributeValue(string namespaceUri, string name);
		bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue);
		int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue);
		int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue);
		int IdAttributeResourceValue(int defaultValue);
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
		public int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue) => this[attribute] is string v && Host.ResourceTable.ReferenceId(v) is int id && id != 0 ? id : defaultValue;
		public int IdAttributeResourceValue(int defaultValue) => GetAttributeResourceValue(null, "id", defaultValue);
	}
}
