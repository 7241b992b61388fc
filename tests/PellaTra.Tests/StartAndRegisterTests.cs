/*
 * Journey tests that drive the app through PhoneSession commands and check the rendered screen
 * text: permission prompts on first start, then registration by a setup QR code and PIN login.
 */
using Xunit;

namespace PellaTra.Tests
{
  public class StartAndRegisterTests
  {
    [Fact]
    public void J1_start_asks_permissions_again_after_a_denial_then_routes_to_setup()
    {
      using var session = new PhoneSession();
      Assert.Contains("-- dialog: Allow PellaTra", session.Screen);
      var denied = session.Run("dialog Deny");
      Assert.Contains("== StartupActivity ==", denied);
      Assert.DoesNotContain("Allow PellaTra", denied);
      // After a denial, OK on the follow-up screen is expected to bring the permission dialog
      // back.
      var askedAgain = session.Run("dialog OK");
      Assert.Contains("-- dialog: Allow PellaTra", askedAgain);
      Assert.Contains("== SetupActivity ==", session.Run("dialog Allow"));
    }

    [Fact]
    public void J2_a_setup_QR_registers_the_phone_and_other_text_is_ignored()
    {
      using var session = new PhoneSession();
      session.Run("dialog Allow");
      // Neither four-part pipe text nor base64 of two-part text may leave SetupActivity. The code
      // from PhoneSession.SetupQr, followed by wait, reaches the PIN screen.
      Assert.Contains("== SetupActivity ==", session.Run("scan not|a setup|code|really", "scan " + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("two|parts"))));
      var pin = session.Run("scan " + PhoneSession.SetupQr(), "wait");
      Assert.Contains("== PinActivity ==", pin);
      Assert.Contains("== MainActivity ==", session.LogIn(2222));
      Assert.Contains("Ben Walker", session.Screen);
    }
  }
}
