/*
 * Unit tests that call shared-library code directly, without a phone session. They cover four
 * things: the timesheet controller paging by week from a company start day, auto-logout validation
 * messages, the splitting of pipe-joined audit responses, and type and instance registration in
 * the container. Only the first test uses AppShared.Initialize. It registers a stub company
 * setting there before it builds the controller. The native controller stub records what the
 * controller asks of the screen so the test can assert on it.
 */
using System;
using zalbeRex;
using zalbeRex.Container;
using zalbeRex.Controller;
using zalbeRex.Helpers;
using zalbeRex.Interfaces;
using zalbeRex.Interfaces.Timesheet;
using Xunit;

namespace PellaTra.Tests
{
  public class SharedLibraryTests
  {
    /// <summary>
    /// Answers only the start-day key, returning Sunday as an int, and gives the caller's default
    /// for any other key. The cast through object is needed because an int cannot be cast straight
    /// to an open generic type. It throws at run time unless TType is int.
    /// </summary>
    class SundayStart : ICompanySetting
    {
      public TType GetCompanySetting<TType>(string key, TType defaultIfNotFound) =>
        key == Constants.COMPANY_SETTINGS_START_DAY_OF_WEEK ? (TType)(object)(int)DayOfWeek.Sunday : defaultIfNotFound;
    }

    /// <summary>
    /// A null button state means the enable call never happened, and Binds counts every Bind call.
    /// </summary>
    class NativeController : ITimesheetNativeController
    {
      public bool? Back, Next;
      public int Binds;
      public void EnableBackButton(bool enabled) => Back = enabled;
      public void EnableNextButton(bool enabled) => Next = enabled;
      public void Bind() => Binds++;
    }

    [Fact]
    public void TimesheetController_pages_one_week_back_and_forward_from_the_company_week_start()
    {
      // This registration comes before the controller is built, and the next assertion expects the
      // controller's StartDayOfWeek to be Sunday.
      AppShared.Initialize().RegisterType<ICompanySetting, SundayStart>();
      var native = new NativeController();
      var controller = new TimesheetController(native);
      Assert.Equal(DayOfWeek.Sunday, controller.StartDayOfWeek);

      var thisWeek = Common.StartOfWeek(DateTime.Now.Date, controller.StartDayOfWeek);
      Assert.Equal(DayOfWeek.Sunday, thisWeek.DayOfWeek);
      controller.SetDate(thisWeek);

      // From the current week, Next is expected to leave CurrentDate where it is and to disable
      // the native Next button.
      controller.Next();
      Assert.Equal(thisWeek, controller.CurrentDate);
      Assert.False(native.Next);

      // Back moves exactly seven days and re-enables Next. The second Back stays at minus seven,
      // so paging is expected to reach only one week back.
      controller.Back();
      Assert.Equal(thisWeek.AddDays(-7), controller.CurrentDate);
      Assert.True(native.Next);
      controller.Back();
      Assert.Equal(thisWeek.AddDays(-7), controller.CurrentDate);

      controller.Next();
      Assert.Equal(thisWeek, controller.CurrentDate);
      // Two Bind calls are expected in total across SetDate and the four paging calls.
      Assert.Equal(2, native.Binds);
      // The header spans start day to start plus six days. For a week starting Sunday the 3rd it
      // runs to Saturday the 9th.
      Assert.Equal(Common.ToOrdinalDay(thisWeek) + " - " + Common.ToOrdinalDay(thisWeek.AddDays(6)), controller.GetHeaderText());
    }

    [Fact]
    public void AutoLogoutHelper_refuses_before_login_in_the_future_and_past_the_hours()
    {
      // With login 20 hours ago, login plus 7, 9 and 15 hours all lie in the past, so only the
      // intended rule decides each case. The ref message is overwritten by each refused call.
      var login = DateTime.Now.AddHours(-20);
      var message = string.Empty;
      Assert.False(AutoLogoutHelper.Validate(login.AddMinutes(-1), 8, login, ref message));
      Assert.Equal("Cannot Logout before the Login time", message);
      // The 24-hour limit would allow this time, so the refusal comes from the time being five
      // minutes ahead.
      Assert.False(AutoLogoutHelper.Validate(DateTime.Now.AddMinutes(5), 24, login, ref message));
      Assert.Equal("Cannot Logout in the future.", message);
      Assert.False(AutoLogoutHelper.Validate(login.AddHours(9), 8, login, ref message));
      Assert.StartsWith("Cannot Logout after", message);
      // With a limit of zero hours, even 15 hours after login is refused; this message is not
      // checked.
      Assert.False(AutoLogoutHelper.Validate(login.AddHours(15), 0, login, ref message));
      Assert.True(AutoLogoutHelper.Validate(login.AddHours(7), 8, login, ref message));
    }

    [Fact]
    public void AuditHelper_splits_a_stored_response_by_the_controls_present()
    {
      // Yes/no, score, RAG and text are joined by pipes, and the text itself holds a pipe.
      const string stored = "1|4|G|All good|really";
      Assert.Equal("1", AuditHelper.GetYesNoResponse(stored));
      Assert.Equal("4", AuditHelper.GetScoreResponse(stored, true));
      Assert.Equal("G", AuditHelper.GetRagResponse(stored, true, true));
      // Each flag says whether an earlier control is present. With all three true, the text is
      // everything after the third pipe, inner pipe kept. With none, the whole string is text.
      Assert.Equal("All good|really", AuditHelper.GetTextResponse(stored, true, true, true));
      Assert.Equal("1|4|G|All good|really", AuditHelper.GetTextResponse(stored, false, false, false));
    }

    interface IGreeter { string Name { get; } }
    class Greeter : IGreeter { public string Name { get; set; } = "new"; }

    [Fact]
    public void AlleriaContainer_resolves_a_registered_type_and_instance()
    {
      var container = new AlleriaContainer();
      // An unregistered interface resolves to null rather than throwing.
      Assert.Null(container.Resolve<IGreeter>());
      container.RegisterType<IGreeter, Greeter>();
      Assert.Equal("new", container.Resolve<IGreeter>().Name);

      // A separate container keeps the instance registration apart from the type registration
      // above.
      var other = new AlleriaContainer();
      var instance = new Greeter { Name = "given" };
      other.RegisterInstance<IGreeter, Greeter>(instance);
      Assert.Same(instance, other.Resolve<IGreeter>());
    }
  }
}
