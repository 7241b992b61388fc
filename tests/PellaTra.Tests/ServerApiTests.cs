/*
 * Runs the app's own tasks through TaskQueue against an in-process server loaded from
 * server-data.json, then checks the local SQLite database, shared preferences or the server's
 * resources. Each test gets a new server on a free port and a new device data directory. Dispose
 * tears both down after cancelling queued tasks and closing connections. SignIn writes the URL and
 * credentials to preferences before a task runs, and Run queues a task and waits for the device to
 * go idle.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Android.App;
using Android.Content;
using Android.Gms.Maps.Model;
using AndroidX.Preference;
using BrataNor;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using PellaTra.Db;
using PellaTra.Logic;
using PellaTra.Tasks;
using SQLite;
using StandIn;
using Xunit;

namespace PellaTra.Tests
{
  // The app's own tasks against the stand-in server, started in process on a free loopback port.
  public class ServerApiTests : IDisposable
  {
    readonly WebApplication Server;
    readonly string Api;
    /// <summary>
    /// Unique for each test instance, so Dispose can delete it recursively without touching another
    /// test's data.
    /// </summary>
    readonly string DataDir = Path.Combine(Path.GetTempPath(), "pellatra-server-tests-" + Guid.NewGuid().ToString("N"));

    public ServerApiTests()
    {
      // Port 0 lets the system pick a free port, and Urls then reports the bound address.
      Server = StandInServer.Start(Path.Combine(AppContext.BaseDirectory, "TestData", "server-data.json"), "http://127.0.0.1:0");
      Api = Server.Urls.First() + "/mobileoem/api/";
      Android.Host.Device.Start(typeof(PellaTra.Resource).Assembly, DataDir);
    }

    public void Dispose()
    {
      // Tasks are cancelled and connections closed before the directory is deleted, so nothing
      // still uses its files.
      TaskQueue.Instance.CancelAll();
      DbLogic.CloseAllConnections(true);
      Server.StopAsync().Wait();
      Directory.Delete(DataDir, true);
    }

    static ISharedPreferences Prefs => PreferenceManager.GetDefaultSharedPreferences(Application.Context);

    void SignIn(string username, string password) => Prefs.Edit().PutString("Url", Api).PutString("Username", username).PutString("Password", password).Commit();

    /// <summary>
    /// Device.Wait must return true within 60 seconds, or the test fails instead of checking a
    /// half-finished task.
    /// </summary>
    static void Run(TaskBase task)
    {
      TaskQueue.Instance.Queue(task);
      Assert.True(Android.Host.Device.Wait(TimeSpan.FromSeconds(60)));
    }

    /// <summary>
    /// Opens the app's database file, named after the package in the files directory, to read what
    /// the tasks stored.
    /// </summary>
    static SQLiteConnection Db() => new SQLiteConnection(Path.Combine(Application.Context.FilesDir.AbsolutePath, Application.Context.PackageName));

    JArray Listed(string resource)
    {
      using var client = new HttpClient();
      client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("test-phone:test-phone-pw")));
      return JArray.Parse(client.GetStringAsync(Api + resource).Result);
    }

    [Fact]
    public void DataSync_stores_the_company_data_and_sends_an_unsynced_clock_in()
    {
      SignIn("test-phone", "test-phone-pw");
      var site = Guid.Parse("8e1d2c3b-4a59-4f6e-8d7c-9b0a1f2e3d21");
      // An unsynced clock-in saved before the sync, which DataSync must upload.
      DbLogic.SaveTime(new Time { UniqueId = Guid.NewGuid(), EmployeeId = 11, LoginDateTime = DateTime.Today.AddHours(8), InSiteUniqueId = site, InUnknownSiteType = "QR" });

      Run(new DataSyncTask(DataSyncFlags.All));

      using var db = Db();
      Assert.Equal("Tess Tester", db.Table<Employee>().Single().EmployeeName); // the inactive one is not kept
      Assert.Equal(new[] { "S21", "S22" }, db.Table<Site>().OrderBy(s => s.ReferenceNo).ToList().Select(s => s.ReferenceNo));
      Assert.Equal("NZ", db.Find<CompanySetting>("CountryCode").Value);
      Assert.Equal("True", db.Find<PhoneSetting>("SupportSchedules").Value);
      Assert.Equal(new[] { "Km", "Task" }, db.Table<TimeXDef>().OrderBy(d => d.DataOrder).ToList().Select(d => d.DataLabel));
      Assert.Equal(2, db.Table<TimeXDefList>().Count());
      var schedule = db.Table<Schedule>().Single();
      Assert.Equal((11L, DateTime.Today.AddHours(8)), (schedule.EmployeeId, schedule.StartTime.Value));
      Assert.Equal("Open the gates", db.Table<ScheduleTask>().Single().Description);

      var time = db.Table<Time>().Single();
      // After the upload the local row is marked in sync, and its RemoteId, employee and site
      // match the row the server holds.
      Assert.True(time.IsInSync);
      var sent = (JObject)Listed("time").Single();
      Assert.Equal((time.RemoteId, 11L, site.ToString()), ((long)sent["id"], (long)sent["peopleid"], (string)sent["insiteuniqueid"]));
    }

    [Fact]
    public void RegisterPhoneTask_stores_the_phone_account_the_server_gives()
    {
      SignIn("test-activation", "test-activation-pw");
      // The company reference and PIN are stored for the task to send. The refusal count is reset
      // because it is static and shared across tests.
      RegistrationLogic.StoreDetails("testco", "2468");
      AlleriaApplication.RegistrationDetailsNotFoundCount = 0;

      Run(new RegisterPhoneTask());

      Assert.True(Prefs.GetBoolean("SetupComplete", false));
      Assert.Equal(("test-phone", "test-phone-pw", Api), (Prefs.GetString("Username", null), Prefs.GetString("Password", null), Prefs.GetString("Url", null)));
    }

    [Fact]
    public void RegisterPhoneTask_keeps_the_server_refusal()
    {
      SignIn("test-activation", "test-activation-pw");
      // TESTCO with 1111 is refused, so no account is stored, SetupComplete stays false, the
      // message is kept and the count reaches 1.
      RegistrationLogic.StoreDetails("TESTCO", "1111");
      AlleriaApplication.RegistrationDetailsNotFoundCount = 0;

      Run(new RegisterPhoneTask());

      Assert.False(Prefs.GetBoolean("SetupComplete", true));
      Assert.Equal("Company reference or PIN not recognised.", Prefs.GetString("SetupMessage", null));
      Assert.Null(Prefs.GetString("Username", null));
      Assert.Equal(1, AlleriaApplication.RegistrationDetailsNotFoundCount);
    }

    [Theory]
    [InlineData("135790", true)]
    [InlineData("999999", false)]
    public void ActivationCodeTask_takes_the_server_verdict(string code, bool accepted)
    {
      SignIn("test-phone", "test-phone-pw");
      Prefs.Edit().PutBoolean("AwaitingVerification", true).Commit();
      RegistrationLogic.StoreActivationCode(code);

      Run(new ActivationCodeTask());

      // Each default is the opposite of the expected value, so an assertion fails if the task
      // never wrote that key.
      Assert.Equal(accepted, Prefs.GetBoolean("VerificationComplete", !accepted));
      Assert.Equal(!accepted, Prefs.GetBoolean("AwaitingVerification", accepted));
      Assert.Equal(!accepted, Prefs.GetBoolean("VerificationInvalid", accepted));
    }

    [Fact]
    public void GoogleApiManager_gets_a_route_from_the_stand_in()
    {
      // The environment variable is process-wide, so its old value is restored before the asserts,
      // where a failure would skip the restore.
      var directionsUrl = Environment.GetEnvironmentVariable("PELLATRA_DIRECTIONS_URL");
      Environment.SetEnvironmentVariable("PELLATRA_DIRECTIONS_URL", Server.Urls.First());
      var request = new DirectionsRequest { LatLngFrom = new LatLng(-41.2865, 174.7762), LatLngTo = new LatLng(-41.2901, 174.7684), UnitOfMeasure = UnitOfMeasureEnum.Km };

      var response = GoogleApiManager.Instance.GetDirections(request);
      // Asking for a route from a point to itself gives NotFound.
      var none = GoogleApiManager.Instance.GetDirections(new DirectionsRequest { LatLngFrom = request.LatLngFrom, LatLngTo = request.LatLngFrom });
      Environment.SetEnvironmentVariable("PELLATRA_DIRECTIONS_URL", directionsUrl);

      Assert.Equal(GoogleResultEnum.OK, response.Result);
      Assert.InRange(response.Distance, 0.9, 1.2);
      // The route's point list starts and ends exactly at the requested coordinates.
      var points = GoogleApiManager.Instance.GetDirectionPointList(response);
      Assert.Equal((-41.2865, 174.7762), (points.First().Latitude, points.First().Longitude));
      Assert.Equal((-41.2901, 174.7684), (points.Last().Latitude, points.Last().Longitude));
      Assert.Equal(GoogleResultEnum.NotFound, none.Result);
    }
  }
}
