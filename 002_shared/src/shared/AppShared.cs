/*
 * Keeps one static AlleriaContainer; Initialize replaces it with a new, empty container and
 * returns it.
 */
using zalbeRex.Container;

namespace zalbeRex
{
  public class AppShared
  {
    public static AlleriaContainer Container { get; set; }

    public static AlleriaContainer Initialize()
    {
      return Container = new AlleriaContainer();
    }
  }
}
