/*
 * Covers setup, PIN login and main-screen journeys by driving a PhoneSession with console
 * commands, many written as one pipe-separated string that Run splits. Restart imitates an app
 * restart on the same data directory: it cancels tasks, closes connections and the application,
 * then builds a new Phone on that directory. HeldTask occupies the task queue so a test can act
 * while work queued behind it has not started.
 */
using System;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Telephony;
using PellaTra.Device;
using PellaTra.Logic;
using PellaTra.Tasks;
using Xunit;

namespace PellaTra.Tests
{
  public class SetupAndMainTests
  {
    /// <summary>
    /// Country, company reference DEMO and PIN 4821, the pair the server accepts, then register and
    /// wait.
    /// </summary>
    const string Register = "page 1|select spncountry 3|type txtcomp DEMO|type txtpin 4821|tap btnregister|wait";

    /// <summary>
    /// Splits on '|', so no single command may contain a pipe.
    /// </summary>
    static string Run(PhoneSession session, string commands) => session.Run(commands.Split('|'));

    // The app closed and started again on the same data, as a second run of the console with the same --data.
    static string Restart(PhoneSession session)
    {
      TaskQueue.Instance.CancelAll();
      DbLogic.CloseAllConnections(true);
      AlleriaApplication.Close();
      // Constructed only for its effect on the same data directory; the object is dropped, and the
      // next command goes through the session's Phone.
      new Phone(Android.Host.Device.DataDir);
      return session.Run("wait");
    }

    // Holds the task queue busy until released, so that what is queued behind it stays queued.
    class HeldTask : TaskBase
    {
      public readonly ManualResetEventSlim Release = new ManualResetEventSlim();
      /// <summary>
      /// Blocks the queue's worker until Release is set, capped at 30 seconds so an unreleased task
      /// cannot hold the queue for good.
      /// </summary>
      public override void Execute() => Release.Wait(TimeSpan.FromSeconds(30));
      public override TaskEnum TaskEnum => TaskEnum.Unknown;
      public override bool RaiseEvents => false;
      public override int MessageId => 0;
      public override int ErrorMessageId => 0;
      public override string GetResult() => null;
    }

    [Fact]
    public void J3_register_with_company_reference_and_PIN_refused_then_accepted()
    {
      using var session = new PhoneSession();
      var partly = Run(session, "dialog Allow|page 1|select spncountry 3|type txtcomp DEMO");
      // Register stays disabled until a PIN is typed; the first PIN is refused, and after OK the
      // right PIN reaches verification.
      Assert.Contains("Button #btnregister \"Register\" (disabled)", partly);
      var refused = Run(session, "type txtpin 1234|tap btnregister|wait");
      Assert.Contains("-- dialog: Registration failed", refused);
      Assert.Contains("Company reference or PIN not recognised.", refused);
      Assert.Contains("== SetupRegisterVerifyActivity ==", Run(session, "dialog OK|type txtpin 4821|tap btnregister|wait"));
    }

    [Fact]
    public void J4_the_device_id_page_shows_the_phones_id_and_copies_it()
    {
      using var session = new PhoneSession();
      var phone = (TelephonyManager)Android.App.Application.Context.GetSystemService(Context.TelephonyService);
      Assert.Contains($"TextView #txtdeviceid \"{phone.DeviceId}\"", Run(session, "dialog Allow|page 2"));
      Assert.Contains("-- toast: Copied to clipboard", session.Run("tap txtcopy"));
      var clipboard = (ClipboardManager)Android.App.Application.Context.GetSystemService(Context.ClipboardService);
      Assert.Equal(phone.DeviceId, clipboard.PrimaryClip.Text);
    }

    [Fact]
    public void J5_activation_code_empty_wrong_cancelled_and_right()
    {
      using var session = new PhoneSession();
      Run(session, "dialog Allow|" + Register);
      // With no code typed, Verify is disabled. A wrong code sends the phone back to setup and
      // leaves it not set up.
      Assert.StartsWith("!! BtnVerify is disabled", session.Run("tap BtnVerify"));
      var wrong = Run(session, "type EditTxtCode 111111|tap BtnVerify|wait");
      Assert.Contains("The activation code is not valid. Please register again.", wrong);
      Assert.Contains("== SetupActivity ==", Run(session, "dialog OK|wait"));
      Assert.False(AlleriaApplication.IsSetup());
      // Cancel then No stays on verification, and Cancel then Yes returns to setup. Registering
      // again with the right code reaches the PIN screen.
      Run(session, Register + "|tap BtnCancel");
      Assert.Contains("== SetupRegisterVerifyActivity ==", session.Run("dialog No"));
      Assert.Contains("== SetupActivity ==", Run(session, "tap BtnCancel|dialog Yes|wait"));
      Assert.Contains("== PinActivity ==", Run(session, Register + "|type EditTxtCode 731942|tap BtnVerify|wait"));
    }

    [Fact]
    public void J6_PIN_login_after_the_first_sync_refuses_unknown_and_inactive()
    {
      using var session = new PhoneSession();
      session.Register();
      // After the first sync, 1111 is stored. 9999 and 3333 are refused, and 3333 is absent from
      // the local table.
      Assert.Equal("Alice Admin", DbLogic.GetEmployeeByPin(1111)?.EmployeeName);
      Assert.Contains("error=\"PIN not found\"", session.LogIn(9999));
      Assert.Contains("error=\"PIN not found\"", session.LogIn(3333));
      Assert.Null(DbLogic.GetEmployeeByPin(3333));
      Assert.Contains("TextView #lblHeadline \"Ben Walker\"", session.LogIn(2222));
    }

    [Fact]
    public void J7_main_screen_tabs_sync_now_and_a_phone_command_run_and_acknowledged()
    {
      using var session = new PhoneSession();
      session.Register();
      Assert.Contains("pages: *Status | Agenda | Messages | Schedule | Expenses | Timesheet", session.LogIn(2222));
      Assert.Contains("pages: Status | Agenda | Messages | *Schedule", session.Run("page 3"));
      // The server's service list shows phone command 501 as handled after login.
      var commands = session.Listed("service").Select(c => (long)c["phonecommandid"]).ToList();
      Assert.Equal(new long[] { 501 }, commands);
      // The last sync date is set far back, so a date of today after Sync now shows the sync ran.
      SharedLogic.SetLastSyncDate(new DateTime(2000, 1, 1));
      Run(session, "menu Sync now|wait");
      Assert.Equal(DateTime.Today, SharedLogic.GetLastSyncDate().Date);
    }

    [Fact]
    public void Cancel_sync_on_the_PIN_screen_gives_back_the_PIN_entry_when_the_sync_had_not_started()
    {
      using var session = new PhoneSession();
      session.Run("dialog Allow");
      // The held task keeps the queue busy, so the sync queued by scanning the setup QR waits
      // behind it while the menu offers Cancel sync.
      var held = new HeldTask();
      TaskQueue.Instance.Queue(held);
      var syncing = session.Run("scan " + PhoneSession.SetupQr(), "menu");
      Assert.Contains("ProgressBar #progressBarSync", syncing);
      Assert.Contains("7: Cancel sync", syncing);
      // Cancelling before the sync starts restores the PIN entry with no employees stored. The
      // hold is released afterwards, and a manual Sync now then loads them.
      var cancelled = session.Run("menu Cancel sync");
      held.Release.Set();
      Assert.Contains("Button #buttonOk \"OK\"", cancelled);
      Assert.Null(DbLogic.GetEmployeeByPin(2222));
      Assert.Contains("Button #buttonOk \"OK\"", Run(session, "wait|menu Sync now|wait"));
      Assert.NotNull(DbLogic.GetEmployeeByPin(2222));
    }

    [Fact]
    public void J8_single_user_skips_the_PIN_screen_and_team_user_adds_the_team_tab()
    {
      using var session = new PhoneSession();
      session.Register();
      // SingleUser makes a restart open the main screen directly, and TeamUser adds the Team tab.
      // Unchecking SingleUser brings the PIN screen back after the next restart.
      Run(session, "menu Settings|check SingleUser|check TeamUser|back");
      session.LogIn(2222);
      var restarted = Restart(session);
      Assert.Contains("== MainActivity ==", restarted);
      Assert.Contains("| Expenses | Team | Timesheet", restarted);
      Run(session, "menu Settings|check SingleUser|back");
      Assert.Contains("== PinActivity ==", Restart(session));
    }

    [Fact]
    public void Registration_refusals_count_up_to_the_servers_limit_and_an_unreadable_device_id_asks_for_help()
    {
      using var session = new PhoneSession();
      var phone = (TelephonyManager)Android.App.Application.Context.GetSystemService(Context.TelephonyService);
      phone.Imei = "000000000000000";
      var deviceId = Run(session, "dialog Allow|page 2");
      Assert.Contains("The device id could not be read. Please contact the help desk.", deviceId);
      Assert.Contains("TextView #txtdeviceid \"Unavailable\"", deviceId);
      // Two refused attempts with PIN 1 are each dismissed. The third gives the too-many-attempts
      // message, and even the right PIN is then refused, leaving the phone not set up.
      Run(session, "page 1|select spncountry 3|type txtcomp DEMO|type txtpin 1|tap btnregister|wait|dialog OK|tap btnregister|wait|dialog OK");
      Assert.Contains("Too many failed attempts. Please contact your administrator.", Run(session, "tap btnregister|wait"));
      Assert.Contains("Too many failed attempts.", Run(session, "dialog OK|type txtpin 4821|tap btnregister|wait"));
      Assert.False(AlleriaApplication.IsSetup());
    }
  }
}
