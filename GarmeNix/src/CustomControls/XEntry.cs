/*
 * Declares an `Entry` subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace GarmeNix.CustomControls
{
    public class XEntry : Entry
    {
        public XEntry()
        {
        }

    }
}
