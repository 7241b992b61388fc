using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using PellaTra.Device;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PellaTra.Tests
{
  // A job run as the device console runs it: the stand-in server in process (the sample company of
  // stubs/Server/sample-data.json) and the stand-in phone on fresh data. Create it in the test body:
  // the thread that creates it is the phone's main thread.
  public sealed class PhoneSession : IDisposable
  {
    /// <summary>
    /// Chosen once per process. The static constructor hands this port to the app through
    /// environment variables, so every session's server must bind it.
    /// </summary>
    static readonly int Port = FreePort();
    public static readonly string Api = $"http://127.0.0.1:{Port}/mobileoem/api/";
    public const string Account = "phone-demo-01", AccountPassword = "Ph0ne-Demo-01";

    public readonly WebApplication Server;
    public readonly Phone Phone;
    public string Screen { get; private set; }

    /// <summary>
    /// Runs before the first session exists, so the variables are set before any Phone reads them.
    /// </summary>
    static PhoneSession()
    {
      Environment.SetEnvironmentVariable("PELLATRA_API_DEV", Api);
      Environment.SetEnvironmentVariable("PELLATRA_DIRECTIONS_URL", $"http://127.0.0.1:{Port}");
    }

    public PhoneSession(string dataFile = "sample-data.json")
    {
      Server = StandInServer.Start(Path.Combine(AppContext.BaseDirectory, "TestData", dataFile), $"http://127.0.0.1:{Port}");
      Phone = new Phone(Path.Combine(Path.GetTempPath(), "pellatra-test-" + Guid.NewGuid().ToString("N")));
      Screen = Phone.Screen();
    }

    static int FreePort()
    {
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      var port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    // Runs console commands; returns the last screen.
    public string Run(params string[] commands)
    {
      foreach (var command in commands) Screen = Phone.Run(command);
      return Screen;
    }

    public static string SetupQr(string account = Account, string password = AccountPassword) =>
      Convert.ToBase64String(Encoding.UTF8.GetBytes($"{account}|{Convert.ToBase64String(Encoding.UTF8.GetBytes(password))}|{Api}"));

    // Permissions allowed, the phone registered by its setup QR and the first sync done: the PIN screen.
    public string Register() => Run("dialog Allow", "scan " + SetupQr(), "wait");

    public string LogIn(int pin) => Run("type editTxtPin " + pin, "tap buttonOk", "wait");

    // What the server holds of a resource (uploads included).
    public JArray Listed(string resource)
    {
      using var client = new HttpClient();
      client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(Account + ":" + AccountPassword)));
      return JArray.Parse(client.GetStringAsync(Api + resource).Result);
    }

    /// <summary>
    /// The device settles and the app's tasks and connections stop before the server does, so
    /// nothing calls a stopped server.
    /// </summary>
    public void Dispose()
    {
      Android.Host.Device.Wait(TimeSpan.FromSeconds(10));
      PellaTra.Tasks.TaskQueue.Instance.CancelAll();
      PellaTra.Logic.DbLogic.CloseAllConnections(true);
      PellaTra.AlleriaApplication.Close();
      // Static, so it would otherwise carry into the next session.
      PellaTra.AlleriaApplication.RegistrationDetailsNotFoundCount = 0;
      Server.StopAsync().Wait();
    }
  }
}
