// Stand-in for the company's backend (the .../mobileoem/api/ the phone registers with and syncs with) and for the Google Directions API.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Api;

namespace StandIn
{
	public class Account { public string username; public string password; }
	public class Company { public string referenceno; public int pin; public string account; public string activationcode; }
	public class Device { public string deviceid; public string account; }

	public class StandInData
	{
		public Account activation;
		public int maxerrors = 3;
		public List<Company> companies = new();
		public List<Account> accounts = new();
		public List<Device> devices = new();
		public Dictionary<string, JArray> data = new();
	}

	public static class StandInServer
	{
		static readonly JsonSerializerSettings S = new() { DateParseHandling = DateParseHandling.None };
		static readonly JsonSerializer Ser = JsonSerializer.Create(S);

		// resource: DTO, key property, methods besides GET (P = POST, U = PUT)
		static readonly Dictionary<string, (Type Type, string Key, string Methods)> Resources = new()
		{
			["phonesetting"] = (typeof(PhoneSettingData), "key", ""),
			["companysetting"] = (typeof(CompanySettingData), "key", ""),
			["people"] = (typeof(PeopleData), "id", ""),
			["peopletrip"] = (typeof(PeopleTripData), "peopleid", "P"),
			["site"] = (typeof(SiteData), "id", ""),
			["time"] = (typeof(TimeData), "id", "PU"),
			["timex"] = (typeof(TimeXData), "id", "PU"),
			["timexdef"] = (typeof(TimeXDefData), "id", ""),
			["schedule"] = (typeof(ScheduleData), "id", ""),
			["message"] = (typeof(MessageData), "id", "PU"),
			["expensetype"] = (typeof(ExpenseTypeData), "id", ""),
			["expense"] = (typeof(ExpenseData), "id", "PU"),
			["excursion"] = (typeof(ExcursionData), "id", "PU"),
			["survey"] = (typeof(SurveyData), "id", ""),
			["surveysitelink"] = (typeof(SurveySiteLinkData), "id", ""),
			["surveyitem"] = (typeof(SurveyItemData), "id", ""),
			["surveyitempath"] = (typeof(SurveyItemPathData), "id", ""),
			["audit"] = (typeof(AuditData), "auditid", ""),
			["audititem"] = (typeof(AuditItemData), "audititemid", ""),
			["service"] = (typeof(ServiceData), "phonecommandid", "U"),
			["nfctag"] = (typeof(NfcTagData), "id", "P"),
			["surveyitemresponse"] = (typeof(SurveyItemResponseData), "id", "P"),
			["auditresponse"] = (typeof(AuditResponseData), "id", "P"),
			["auditresponseitem"] = (typeof(AuditResponseItemData), "auditresponseitemid", "P"),
			["photo"] = (typeof(PhotoData), "id", "P"),
			["applog"] = (typeof(AppLogData), "id", "P"),
			["version"] = (typeof(ApplicationData), "versionid", "P"),
			["pushchannel"] = (typeof(PushChannelData), "id", "P"),
			["location"] = (typeof(LocationData), "id", "P"),
			["biotouchenrollment"] = (typeof(BiotouchEnrollmentData), "id", "P"),
		};

		public static void Main(string[] args)
		{
			var c = new ConfigurationBuilder().AddCommandLine(args).Build();
			var app = Start(c["data"] ?? throw new ArgumentException("usage: --urls http://127.0.0.1:PORT --data FILE"), c["urls"] ?? "http://127.0.0.1:5080");
			Console.WriteLine("Stand-in server on " + string.Join(", ", app.Urls));
			app.WaitForShutdown();
		}

		// url may name port 0; the bound address is then in app.Urls
		public static WebApplication Start(string dataFile, string url)
		{
			var host = new Uri(url).Host;
			if (host != "127.0.0.1" && host != "localhost" && host != "[::1]")
				throw new ArgumentException("The stand-in server binds to loopback only: " + url);
			var b = WebApplication.CreateBuilder();
			b.Logging.ClearProviders();
			b.WebHost.UseUrls(url);
			var app = b.Build();
			new Backend(Load(dataFile)).Map(app);
			app.StartAsync().GetAwaiter().GetResult();
			return app;
		}

		static StandInData Load(string file)
		{
			var d = JsonConvert.DeserializeObject<StandInData>(File.ReadAllText(file), S);
			foreach (var v in d.data.Values.SelectMany(a => a.Descendants()).OfType<JValue>().Where(v => v.Type == JTokenType.String))
			{
				var m = Regex.Match((string)v.Value, @"^today(?:([+-]\d+)d)? (\d\d:\d\d)$");
				if (m.Success)
					v.Value = DateTime.Today.AddDays(m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : 0).ToString("yyyy-MM-dd") + "T" + m.Groups[2].Value + ":00";
			}
			return d;
		}

		static JObject Normalize(JObject row, Type type) => JObject.FromObject(row.ToObject(type, Ser), Ser);

		static IResult Json(object o) => Results.Content(JsonConvert.SerializeObject(o), "application/json");

		static async Task<T> Body<T>(HttpRequest r) => JsonConvert.DeserializeObject<T>(await new StreamReader(r.Body).ReadToEndAsync(), S);

		static string Base64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

		class Backend
		{
			readonly StandInData D;
			readonly Dictionary<string, List<JObject>> Store = new();
			long Rv;

			public Backend(StandInData d)
			{
				D = d;
				foreach (var r in Resources.Keys)
					Store[r] = new List<JObject>();
				foreach (var (name, rows) in d.data)
				{
					if (!Resources.TryGetValue(name, out var res))
						throw new InvalidDataException("Unknown resource in data: " + name);
					foreach (JObject row in rows)
						Store[name].Add(Stamp(Normalize(row, res.Type)));
				}
			}

			JObject Stamp(JObject row)
			{
				row["rvno"] = ++Rv;
				if (row.ContainsKey("rvnoextra"))
					row["rvnoextra"] = Rv;
				if (row["list"] is JArray list)
					foreach (var item in list.OfType<JObject>())
						item["rvno"] = Rv;
				return row;
			}

			string User(HttpRequest r, IEnumerable<Account> accounts)
			{
				var h = r.Headers.Authorization.ToString();
				if (!h.StartsWith("Basic ")) return null;
				try
				{
					var p = Encoding.UTF8.GetString(Convert.FromBase64String(h.Substring(6))).Split(':', 2);
					return accounts.Any(a => a.username == p[0] && a.password == p[1]) ? p[0] : null;
				}
				catch (FormatException) { return null; }
			}

			string Encoded(HttpRequest r, string account)
			{
				var a = D.accounts.First(x => x.username == account);
				return Base64($"{a.username}|{Base64(a.password)}|{r.Scheme}://{r.Host}/mobileoem/api/");
			}

			IResult One(HttpRequest r, string resource, Func<JObject, bool> match)
			{
				if (User(r, D.accounts) == null) return Results.Unauthorized();
				lock (Store)
				{
					var row = Store[resource].FirstOrDefault(match);
					return row == null ? Results.NotFound() : Json(row);
				}
			}

			// As the backend does: an open time older than its employee's auto-logout hours is logged out at login + hours.
			void AutoLogout()
			{
				foreach (var t in Store["time"].Where(t => t["logoutdatetime"].Type == JTokenType.Null).ToList())
				{
					var hours = (int?)Store["people"].FirstOrDefault(p => (long)p["id"] == (long)t["peopleid"])?["autologouthours"] ?? 0;
					var login = DateTime.Parse((string)t["logindatetime"], CultureInfo.InvariantCulture);
					if (hours <= 0 || login.AddHours(hours) > DateTime.Now) continue;
					t["logoutdatetime"] = login.AddHours(hours).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
					t["isautologgedout"] = true;
					t["autologouthours"] = hours;
					Stamp(t);
				}
			}

			public void Map(WebApplication app)
			{
				var api = app.MapGroup("/mobileoem/api");

				api.MapGet("ping", (HttpRequest r) => User(r, D.accounts) == null ? Results.Unauthorized() : Json(true));

				api.MapPost("registration", async (HttpRequest r) =>
				{
					if (User(r, new[] { D.activation }) == null) return Results.Unauthorized();
					var q = await Body<RegistrationRequestData>(r);
					var c = D.companies.FirstOrDefault(x => string.Equals(x.referenceno, q.companyreferenceno?.Trim(), StringComparison.OrdinalIgnoreCase));
					if (c != null && c.pin == q.pin && q.errorcount < D.maxerrors)
						return Json(new ActivationData { result = true, encodeddata = Encoded(r, c.account), message = "Phone registered." });
					var n = q.errorcount + 1;
					return Json(new ActivationData
					{
						result = false, errorcount = n,
						message = n >= D.maxerrors ? "Too many failed attempts. Please contact your administrator." : "Company reference or PIN not recognised."
					});
				});

				api.MapPost("registration/complete", (HttpRequest r) => User(r, D.accounts) == null ? Results.Unauthorized() : Json(new ApiResult { msg = "Registration complete." }));

				api.MapPost("registration/verify", async (HttpRequest r) =>
				{
					var u = User(r, D.accounts);
					if (u == null) return Results.Unauthorized();
					var code = (string)(await Body<JObject>(r))?["activationcode"];
					var ok = D.companies.Any(c => c.account == u && c.activationcode == code?.Trim());
					return Json(new ActivationResultData { result = ok, invalid = !ok, message = ok ? "Phone activated." : "The activation code is not valid. Please register again." });
				});

				api.MapGet("activation/{deviceId}", (HttpRequest r, string deviceId) =>
				{
					var d = D.devices.FirstOrDefault(x => x.deviceid == deviceId);
					return Json(d == null
						? new ActivationData { result = false, message = "This device is not known. Give its device id to your administrator." }
						: new ActivationData { result = true, encodeddata = Encoded(r, d.account), message = "Phone activated." });
				});

				api.MapGet("site/{guid:guid}", (HttpRequest r, Guid guid) => One(r, "site", s => Guid.TryParse((string)s["siteuniqueid"], out var g) && g == guid));

				api.MapGet("audit/{id:long}", (HttpRequest r, long id) => One(r, "audit", a => (long)a["auditid"] == id));

				api.MapGet("{resource}", (HttpRequest r, string resource, long? rvno, long? rvnoextra) =>
				{
					if (User(r, D.accounts) == null) return Results.Unauthorized();
					if (!Store.ContainsKey(resource)) return Results.NotFound();
					var since = Math.Min(rvno ?? -1, rvnoextra ?? rvno ?? -1);
					lock (Store)
					{
						if (resource == "time") AutoLogout();
						return Json(Store[resource].Where(x => ((long?)x["rvno"] ?? 0) > since && !(resource == "service" && (bool)x["hasrun"])).OrderBy(x => (long)x["rvno"]).ToList());
					}
				});

				api.MapPost("{resource}", async (HttpRequest r, string resource) =>
				{
					if (User(r, D.accounts) == null) return Results.Unauthorized();
					if (!Resources.TryGetValue(resource, out var res) || !res.Methods.Contains('P')) return Results.NotFound();
					var row = Normalize(await Body<JObject>(r), res.Type);
					lock (Store)
					{
						var rows = Store[resource];
						long id;
						if (res.Key == "peopleid")
						{
							id = (long)row[res.Key];
							rows.RemoveAll(x => (long)x[res.Key] == id);
						}
						else
							row[res.Key] = id = rows.Select(x => (long?)x[res.Key] ?? 0).DefaultIfEmpty().Max() + 1;
						rows.Add(Stamp(row));
						return Json(new ApiResult { id = id, msg = "Stored." });
					}
				});

				api.MapPut("{resource}/{id:long}", async (HttpRequest r, string resource, long id) =>
				{
					if (User(r, D.accounts) == null) return Results.Unauthorized();
					if (!Resources.TryGetValue(resource, out var res) || !res.Methods.Contains('U')) return Results.NotFound();
					var row = Normalize(await Body<JObject>(r), res.Type);
					lock (Store)
					{
						var rows = Store[resource];
						var i = rows.FindIndex(x => (long?)x[res.Key] == id);
						if (i < 0) return Results.NotFound();
						row[res.Key] = id;
						rows[i] = Stamp(row);
						return Json(new ApiResult { id = id, msg = "Updated." });
					}
				});

				// Only origin, destination and units are read: no API key is needed, and mode,
				// waypoints and language are ignored, whereas the Google Directions API requires a
				// key and honours those parameters.
				app.MapGet("/maps/api/directions/json", (HttpRequest r) => Json(Directions(r.Query["origin"], r.Query["destination"], r.Query["units"] == "imperial")));
			}
		}

		#region Directions

		/// <summary>
		/// Every leg is timed at this fixed 40 km/h, not from road or traffic data as with Google;
		/// for example, 1000 m takes 90 s, which rounds to 2 mins.
		/// </summary>
		const double Speed = 40 / 3.6; // metres a second

		/// <summary>
		/// Only "lat,lng" is accepted, with lat within ±90 and lng within ±180; an address or place
		/// id, which Google would geocode, gives null and so ZERO_RESULTS.
		/// </summary>
		static (double Lat, double Lng)? Point(string s)
		{
			var p = (s ?? "").Split(',');
			if (p.Length == 2 && double.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) && double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng)
				&& Math.Abs(lat) <= 90 && Math.Abs(lng) <= 180)
				return (lat, lng);
			return null;
		}

		/// <summary>
		/// Straight great-circle distance (haversine on a sphere of radius 6371 km), not the
		/// distance along roads that Google reports.
		/// </summary>
		static double Metres((double Lat, double Lng) a, (double Lat, double Lng) b)
		{
			double R(double d) => d * Math.PI / 180;
			var h = Math.Pow(Math.Sin(R(b.Lat - a.Lat) / 2), 2) + Math.Cos(R(a.Lat)) * Math.Cos(R(b.Lat)) * Math.Pow(Math.Sin(R(b.Lng - a.Lng) / 2), 2);
			return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
		}

		static object Distance(double m, bool imperial) => new
		{
			value = Math.Round(m).ToString(CultureInfo.InvariantCulture),
			text = imperial
				? (m >= 160.9344 ? (m / 1609.344).ToString("0.0", CultureInfo.InvariantCulture) + " mi" : Math.Round(m * 3.28084) + " ft")
				: (m >= 1000 ? (m / 1000).ToString("0.0", CultureInfo.InvariantCulture) + " km" : Math.Round(m) + " m")
		};

		static object Duration(double s)
		{
			var mins = Math.Max(1, (int)Math.Round(s / 60));
			string Plural(int n, string unit) => n + " " + unit + (n == 1 ? "" : "s");
			return new
			{
				value = Math.Round(s).ToString(CultureInfo.InvariantCulture),
				text = mins >= 60 ? Plural(mins / 60, "hour") + (mins % 60 > 0 ? " " + Plural(mins % 60, "min") : "") : Plural(mins, "min")
			};
		}

		static object Location((double Lat, double Lng) p) => new { lat = p.Lat, lng = p.Lng };

		/// <summary>
		/// Five evenly spaced points on the straight segment are encoded, not road geometry as in
		/// Google's polylines.
		/// </summary>
		static string Polyline((double Lat, double Lng) a, (double Lat, double Lng) b)
		{
			var sb = new StringBuilder();
			long pLat = 0, pLng = 0;
			void Enc(long v)
			{
				v = v < 0 ? ~(v << 1) : v << 1;
				for (; v >= 0x20; v >>= 5)
					sb.Append((char)((0x20 | (v & 0x1f)) + 63));
				sb.Append((char)(v + 63));
			}
			for (var i = 0; i <= 4; i++)
			{
				long lat = (long)Math.Round((a.Lat + (b.Lat - a.Lat) * i / 4) * 1e5), lng = (long)Math.Round((a.Lng + (b.Lng - a.Lng) * i / 4) * 1e5);
				Enc(lat - pLat);
				Enc(lng - pLng);
				(pLat, pLng) = (lat, lng);
			}
			return sb.ToString();
		}

		// one route: north or south to the destination's latitude, then east or west to it
		static object Directions(string origin, string destination, bool imperial)
		{
			// Google routes along roads; here there is a single route with at most two steps, e.g.
			// from 0,0 to 1,1 it is "Head north" and then "Turn right and head east".
			var a = Point(origin);
			var b = Point(destination);
			if (a == null || b == null || a == b)
				return new { status = "ZERO_RESULTS", routes = new object[0] };
			var from = a.Value;
			var to = b.Value;
			var corner = (to.Lat, from.Lng);
			var ns = to.Lat > from.Lat ? "north" : "south";
			var ew = to.Lng > from.Lng ? "east" : "west";
			var legs = new List<((double Lat, double Lng) Start, (double Lat, double Lng) End, string Html, string Maneuver)>();
			if (from.Lat != to.Lat)
				legs.Add((from, corner, $"Head <b>{ns}</b>", null));
			if (from.Lng != to.Lng)
			{
				var turn = (ns == "north") == (ew == "east") ? "right" : "left";
				legs.Add((corner, to, legs.Count == 0 ? $"Head <b>{ew}</b>" : $"Turn <b>{turn}</b> and head <b>{ew}</b>", legs.Count == 0 ? null : "turn-" + turn));
			}
			var metres = legs.Select(l => Metres(l.Start, l.End)).ToList();
			var steps = legs.Select((l, i) => new
			{
				distance = Distance(metres[i], imperial),
				duration = Duration(metres[i] / Speed),
				start_location = Location(l.Start),
				end_location = Location(l.End),
				html_instructions = l.Html + (i == legs.Count - 1 ? "<div>Destination will be ahead</div>" : ""),
				maneuver = l.Maneuver,
				polyline = new { points = Polyline(l.Start, l.End) }
			}).ToList();
			// The response has fewer fields than Google's: there are no bounds, no
			// overview_polyline, no geocoded_waypoints and no alternative routes.
			return new
			{
				status = "OK",
				routes = new[]
				{
					new
					{
						copyrights = "Route computed by the PellaTra stand-in server",
						legs = new[] { new { distance = Distance(metres.Sum(), imperial), duration = Duration(metres.Sum() / Speed), start_location = Location(from), end_location = Location(to), steps } }
					}
				}
			};
		}

		#endregion
	}
}
