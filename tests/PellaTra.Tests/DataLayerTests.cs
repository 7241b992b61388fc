/*
 * Exercises the local data layer directly through DbLogic on a new device data directory for each
 * test. Rows are built by small factory helpers and passed to the Sync methods together with a
 * setting key, then read back through the Get methods. The first test also checks that each sync
 * leaves the highest rvno it has seen under its key as a company setting. Clock-in rows go through
 * SaveTime, whose open and unsynced state drives GetOpenTime and GetUnSyncedTime, and
 * DeleteOldTime trims synced rows by the company's week start.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Host;
using Android.Runtime;
using PellaTra.Db;
using PellaTra.Logic;
using Shared.Api;
using Xunit;

namespace PellaTra.Tests
{
  [Activity(MainLauncher = true)]
  public class DataTestActivity : Activity
  {
  }

  /// <summary>
  /// Kept in the Device collection so these tests run one at a time, because the device and DbLogic
  /// are static and shared by every test.
  /// </summary>
  [Collection("Device")]
  public class DataLayerTests
  {
    public DataLayerTests()
    {
      // xUnit builds a new instance for each test, so each test starts the device on its own
      // temporary directory named with a new GUID.
      Android.Host.Device.Start(typeof(DataTestActivity).Assembly, Path.Combine(Path.GetTempPath(), "pellatra-data-" + Guid.NewGuid().ToString("N")));
    }

    static JavaList<T> List<T>(params T[] items) => new JavaList<T>(items);

    /// <summary>
    /// peopleuniqueid is a new GUID on every call, so resyncing the same id in a later batch also
    /// sends a different unique id; rvnoextra always equals rvno.
    /// </summary>
    static PeopleData Person(long id, int pin, long rvno, bool active = true, bool deleted = false) =>
      new PeopleData { id = id, peopleuniqueid = Guid.NewGuid().ToString(), peoplename = "Person " + id, pinno = pin, autologouthours = 12, isactive = active, isdeleted = deleted, rvno = rvno, rvnoextra = rvno };

    static SiteData Place(long id, string name, long rvno, bool active = true) =>
      new SiteData { id = id, siteuniqueid = Guid.NewGuid().ToString(), referenceno = "R" + id, sitename = name, isactive = active, rvno = rvno };

    /// <summary>
    /// Every visit runs from 09:00 to 10:00 on the same date, which the first read-back below
    /// expects as a local DateTime.
    /// </summary>
    static ScheduleData Visit(long id, long peopleId, long rvno, bool deleted = false) =>
      new ScheduleData { id = id, scheduleuniqueid = Guid.NewGuid().ToString(), peopleid = peopleId, starttime = "2030-01-02T09:00:00", endtime = "2030-01-02T10:00:00", isdeleted = deleted, rvno = rvno };

    [Fact]
    public void Sync_inserts_updates_and_removes_rows_and_keeps_the_rvno_watermark()
    {
      var token = CancellationToken.None;
      // The last argument is the setting key under which each sync keeps its rvno watermark; the
      // keys are read back at the end of the test.
      DbLogic.SyncEmployees(List(Person(1, 1111, 5), Person(2, 2222, 6)), token, "people");
      DbLogic.SyncSites(List(Place(10, "Depot", 3), Place(11, "Yard", 4)), token, "site");
      DbLogic.SyncCompanySettings(List(new CompanySettingData { key = "SiteFlavour", value = "Site", rvno = 2 }), token, "companysetting");
      DbLogic.SyncSchedules(List(Visit(100, 1, 7), Visit(101, 2, 8)), token, "schedule");

      Assert.Equal(2, DbLogic.GetEmployees().Count);
      Assert.Equal("Yard", DbLogic.GetSite(11L).SiteName);
      Assert.Equal("Site", DbLogic.GetCompanySetting<string>("SiteFlavour", null));
      Assert.Equal(new DateTime(2030, 1, 2, 9, 0, 0), DbLogic.GetSchedule(100).StartTime);

      // Second round: the same ids with higher rvno values, so each row is an update. Person 2 and
      // site 11 turn inactive, and schedule 101 is flagged deleted.
      var changed = Person(1, 1234, 9);
      DbLogic.SyncEmployees(List(changed, Person(2, 2222, 10, active: false)), token, "people");
      DbLogic.SyncSites(List(Place(10, "Main depot", 12), Place(11, "Yard", 13, active: false)), token, "site");
      DbLogic.SyncCompanySettings(List(new CompanySettingData { key = "SiteFlavour", value = "Store", rvno = 14 }), token, "companysetting");
      DbLogic.SyncSchedules(List(Visit(101, 2, 15, deleted: true)), token, "schedule");

      Assert.Equal(1234, DbLogic.GetEmployeeByPin(1234).PinNo);
      Assert.Null(DbLogic.GetEmployee(2));
      Assert.Equal("Main depot", DbLogic.GetSite(10L).SiteName);
      Assert.Null(DbLogic.GetSite(11L));
      Assert.Equal("Store", DbLogic.GetCompanySetting<string>("SiteFlavour", null));
      // A deleted schedule drops out of GetSchedule but stays readable through GetScheduleDeleted.
      // Schedule 100, absent from the second batch, is kept, so a batch changes only the rows it
      // carries.
      Assert.Null(DbLogic.GetSchedule(101));
      Assert.NotNull(DbLogic.GetScheduleDeleted(101));
      Assert.NotNull(DbLogic.GetSchedule(100));

      // Watermarks are the highest rvno per key: people 5, 6, 9, 10 gives 10. Schedules give 15
      // from the deleted row, so deleted rows still count.
      Assert.Equal(10, DbLogic.GetCompanySetting<long>("people", -1));
      Assert.Equal(13, DbLogic.GetCompanySetting<long>("site", -1));
      Assert.Equal(14, DbLogic.GetCompanySetting<long>("companysetting", -1));
      Assert.Equal(15, DbLogic.GetCompanySetting<long>("schedule", -1));

      // A row with rvno 4, below the stored 10, does not move the watermark back.
      DbLogic.SyncEmployees(List(Person(3, 3333, 4)), token, "people");
      Assert.Equal(10, DbLogic.GetCompanySetting<long>("people", -1));
    }

    [Fact]
    public void Clock_in_and_out_follow_open_and_unsynced_time()
    {
      var site = Guid.NewGuid();
      // No LogoutDateTime, so the row counts as open for employee 7.
      var time = new Time { EmployeeId = 7, LoginDateTime = DateTime.Now.Fixed(), InSiteUniqueId = site };
      DbLogic.SaveTime(time);

      // SaveTime writes the new local key back into the same object on insert.
      Assert.NotEqual(0, time.TimeId);
      Assert.Equal(time.TimeId, DbLogic.GetOpenTime(7).TimeId);
      Assert.Equal(site, DbLogic.GetUnSyncedTime().Single().InSiteUniqueId);

      time.RemoteId = 500;
      time.IsInSync = true;
      DbLogic.SaveTime(time);
      Assert.Empty(DbLogic.GetUnSyncedTime());

      // Clocking out closes the row. Resetting IsInSync puts it back in the unsynced list with
      // RemoteId 500 still set.
      time.LogoutDateTime = DateTime.Now.Fixed();
      time.IsInSync = false;
      DbLogic.SaveTime(time);

      Assert.Null(DbLogic.GetOpenTime(7));
      Assert.Equal(500, DbLogic.GetUnSyncedTime().Single().RemoteId);
    }

    [Fact]
    public void Synced_times_stay_from_the_start_of_the_week_the_timesheet_pages_back_to()
    {
      // "3" matches DayOfWeek.Wednesday, whose enum value is 3, as used on the next line.
      DbLogic.SetCompanySetting("StartDayOfWeek", "3");
      var previousWeek = zalbeRex.Common.StartOfWeek(DateTime.Today, DayOfWeek.Wednesday).AddDays(-7);
      foreach (var login in new[] { previousWeek, previousWeek.AddSeconds(-1) })
      {
        DbLogic.SaveTime(new Time { EmployeeId = 7, LoginDateTime = login, LogoutDateTime = login.AddHours(1), IsInSync = true });
      }
      // One login falls exactly at the start of the previous week and one a second earlier; only
      // the first survives DeleteOldTime.
      DbLogic.DeleteOldTime();
      Assert.Equal(previousWeek, DbLogic.GetAll<Time>().Single().LoginDateTime);
    }
  }
}
