/*
 * Hooks the timesheet controller calls to drive the platform view.
 */
namespace zalbeRex.Interfaces.Timesheet
{
  public interface ITimesheetNativeController
  {
    void EnableBackButton(bool enabled);
    void EnableNextButton(bool enabled);
    void Bind();
  }
}
