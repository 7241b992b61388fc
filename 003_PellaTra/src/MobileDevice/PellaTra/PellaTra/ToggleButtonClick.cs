/*
 * Delegate type taking a TimeItem and the ToggleButton involved.
 */
using Android.Widget;

namespace PellaTra
{
    delegate void ToggleButtonClick(TimeItem TimeItem, ToggleButton ToggleButton);
}
