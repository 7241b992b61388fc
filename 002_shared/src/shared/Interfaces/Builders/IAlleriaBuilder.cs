/*
 * Fluent builder contract: SetParent sets a parent control, then Build returns the finished
 * control.
 */
using zalbeRex.Interfaces.Controls;

namespace zalbeRex.Interfaces.Builders
{
  public interface IAlleriaBuilder<out TBaseControl> where TBaseControl : IControl
  {
    IAlleriaBuilder<TBaseControl> SetParent<TControl>(TControl parent) where TControl : IControl;
    TBaseControl Build();
  }
}
