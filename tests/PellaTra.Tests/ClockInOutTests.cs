/*
 * Drives the app end to end through PhoneSession, one fact per clock-in or clock-out journey. Each
 * fact starts a fresh session, registers and logs in by PIN, and sends console commands such as
 * tap, scan, type, select and date, checking the printed screen for the expected messages. It then
 * reads rows of tables such as time, timex, excursion, peopletrip and surveyitemresponse through
 * session.Listed and compares their lower-case columns. Confirming taps are followed by wait, so
 * the device is idle, or the 60-second wait has run out, before the next screen or row is read.
 * The last fact calls AutoLogoutHelper.Validate directly, without a session.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PellaTra.Tests
{
  public class ClockInOutTests
  {
    /// <summary>
    /// Site unique ids. A scan sends GUID|name, and the tests compare the GUID with the
    /// insiteuniqueid and outsiteuniqueid columns of time rows.
    /// </summary>
    const string Riverside = "db27cb10-b350-4524-8684-8b260a347990", Northgate = "d5a403d5-61dd-4210-8650-da0605906838", Parkview = "41f2b74c-7ec4-401d-89f3-1854a71e1a04";
    /// <summary>
    /// Picks row 0 of the schedule summary and goes on; most clock-ins here take this step before
    /// confirming with frame_layout_ok.
    /// </summary>
    static readonly string[] Unplanned = { "tap TransSchedule_LstSummary 0", "tap TransSchedule_BtnNext" };

    /// <summary>
    /// Returns the same session, so a caller can declare it with using. Registration comes before
    /// the PIN login, and J19 later logs in again with LogIn alone.
    /// </summary>
    static PhoneSession LoggedIn(PhoneSession session, int pin)
    {
      session.Register();
      session.LogIn(pin);
      return session;
    }

    /// <summary>
    /// The n-th row that session.Listed gives for the time table, as a JObject; with n = 0 it is
    /// the first row.
    /// </summary>
    static JObject Time(PhoneSession session, int n = 0) => (JObject)session.Listed("time")[n];

    /// <summary>
    /// Cuts a time down to its whole minute, because the date command takes only yyyy-MM-dd HH:mm.
    /// For 10:42:37.5 the ticks past the minute make up 37.5 s, and subtracting them gives
    /// 10:42:00. The result's Kind is Unspecified, which DateTime equality ignores.
    /// </summary>
    static DateTime Minute(DateTime t) => new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerMinute);

    [Fact]
    public void J9_a_site_QR_clocks_in_and_out_and_a_QR_without_a_GUID_is_ignored()
    {
      using var session = LoggedIn(new PhoneSession(), 2222);
      // A QR whose part before | is not a GUID changes nothing. The screen stays on TransActivity,
      // and the valid scan below still clocks in.
      Assert.Contains("== TransActivity ==", session.Run("tap btnAction", "scan not-a-guid|Northgate Depot"));
      session.Run("scan " + Northgate + "|Northgate Depot");
      session.Run(Unplanned);
      Assert.Contains("You are logged in", session.Run("tap frame_layout_ok", "wait"));
      // With no :n suffix, Phone.Find takes the first visible EditText, which is read back below
      // as Kilometres. No notes are typed, so no NOTES row is expected.
      session.Run("tap btnAction", "scan " + Northgate + "|Northgate Depot", "type EditText 12");
      Assert.Contains("You are logged out", session.Run("tap frame_layout_ok", "wait"));
      var time = Time(session);
      Assert.Equal(Northgate, (string)time["insiteuniqueid"]);
      Assert.Equal(Northgate, (string)time["outsiteuniqueid"]);
      Assert.Contains(session.Listed("timex"), x => (string)x["datacode"] == "Kilometres" && (string)x["datavalue"] == "12");
      Assert.DoesNotContain(session.Listed("timex"), x => (string)x["datacode"] == "NOTES");
    }

    [Fact]
    public void J10_a_tag_written_for_a_site_clocks_in_and_a_tag_without_a_site_is_ignored()
    {
      using var session = LoggedIn(new PhoneSession(), 1111);
      // First writes a tag for Northgate: menu 6, its second page, the site name and nfc TAG-NOR.
      // Two backs then return to the main screen, and page 4 of the clock-in pager is where this
      // test reads tags.
      session.Run("tap btnMenu", "menu 6", "page 1", "type txtNfcWriteSite Northgate Depot", "nfc TAG-NOR", "wait", "back", "back", "tap btnAction", "page 4");
      Assert.Contains("== TransActivity ==", session.Run("nfc a plain tag"));
      // Text never written for a site leaves TransActivity in place; the written TAG-NOR toasts
      // the site with its reference NOR002.
      Assert.Contains("toast: (NOR002) Northgate Depot", session.Run("nfc TAG-NOR"));
      session.Run(Unplanned);
      session.Run("tap frame_layout_ok", "wait");
      Assert.Equal(Northgate, (string)Time(session)["insiteuniqueid"]);
      // The tag id is kept in inattributes after an nfctagid= prefix, so only the prefix is
      // checked.
      Assert.StartsWith("nfctagid=", (string)Time(session)["inattributes"]);
    }

    [Fact]
    public void J11_a_code_box_code_of_8_characters_clocks_in_another_length_shows_its_error()
    {
      using var session = LoggedIn(new PhoneSession(), 2222);
      // 1234567 has 7 characters, so the length error shows. NORTHGT2 has 8 and is stored as
      // insiteref with the CODEBOX-TEXT site type.
      Assert.Contains("error=\"The code must be 8 characters\"", session.Run("tap btnAction", "page 1", "type txtTransCodebox 1234567", "tap btnNextTransCodebox"));
      session.Run("type txtTransCodebox NORTHGT2", "tap btnNextTransCodebox");
      session.Run(Unplanned);
      session.Run("tap frame_layout_ok", "wait");
      Assert.Equal("NORTHGT2", (string)Time(session)["insiteref"]);
      Assert.Equal("CODEBOX-TEXT", (string)Time(session)["inunknownsitetype"]);
    }

    [Fact]
    public void J12_a_caller_id_clocks_in_an_empty_one_shows_its_error()
    {
      using var session = LoggedIn(new PhoneSession(), 2222);
      Assert.Contains("error=\"Enter the caller id\"", session.Run("tap btnAction", "page 2", "tap btnNextTransCallerID"));
      session.Run("type txtTransCallerIDCallerId +442079460102", "tap btnNextTransCallerID");
      session.Run(Unplanned);
      session.Run("tap frame_layout_ok", "wait");
      Assert.Equal("+442079460102", (string)Time(session)["insiteref"]);
      Assert.Equal("CALLERID-TEXT", (string)Time(session)["inunknownsitetype"]);
    }

    [Fact]
    public void J13_manual_entry_clocks_in_at_the_date_given_and_refuses_empty_unknown_and_out_of_range()
    {
      using var session = LoggedIn(new PhoneSession(), 2222);
      // One tap on next with both fields empty marks both fields, so a single screen holds both
      // errors.
      var empty = session.Run("tap btnAction", "page 3", "tap btnNextMTE");
      Assert.Contains("error=\"Enter a site name\"", empty);
      Assert.Contains("error=\"Enter a site reference\"", empty);
      Assert.Contains("error=\"Unknown site\"", session.Run("type txtManualSiteName Nowhere Hall", "tap btnNextMTE"));
      var at = DateTime.Now.AddHours(-1);
      // Phone's date command clicks the view, answers a picker, pumps and answers again with the
      // same moment. Two days back is refused as outside the auto logout period; one hour back is
      // accepted below.
      session.Run("type txtManualSiteName North", "select txtManualSiteName 0", $"date dbDateTimeWhenOutOfRange {DateTime.Now.AddDays(-2):yyyy-MM-dd HH:mm}");
      Assert.Contains("auto logout period", session.Run("tap btnNextMTE"));
      session.Run($"date dbDateTimeWhenOutOfRange {at:yyyy-MM-dd HH:mm}", "tap btnNextMTE");
      session.Run(Unplanned);
      session.Run("tap frame_layout_ok", "wait");
      Assert.Equal(Northgate, (string)Time(session)["insiteuniqueid"]);
      // at keeps its seconds, so it is cut to the minute before it is compared with the stored
      // login time.
      Assert.Equal(Minute(at), (DateTime)Time(session)["logindatetime"]);
      Assert.Equal("I", (string)Time(session)["workcodes"]);
    }

    [Fact]
    public void J14_a_site_reference_clocks_in_an_empty_one_shows_its_error()
    {
      using var session = LoggedIn(new PhoneSession(), 2222);
      Assert.Contains("error=\"Enter a site reference\"", session.Run("tap btnAction", "page 5", "tap btnNextTransSiteRef"));
      // select txtTransSiteId 0 takes the first autocomplete suggestion for NOR, which resolves to
      // Northgate.
      session.Run("type txtTransSiteId NOR", "select txtTransSiteId 0", "tap btnNextTransSiteRef");
      session.Run(Unplanned);
      session.Run("tap frame_layout_ok", "wait");
      Assert.Equal(Northgate, (string)Time(session)["insiteuniqueid"]);
    }

    [Fact]
    public void J15_mismatched_site_schedule_extra_data_checks_trip_and_mandatory_survey()
    {
      using var session = LoggedIn(new PhoneSession(), 2222);
      session.Run("tap btnAction", "scan " + Northgate + "|Northgate Depot");
      session.Run(Unplanned);
      // ToggleButton is tapped on the confirming screen of the Northgate visit. The closing
      // asserts expect outtripaction 4 on this first time row and a single peopletrip row left
      // inactive.
      session.Run("tap ToggleButton", "tap frame_layout_ok", "wait");
      Assert.Contains("You are still logged in at another Site", session.Run("tap btnAction", "scan " + Parkview + "|Parkview House"));
      // Scanning Parkview while still in at Northgate shows the mismatch screen. Going on lists
      // the schedule with the unplanned entry at [1]; row 0 is taken next, and the new time row is
      // linked to schedule 602.
      Assert.Contains("[1] [ ] | Unplanned visit | Parkview House", session.Run("tap TransMismatchSite_BtnNext"));
      session.Run("tap TransSchedule_LstSummary 0", "tap TransSchedule_BtnNext");
      // EditText:n picks the (n+1)th visible EditText, since Phone.Find splits off the number
      // after the last colon. 12.5 fails the whole-number rule, a lone dot is not a number, and 25
      // is outside 0 to 24; all three errors show from one tap.
      var checks = session.Run("tap ToggleButton:1", "tap ToggleButton", "type EditText 12.5", "type EditText:2 .", "type EditText:3 25", "tap frame_layout_ok");
      Assert.Contains("Must be a whole number", checks);
      Assert.Contains("Enter a valid number", checks);
      Assert.Contains("Must be between 0 and 24", checks);
      Assert.Contains("Must be between 0 and 500", session.Run("type EditText 600", "tap frame_layout_ok"));
      // Spinner positions count from 0, but the expected stored values start at 1: select Spinner
      // 3 must give Rating=4, and Spinner:2 at position 1 must give Work type=2.
      session.Run("type EditText 12", "type EditText:1 Gate fixed", "type EditText:2 5.5", "type EditText:3 7.5", "select Spinner 3", "select Spinner:2 1");
      Assert.Contains("(PRK003) Parkview House", session.Run("tap frame_layout_ok", "wait"));
      var times = session.Listed("time");
      Assert.Equal(4, (int)times[0]["outtripaction"]);
      Assert.Equal("W", (string)times[0]["workcodes"]);
      Assert.Equal(602, (long)times[1]["matchedscheduleid"]);
      Assert.Equal(0, (int)times[1]["intripaction"]);
      var timex = session.Listed("timex").Select(x => (string)x["datacode"] + "=" + (string)x["datavalue"]).ToList();
      // Assert.Equal compares the whole list in order, so an extra, missing or reordered timex row
      // fails the test.
      Assert.Equal(new[] { "Work type=1", "Kilometres=12", "NOTES=Gate fixed", "Materials=5.5", "Rating=4", "Hours=7.5", "Work type=2" }, timex);
      Assert.False((bool)session.Listed("peopletrip").Single()["active"]);
      Assert.Contains("Site check", session.Run("tap btnAction", "scan " + Parkview + "|Parkview House"));
      // The second Parkview scan opens a site-check survey before logging out: the first survey,
      // No, then a free-text answer, stored as the response score for site 3.
      Assert.Contains("Logged out at Parkview House", session.Run("tap TransSurvey_LstSurveys 0", "check rNo", "tap btn_next", "type txtResponse Lock broken", "tap btn_next"));
      Assert.Contains("You are logged out", session.Run("tap frame_layout_ok", "wait"));
      Assert.Contains(session.Listed("surveyitemresponse"), x => (string)x["score"] == "Lock broken" && (long)x["siteid"] == 3);
    }

    [Fact]
    public void J16_retask_moves_to_another_of_todays_scheduled_sites()
    {
      using var session = LoggedIn(new PhoneSession(), 2222);
      session.Run("tap btnAction", "scan " + Riverside + "|Riverside Office", "tap TransSchedule_LstSummary 0", "tap TransSchedule_BtnNext", "tap frame_layout_ok", "wait");
      // menu 14 lists today's other scheduled sites with their start times. Choosing Parkview and
      // BtnLogin closes the Riverside row and opens one linked to schedule 602.
      Assert.Contains("Parkview House | Start 13:00", session.Run("tap btnMenu", "menu 14"));
      Assert.Contains("(PRK003) Parkview House", session.Run("tap LstSummary 0", "tap BtnLogin", "wait"));
      var times = session.Listed("time");
      Assert.Equal(Riverside, (string)times[0]["outsiteuniqueid"]);
      Assert.Equal("O", (string)times[0]["workcodes"]);
      Assert.Equal(Parkview, (string)times[1]["insiteuniqueid"]);
      Assert.Equal(602, (long)times[1]["matchedscheduleid"]);
    }

    [Fact]
    public void J17_an_excursion_ends_with_its_dates_and_extra_data_and_an_end_before_its_start_is_refused()
    {
      using var session = LoggedIn(new PhoneSession(), 2222);
      session.Run("tap btnAction", "scan " + Northgate + "|Northgate Depot");
      session.Run(Unplanned);
      session.Run("tap frame_layout_ok", "wait");
      Assert.Contains("Return from excursion", session.Run("tap btnMenu", "menu 11", "wait"));
      // DateButton:1 is the second date button, here set to an hour ago. The excursion began
      // moments earlier, so that end comes before its start and btn_ok is refused.
      session.Run("tap btnAction", $"date DateButton:1 {DateTime.Now.AddHours(-1):yyyy-MM-dd HH:mm}");
      Assert.Contains("outside the allowed range", session.Run("tap btn_ok"));
      // One minute ahead keeps the end after the start even though the date command drops seconds;
      // Minute(end) is what must be stored.
      var end = DateTime.Now.AddMinutes(1);
      var main = session.Run($"date DateButton:1 {end:yyyy-MM-dd HH:mm}", "type EditText Went for parts", "tap btn_ok", "wait");
      Assert.Contains("\"Log out\"", main);
      Assert.Equal(Minute(end), (DateTime)session.Listed("excursion").Single()["enddatetime"]);
      // The typed note becomes a timex row tied to excursion 1, the only excursion in this fresh
      // session.
      Assert.Contains(session.Listed("timex"), x => (string)x["datavalue"] == "Went for parts" && (long?)x["excursionid"] == 1);
    }

    [Fact]
    public void J18_an_automatic_logout_is_corrected_within_its_limits_then_extra_data_follows()
    {
      using var session = LoggedIn(new PhoneSession(), 2222);
      var now = DateTime.Now;
      // Aligned to the minute, so that login.AddHours(1), entered without seconds, is stored
      // exactly. If now is 14:37:22, login is 03:37:00 and the corrected logout is 04:37:00.
      var login = Minute(now).AddHours(-11);
      // Writes an open Northgate time row 11 hours old straight into the database. After menu 0
      // and wait, btnAction opens AutoLogoutActivity for it.
      Logic.DbLogic.SaveTime(new Db.Time { EmployeeId = 102, LoginDateTime = login, InSiteUniqueId = new Guid(Northgate) });
      session.Run("tap btnMenu", "menu 0", "wait");
      Assert.Contains("== AutoLogoutActivity ==", session.Run("tap btnAction"));
      Assert.Contains("Cannot Logout before the Login time", session.Run($"date autoLogoutFragment_txtDate {login.AddMinutes(-1):yyyy-MM-dd HH:mm}", "tap autoLogoutFragment_btnOk"));
      Assert.Contains("Cannot Logout in the future.", session.Run($"date autoLogoutFragment_txtDate {now.AddDays(1):yyyy-MM-dd HH:mm}"));
      // After a valid time is set, tapping the date field again and answering OK then Cancel must
      // leave that time in place, as the logoutdatetime assert shows.
      session.Run($"date autoLogoutFragment_txtDate {login.AddHours(1):yyyy-MM-dd HH:mm}", "tap autoLogoutFragment_txtDate", "dialog OK", "dialog Cancel");
      Assert.Contains("== TransExtraDataActivity ==", session.Run("tap autoLogoutFragment_btnOk", "wait"));
      Assert.Contains("You are logged out", session.Run("type EditText 30", "tap frame_layout_ok", "wait"));
      Assert.Equal(login.AddHours(1), (DateTime)Time(session)["logoutdatetime"]);
      Assert.Equal("G", (string)Time(session)["workcodes"]);
      Assert.Contains(session.Listed("timex"), x => (string)x["datacode"] == "Kilometres" && (string)x["datavalue"] == "30");
    }

    [Fact]
    public void J19_a_team_is_logged_in_by_PIN_with_its_refusals_and_selected_members_logged_out()
    {
      using var session = LoggedIn(new PhoneSession(), 2222);
      session.Run("tap btnMenu", "menu 12", "check TeamUser", "back", "back");
      session.LogIn(2222);
      session.Run("page 5", "tap btn_employee_login", "scan " + Northgate + "|Northgate Depot");
      // Types a PIN into the team field, taps add, and returns the resulting screen text.
      string Add(int pin) => session.Run("type txtTeamPin " + pin, "tap btnTeamAdd");
      // 9999 and 3333 are both refused as not valid. The user's own 2222 and a repeated 1111 get
      // their own errors, and the count in each success message grows 1, 2, 3.
      Assert.Contains("error=\"PIN not valid\"", Add(9999));
      Assert.Contains("error=\"PIN not valid\"", Add(3333));
      Assert.Contains("error=\"You are already in the team\"", Add(2222));
      Assert.Contains("Added to the team (1)", Add(1111));
      Assert.Contains("error=\"This employee is already in the team\"", Add(1111));
      Assert.Contains("Added to the team (2)", Add(4444));
      Assert.Contains("Added to the team (3)", Add(5555));
      Assert.Contains("Northgate Depot | 3", session.Run("page 1", "tap btnTeamLogin", "wait"));
      // The 1 is an occurrence index, so the second visible box with that id is checked. Logging
      // out that member drops the site's count from 3 to 2.
      Assert.Contains("Northgate Depot | 2", session.Run("tap sites_listview 0", "check chbxEmpoyeeLogout 1", "tap btn_employee_logout", "wait"));
      var times = session.Listed("time");
      // Exactly three time rows are expected, for people 101, 104 and 105; OrderBy makes the check
      // independent of row order.
      Assert.Equal(new long[] { 101, 104, 105 }, times.Select(t => (long)t["peopleid"]).OrderBy(id => id));
      // Single requires exactly one row with a logout time: the member logged out above.
      var loggedOut = times.Single(t => t["logoutdatetime"].Type != JTokenType.Null);
      Assert.Equal(Northgate, (string)loggedOut["outsiteuniqueid"]);
      Assert.Equal("NN", (string)loggedOut["workcodes"]);
    }

    [Fact]
    public void Auto_logout_correction_is_refused_before_login_in_the_future_and_past_the_hours()
    {
      // A login 20 hours ago keeps every tested logout except the +5 minute one in the past;
      // login+11h, for example, is 9 hours ago.
      var login = DateTime.Now.AddHours(-20);
      var message = string.Empty;
      // The arguments are the proposed logout, an hour limit, the login time and a message passed
      // by ref. Only the message from the third call is checked.
      Assert.False(zalbeRex.Helpers.AutoLogoutHelper.Validate(login.AddMinutes(-1), 10, login, ref message));
      Assert.False(zalbeRex.Helpers.AutoLogoutHelper.Validate(DateTime.Now.AddMinutes(5), 30, login, ref message));
      Assert.False(zalbeRex.Helpers.AutoLogoutHelper.Validate(login.AddHours(11), 10, login, ref message));
      Assert.StartsWith("Cannot Logout after", message);
      // A logout exactly 10 hours after login passes with a limit of 10, so the limit is
      // inclusive.
      Assert.True(zalbeRex.Helpers.AutoLogoutHelper.Validate(login.AddHours(10), 10, login, ref message));
      // A limit of 0 refuses 15 hours, so 0 is not treated as no limit.
      Assert.False(zalbeRex.Helpers.AutoLogoutHelper.Validate(login.AddHours(15), 0, login, ref message));
    }
  }
}
