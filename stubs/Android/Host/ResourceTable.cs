// Stand-in for the Android resource system (aapt / Mono.Android): ids from the generated designer class, values and XML files embedded in the app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Android.Host
{
	internal static class ResourceTable
	{
		internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
		private static readonly Dictionary<int, (string Kind, string Name)> Names = new Dictionary<int, (string, string)>();
		private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>(StringComparer.Ordinal);
		internal static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
		internal static readonly Dictionary<string, string[]> Arrays = new Dictionary<string, string[]>();
		internal static readonly Dictionary<string, int> Colors = new Dictionary<string, int>();
		private static readonly Dictionary<string, XDocument> Files = new Dictionary<string, XDocument>();
		private static Assembly app;
		internal static XDocument Manifest { get; private set; }

		internal static void Load(Assembly assembly)
		{
			app = assembly;
			Names.Clear();
			Ids.Clear();
			Register(typeof(Android.Resource), true);
			var designer = assembly.GetTypes().FirstOrDefault(t => t.FullName == "_Microsoft.Android.Resource.Designer.Resource");
			if (designer != null) Register(designer, false);
			Strings.Clear();
			// Only these four framework strings resolve here; Android has many more.
			foreach (var s in new[] { "Ok:OK", "Cancel:Cancel", "Yes:Yes", "No:No" }) Strings["android:" + s.Split(':')[0]] = s.Split(':')[1];
			using (var manifest = assembly.GetManifestResourceStream("AndroidManifest.xml")) Manifest = manifest == null ? null : XDocument.Load(manifest);
			Files.Clear();
			foreach (var name in assembly.GetManifestResourceNames().Where(n => n.StartsWith("Resources/") && n.EndsWith(".xml")))
			{
				using var stream = assembly.GetManifestResourceStream(name);
				Files[name.Substring(10, name.Length - 14)] = XDocument.Load(stream);
			}
			foreach (var doc in Files.Where(f => f.Key.StartsWith("values")).Select(f => f.Value))
			{
				foreach (var e in doc.Root.Elements())
				{
					var n = (string)e.Attribute("name");
					switch (e.Name.LocalName)
					{
						case "string": Strings[n] = Unescape(e.Value); break;
						case "color": Colors[n] = ParseColor(e.Value.Trim()); break;
						case "string-array":
						case "array":
						case "integer-array": Arrays[n] = e.Elements("item").Select(i => Unescape(i.Value)).ToArray(); break;
					}
				}
			}
			foreach (var n in Arrays.Keys.ToList()) Arrays[n] = Arrays[n].Select(Text).ToArray();
		}

		private static void Register(Type root, bool framework)
		{
			foreach (var kind in root.GetNestedTypes())
			{
				foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
				{
					var id = (int)f.GetRawConstantValue();
					var name = (framework ? "android:" : "") + f.Name;
					Names[id] = (kind.Name, name);
					Ids[kind.Name + "/" + name] = id;
				}
			}
		}

		// An id for a name the designer does not know (e.g. a preference key shown as a view).
		internal static int DynamicId(string name)
		{
			var id = Id("Id", name);
			if (id != 0) return id;
			id = 0x7f7f0000 + Names.Count;
			Names[id] = ("Id", name);
			Ids["Id/" + name] = id;
			return id;
		}

		internal static string Name(int id) => Names.TryGetValue(id, out var n) ? n.Kind + "/" + n.Name : null;
		internal static string EntryName(int id) => Names.TryGetValue(id, out var n) ? n.Name : null;

		internal static int Id(string kind, string name)
		{
			kind = char.ToUpperInvariant(kind[0]) + kind.Substring(1);
			return Ids.TryGetValue(kind + "/" + name, out var id) || Ids.TryGetValue(kind + "/" + name.Replace('.', '_'), out id) ? id : 0;
		}

		internal static XDocument File(int id)
		{
			if (!Names.TryGetValue(id, out var n)) throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			return Files.TryGetValue(n.Kind.ToLowerInvariant() + "/" + n.Name, out var doc) ? doc : throw new Android.Content.Res.Resources.NotFoundException(n.Kind + "/" + n.Name + " has no XML file");
		}

		internal static string String(int id)
		{
			if (Names.TryGetValue(id, out var n) && n.Kind == "String" && Strings.TryGetValue(n.Name, out var s)) return s;
			throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
		}

		// "@string/x", "@android:string/x" or a literal.
		internal static string Text(string value)
		{
			if (value == null || !value.StartsWith("@")) return value;
			var (kind, name) = Reference(value);
			return kind == "string" && Strings.TryGetValue(name, out var s) ? s : value;
		}

		internal static (string Kind, string Name) Reference(string value)
		{
			var m = Regex.Match(value, @"^@\+?(?:android:)?([A-Za-z]+)/(.+)$");
			return m.Success ? (m.Groups[1].Value, value.Contains("android:") ? "android:" + m.Groups[2].Value : m.Groups[2].Value) : (null, null);
		}

		internal static int ReferenceId(string value)
		{
			var (kind, name) = Reference(value);
			return kind == null ? 0 : Id(kind, name);
		}

		internal static int ParseColor(string value)
		{
			if (value.StartsWith("@"))
			{
				var (_, name) = Reference(value);
				return Colors.TryGetValue(name, out var c) ? c : 0;
			}
			var hex = value.TrimStart('#');
			if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(ch => new string(ch, 2)));
			var v = Convert.ToUInt32(hex, 16);
			return unchecked((int)(hex.Length == 6 ? 0xff000000 | v : v));
		}

		private static string Unescape(string s)
		{
			s = s.Trim();
			if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
			var sb = new StringBuilder();
			for (var i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					var c = s[++i];
					sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
				}
				else sb.Append(s[i]);
			}
			return sb.ToString();
		}

	}
}
