/*
 * Empty marker interface that declares no members.
 */
namespace zalbeRex.Interfaces.Controls
{
  public interface IControl
  {
  }
}
