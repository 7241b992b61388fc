// Stand-in for AndroidX.Core text, widget and content helpers (Xamarin.AndroidX.Core).
using System.Text.RegularExpressions;
using Android.Content;
using Android.Content.PM;
using Android.Widget;

namespace AndroidX.Core.Text
{
	public static class HtmlCompat
	{
		public const int FromHtmlModeLegacy = 0;
		public const int FromHtmlModeCompact = 63;

		// The text of the HTML: <br> and paragraphs become line breaks, a div starts its own line, other tags go, entities are decoded.
		public static Java.Lang.ICharSequence FromHtml(string source, int flags)
		{
			// Flags are ignored and styling is lost here; Android returns styled spans.
			var text = Regex.Replace(source ?? "", @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"(?<=[^\n])<div[^>]*>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, "<[^>]+>", "");
			return new Java.Lang.String(System.Net.WebUtility.HtmlDecode(text));
		}
	}
}

namespace AndroidX.Core.Widget
{
	public static class TextViewCompat
	{
		public static void SetTextAppearance(TextView textView, int resId) => textView.SetTextAppearance(resId);
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
		public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
	}
}
