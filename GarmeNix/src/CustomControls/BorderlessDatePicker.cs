/*
 * Subclasses the Xamarin.Forms DatePicker, adding no behavior beyond an empty constructor.
 */
using Xamarin.Forms;

namespace GarmeNix.CustomControls
{
    public class BorderlessDatePicker : DatePicker
    {
        public BorderlessDatePicker()
        {

        }
    }
}
