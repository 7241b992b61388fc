// Stand-in for Android.Net.Uri (Mono.Android): a parsed uri string.
namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object
	{
		readonly string text;

		Uri(string text) { this.text = text; }

		public static Uri Parse(string uriString) => new Uri(uriString);

		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

		public string Scheme
		{
			get
			{
				int colon = text.IndexOf(':'), cut = text.IndexOfAny(new[] { '/', '?', '#' });
				return colon > 0 && (cut < 0 || colon < cut) ? text.Substring(0, colon) : null;
			}
		}

		public string Path
		{
			get
			{
				var rest = Scheme == null ? text : text.Substring(Scheme.Length + 1);
				if (rest.StartsWith("//"))
				{
					int slash = rest.IndexOfAny(new[] { '/', '?', '#' }, 2);
					rest = slash < 0 ? string.Empty : rest.Substring(slash);
				}
				else if (Scheme != null && !rest.StartsWith("/"))
					return null;
				int end = rest.IndexOfAny(new[] { '?', '#' });
				return System.Uri.UnescapeDataString(end < 0 ? rest : rest.Substring(0, end));
			}
		}

		public override string ToString() => text;
	}
}
