// Stand-in for Android.Text (Mono.Android): input types, filters, spans and text change events.
using System;
using System.Collections.Generic;
using System.Text;

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		Null = 0,
		ClassText = 1,
		ClassNumber = 2,
		ClassPhone = 3,
		NumberFlagSigned = 4096,
		NumberFlagDecimal = 8192,
		TextFlagMultiLine = 131072
	}

	public enum SpanTypes
	{
		ExclusiveExclusive = 33
	}

	public interface ISpanned : Java.Lang.ICharSequence
	{
	}

	public interface ISpannable : ISpanned
	{
		void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
	}

	public interface IEditable : ISpannable
	{
	}

	public interface IInputFilter
	{
		Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
	}

	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		public InputFilterLengthFilter(int max) => Max = max;
		public int Max { get; }

		public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
		{
			var keep = Max - (dest.Length() - (dend - dstart));
			if (keep >= end - start) return null;
			// Unlike Android's LengthFilter, this cut does not back off when it would split a
			// surrogate pair.
			return new Java.Lang.String(keep <= 0 ? "" : source.ToString().Substring(start, keep));
		}
	}

	public class SpannableStringBuilder : Java.Lang.Object, IEditable
	{
		private readonly StringBuilder text = new StringBuilder();
		internal readonly List<(Java.Lang.Object What, int Start, int End)> Spans = new List<(Java.Lang.Object, int, int)>();

		public SpannableStringBuilder() { }

		public SpannableStringBuilder Append(string value)
		{
			text.Append(value);
			return this;
		}

		/// <summary>
		/// Spans are only recorded here: flags are ignored, and an out-of-range start or end does
		/// not throw as it does on Android.
		/// </summary>
		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => Spans.Add((what, start, end));
		public int Length() => text.Length;
		public override string ToString() => text.ToString();
		public IEnumerator<char> GetEnumerator() => ToString().GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	internal sealed class Spanned : Java.Lang.Object, ISpanned, IEditable
	{
		private readonly string text;
		public Spanned(string text) => this.text = text ?? "";
		public int Length() => text.Length;
		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) { }
		public override string ToString() => text;
		public IEnumerator<char> GetEnumerator() => text.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class TextUtils : Java.Lang.Object
	{
		public sealed class TruncateAt : Java.Lang.Object
		{
			private TruncateAt() { }
			public static TruncateAt End { get; } = new TruncateAt();
		}
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
		{
			Text = text;
			Start = start;
			BeforeCount = before;
			AfterCount = after;
		}

		public IEnumerable<char> Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable) => Editable = editable;
		public IEditable Editable { get; }
	}
}

namespace Android.Text.Style
{
	public class URLSpan : Java.Lang.Object
	{
		public URLSpan(string url) => URL = url;
		public string URL { get; }
	}
}
