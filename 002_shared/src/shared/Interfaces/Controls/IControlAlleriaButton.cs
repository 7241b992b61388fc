/*
 * Platform-neutral button contract; most setters return the button so calls can chain, and margins
 * and paddings take a nullable value for each side.
 */
using System;

namespace zalbeRex.Interfaces.Controls
{
  public interface IControlAlleriaButton : IControl
  {
    event EventHandler Clicked;
    void SetEnabled(bool enabled);
    void RemoveAllClickedEvents();
    IControlAlleriaButton SetMargins(int? left, int? top, int? right, int? bottom);
    IControlAlleriaButton SetPaddings(int? left, int? top, int? right, int? bottom);
    IControlAlleriaButton SetWidthDp(int width);
    IControlAlleriaButton SetHeightDp(int height);
    IControlAlleriaButton SetText(string text);
    IControlAlleriaButton SetVisibility(bool visible);
  }
}
