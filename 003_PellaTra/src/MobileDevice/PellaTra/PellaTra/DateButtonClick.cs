/*
 * Delegate type taking a TimeItem and the Button involved.
 */
using Android.Content;
using Android.Widget;

namespace PellaTra
{
    delegate void DateButtonClick(TimeItem TimeItem, Button Button);
}
