/*
 * Holds one extra-data reading tied to a prompt and a login flag, and parses its text value into a
 * double.
 */
namespace zalbeRex.Objects
{
  public class ExtraDataDto
  {
    public Constants.SupportedExtraData ExtraDataType { get; set; }
    public string Prompt { get; set; }
    public bool IsLogin { get; set; }
    public double Value { get; set; }

    public ExtraDataDto(Constants.SupportedExtraData extraDataType, string prompt, bool isLogin, string value)
    {
      ExtraDataType = extraDataType;
      Prompt = prompt;
      IsLogin = isLogin;

      // Null or unparseable text leaves Value at 0 without throwing; parsing uses the current
      // culture.
      if (double.TryParse(value, out var doubleValue))
      {
        Value = doubleValue;
      }
    }
  }
}
