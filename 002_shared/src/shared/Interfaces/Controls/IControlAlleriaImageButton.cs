/*
 * Image button contract whose picture is picked from ImageButtonType; the padding and size setters
 * return the button for chaining, and Clicked reports clicks.
 */
using System;

namespace zalbeRex.Interfaces.Controls
{
  public interface IControlAlleriaImageButton : IControl
  {
    event EventHandler Clicked;
    void SetEnabled(bool enabled);
    IControlAlleriaImageButton SetPaddings(int? left, int? top, int? right, int? bottom);
    IControlAlleriaImageButton SetWidth(int width);
    IControlAlleriaImageButton SetHeight(int height);
    IControlAlleriaImageButton SetImage(Constants.ImageButtonType type);
  }
}
