using Xamarin.Forms;

namespace GarmeNix.CustomControls
{
    /// <summary>
    /// The time counterpart of BorderlessDatePicker: a separate subclass so platform renderers can
    /// target it; adds no behavior.
    /// </summary>
    public class BorderlessTimePicker : TimePicker
    {
    }
}
