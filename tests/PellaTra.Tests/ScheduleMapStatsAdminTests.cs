/*
 * Drives the phone end to end through console commands on a PhoneSession against the sample
 * company. Each test registers, usually logs in by PIN, then runs text commands (page, tap, scan,
 * nfc, menu, dialog, gps, wait) and checks the screen text they return. Several tests also read a
 * server resource through Listed, so they check both what the phone shows and what it uploaded.
 * The using declaration disposes each session at the end of its test, even when an assertion
 * fails. Disposal waits for the device, cancels queued tasks and closes the database connections.
 */
using System.Linq;
using Xunit;

namespace PellaTra.Tests
{
  public class ScheduleMapStatsAdminTests
  {
    /// <summary>
    /// Scan command with a site's unique id and name joined by a pipe, the site QR form these tests
    /// use for clocking in and out.
    /// </summary>
    const string Northgate = "scan d5a403d5-61dd-4210-8650-da0605906838|Northgate Depot";

    [Fact]
    public void J24_schedule_days_detail_site_info_and_log_in_and_out_from_the_schedule()
    {
      using var session = new PhoneSession();
      session.Register();
      session.LogIn(1111);
      // Page 1 is the Agenda tab and page 3 the Schedule tab, going by the tab order Status,
      // Agenda, Messages, Schedule.
      Assert.Contains("[0] Northgate Depot", session.Run("page 1"));
      // imgBtnNext moves the schedule list to the next day, which holds no items in the sample
      // data.
      Assert.Contains("(0 items)", session.Run("page 3", "tap imgBtnNext"));
      // Back on today, the first schedule's detail shows its notes, and TextView:1 opens the site
      // info screen.
      Assert.Contains("Depot walk-round.", session.Run("tap imgBtnPrevious", "tap lstSummary 0"));
      Assert.Contains("N1 7BB", session.Run("tap TextView:1"));
      Assert.Contains("== SiteInfoActivity ==", session.Screen);
      session.Run("back", "tap lstSummary 0", "tap btnScheduleAction");
      // Scanning another site's QR is refused. After OK, the right site's QR with frame_layout_ok
      // clocks in, and wait lets the queued upload finish.
      Assert.Contains("This schedule is for a different site", session.Run("scan 41f2b74c-7ec4-401d-89f3-1854a71e1a04|Parkview House"));
      session.Run("dialog OK", "tap lstSummary 0", "tap btnScheduleAction", Northgate, "tap frame_layout_ok", "wait");
      // After the clock-in, the same schedule's action reads Log out; repeating the scan clocks
      // out.
      Assert.Contains("\"Log out\"", session.Run("page 3", "tap lstSummary 0"));
      session.Run("tap btnScheduleAction", Northgate, "tap frame_layout_ok", "wait");
      Assert.Contains("Clocked out", session.Run("page 3", "tap lstSummary 0"));
      // A single time row on the server, matched to schedule 603 and carrying a logout, shows that
      // in and out updated the same row.
      var time = session.Listed("time").Single();
      Assert.Equal(603, (long)time["matchedscheduleid"]);
      Assert.NotNull((string)time["logoutdatetime"]);
    }

    [Fact]
    public void J25_map_shows_markers_and_route_with_a_fix_and_says_so_without_one()
    {
      using var session = new PhoneSession();
      session.Register();
      session.LogIn(1111);
      // With no GPS position yet, the map for the schedule's site shows only the site marker, and
      // the directions page has nothing to show.
      session.Run("page 3", "tap lstSummary 0", "tap HapticButton", "wait");
      Assert.Contains("markers: Northgate Depot", session.Screen);
      Assert.Contains("No directions are available.", session.Run("page 1"));
      // Giving a position makes the directions page fetch a route from the directions URL that
      // PhoneSession points at its in-process server.
      Assert.Contains("2.45 miles (0 h 6 m)", session.Run("gps 51.5079 -0.0877", "wait"));
      // Leaving and reopening the map with a position adds a Your Location marker and a 14-point
      // route line.
      session.Run("back", "back", "gps 51.5079 -0.0877", "page 3", "tap lstSummary 0", "tap HapticButton", "wait");
      Assert.Contains("markers: Your Location lat/lng: (51.5079,-0.0877), Northgate Depot", session.Screen);
      Assert.Contains("lines: 14 points", session.Screen);
      var directions = session.Run("page 1");
      Assert.Contains("2.45 miles (0 h 6 m)", directions);
      Assert.Contains("[2] Turn left and head west\nDestination will be ahead", directions);
    }

    [Fact]
    public void J26_timesheet_week_starts_on_the_company_day_with_totals_and_extra_data_summary()
    {
      using var session = new PhoneSession();
      session.Register();
      session.LogIn(1111);
      // Clock in, then clock out with 42 typed into EditText:4, an extra-data field that appears
      // later in the timesheet totals.
      session.Run("page 3", "tap lstSummary 0", "tap btnScheduleAction", Northgate, "tap frame_layout_ok", "wait");
      session.Run("page 3", "tap lstSummary 0", "tap btnScheduleAction", Northgate, "type EditText:4 42", "tap frame_layout_ok", "wait");
      // Start of the current week for a Wednesday start, where days back is (today - 3 + 7) % 7.
      // For example, a Monday (1) gives (1 - 3 + 7) % 7 = 5 days back to the previous Wednesday.
      var start = System.DateTime.Today.AddDays(-(((int)System.DateTime.Today.DayOfWeek - 3 + 7) % 7));
      var week = session.Run("page 5");
      Assert.Contains($"#txtTimesheetHeader \"{zalbeRex.Common.ToOrdinalDay(start)} - ", week);
      Assert.Contains("(NOR002) Northgate Depot | Expected: 08:00 - 23:59", week);
      // The expected span from 08:00 to 23:59 totals 15h59m.
      Assert.Contains("Expected (15h59m)", week);
      Assert.Contains("[0] travel km (LO) | 42", session.Run("tap btnTimesheetShowTotal"));
      // The previous week is empty, and paging back from it is disabled, so the timesheet reaches
      // only one week before the current one.
      var previous = session.Run("back", "tap imgBtnTimesheetPrevious");
      Assert.Contains($"\"{zalbeRex.Common.ToOrdinalDay(start.AddDays(-7))} - ", previous);
      Assert.Contains("#lstTimesheet (0 items)", previous);
      Assert.Contains("imgBtnTimesheetPrevious is disabled", session.Run("tap imgBtnTimesheetPrevious"));
      Assert.Contains("Northgate Depot", session.Run("tap imgBtnTimesheetNext"));
    }

    /// <summary>
    /// Two nested TextViews, label then value, as the statistics screen prints each count.
    /// </summary>
    static string Row(string name, object value) => $"TextView \"{name}\"\n  TextView \"{value}\"";

    [Fact]
    public void J27_statistics_counts_send_app_logs_delete_all_data_and_set_up_again()
    {
      using var session = new PhoneSession();
      session.Register();
      var stats = session.Run("menu 1");
      // The expected counts come from the local database, so the check does not depend on the size
      // of the sample data.
      Assert.Contains(Row("Sites", PellaTra.Logic.DbLogic.GetSiteCount()), stats);
      Assert.Contains(Row("Schedules", PellaTra.Logic.DbLogic.GetScheduleCount()), stats);
      // Send app logs is disabled before any log exists; once a warning is logged, menu 0 sends
      // it, the local AppLogs count drops to 0 and the server holds the message.
      Assert.Contains("0: Send app logs (disabled)", session.Run("menu"));
      PellaTra.Logic.SharedLogic.Log(Android.Util.LogPriority.Warn, null, "Test", "a warning");
      session.Run("back", "menu 1", "menu 0", "wait");
      Assert.Contains(Row("AppLogs", 0), session.Screen);
      Assert.Equal("a warning", (string)session.Listed("applog").Single()["message"]);
      // Menu 2 with Yes deletes all data, so the site count drops to 0. Menu 1 with Yes then
      // returns to setup.
      Assert.Contains(Row("Sites", 0), session.Run("menu 2", "dialog Yes"));
      Assert.Contains("== SetupActivity ==", session.Run("menu 1", "dialog Yes", "wait"));
      // set up again for another company, which has no help desk number
      using var other = StandIn.StandInServer.Start(System.IO.Path.Combine(System.AppContext.BaseDirectory, "TestData", "server-data.json"), "http://127.0.0.1:0");
      // Setup QR for the other company: account, base64 of its password and its API URL joined by
      // pipes, then base64-encoded whole as SetupQr does. Port 0 makes the server bind a free
      // port, read back from Urls.
      var qr = $"test-phone|{System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("test-phone-pw"))}|{other.Urls.First()}/mobileoem/api/";
      Assert.Contains("Call help desk (disabled)", session.Run("scan " + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(qr)), "wait", "menu"));
    }

    [Fact]
    public void J28_admin_reads_and_writes_a_site_tag_which_a_clock_in_by_NFC_then_finds()
    {
      using var session = new PhoneSession();
      session.Register();
      session.LogIn(1111);
      // Admin menu 6 reads a blank tag as holding no site. On page 1, writing with an unknown site
      // name is rejected, and a valid name writes the tag.
      Assert.Contains("This tag holds no site", session.Run("menu 6", "nfc J28-tag"));
      Assert.Contains("error=\"Select a valid site\"", session.Run("page 1", "type txtNfcWriteSite Nowhere", "nfc J28-tag"));
      Assert.Contains("Tag written for (NOR002) Northgate Depot", session.Run("type txtNfcWriteSite Northgate Depot", "nfc J28-tag", "wait"));
      // The written tag is also recorded on the server under the site's unique id.
      Assert.Equal("d5a403d5-61dd-4210-8650-da0605906838", (string)session.Listed("nfctag").Single()["siteuniqueid"]);
      Assert.Contains("#lblNfcReadSite \"(NOR002) Northgate Depot\"", session.Run("page 0", "nfc J28-tag"));
      // Clocking in by the tag on page 4 opens the schedule screen and toasts the site read from
      // it.
      var clockIn = session.Run("back", "tap btnAction", "page 4", "nfc J28-tag");
      Assert.Contains("== TransScheduleActivity ==", clockIn);
      Assert.Contains("-- toast: (NOR002) Northgate Depot", clockIn);
    }

    [Fact]
    public void J29_biotouch_enrolment_by_QR_and_by_NFC_reaches_the_server()
    {
      using var session = new PhoneSession();
      session.Register();
      session.LogIn(1111);
      // Writes the J29 tag for Northgate first so the NFC enrolment below has a site to read.
      session.Run("menu 6", "page 1", "type txtNfcWriteSite Northgate Depot", "nfc J29-tag", "wait", "back", "back");
      // A scan whose id is not a GUID leaves the Biotouch enrolment (menu 13) on its Scan page.
      Assert.Contains("pages: *Scan | NFC Tag", session.Run("menu 13", "scan not-a-guid|Nowhere"));
      Assert.Contains("Biotouch enrolment", session.Run("scan 41f2b74c-7ec4-401d-89f3-1854a71e1a04|Parkview House"));
      // Confirms the QR enrolment, then enrols by the tag, so the server ends with both site ids
      // in that order.
      session.Run("dialog Yes", "wait", "menu 13", "page 1", "nfc J29-tag", "dialog Yes", "wait");
      Assert.Equal(new[] { "41f2b74c-7ec4-401d-89f3-1854a71e1a04", "d5a403d5-61dd-4210-8650-da0605906838" },
        session.Listed("biotouchenrollment").Select(e => (string)e["siteuniqueid"]));
    }

    [Fact]
    public void J30_privacy_policy_push_and_version_at_start_trips_and_helpdesk()
    {
      using var session = new PhoneSession();
      // The privacy policy opens from the menu before the phone is set up.
      Assert.Contains("-- opened: https://www.dorvibex.example/MobilePrivacyPolicy.aspx", session.Run("dialog Allow", "menu 15"));
      session.Run("scan " + PhoneSession.SetupQr(), "wait");
      // The push channel sent at setup equals the registration id GoogleCloudMessaging gives for
      // the same sender id.
      Assert.Equal(Android.Gms.Gcm.GoogleCloudMessaging.GetInstance(Android.App.Application.Context).Register("YOUR_GCM_SENDER_ID"), (string)session.Listed("pushchannel").Single()["channeluri"]);
      Assert.Equal("1.0", (string)session.Listed("version").Last()["currentversion"]);
      // Employee 2222 starts a trip with menu 2 and finishes it with menu 3, each checked on the
      // server's peopletrip record.
      session.LogIn(2222);
      session.Run("menu 2", "wait");
      Assert.True((bool)session.Listed("peopletrip").Single()["active"]);
      Assert.Contains("3: Finish Trip", session.Run("menu"));
      session.Run("menu 3", "wait");
      Assert.False((bool)session.Listed("peopletrip").Single()["active"]);
      Assert.Contains("-- opened: tel:+44 20 7946 0001", session.Run("menu 4"));
      // Both Helpdesk settings are emptied and the cached static number is cleared by reflection,
      // so the next menu reads the empty value and disables the call item.
      PellaTra.Logic.DbLogic.SetPhoneSetting("Helpdesk", "");
      PellaTra.Logic.DbLogic.SetCompanySetting("Helpdesk", "");
      // the number is read once a process, as after a restart of the app
      typeof(PellaTra.Logic.SharedLogic).GetField("_HelpdeskNumber", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
      Assert.Contains("4: Call help desk (disabled)", session.Run("back", "menu"));
    }
  }
}
