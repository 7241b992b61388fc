namespace zalbeRex.Interfaces.Timesheet
{
  public interface ITimesheetNativeController
  {
    void EnableBackButton(bool enabled);
    void EnabledNextButton(bool enabled);
    void Bind();
  }
}
