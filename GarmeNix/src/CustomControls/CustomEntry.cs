using Xamarin.Forms;

namespace GarmeNix.CustomControls
{
    /// <summary>
    /// An Entry of its own type, as BorderlessDatePicker is, so platform renderers can target it;
    /// adds no behavior.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
