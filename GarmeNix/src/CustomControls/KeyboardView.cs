/*
 * A StackLayout subclass that adds no members or behaviour beyond its base type.
 */
using Xamarin.Forms;

namespace GarmeNix.CustomControls
{
  public class KeyboardView : StackLayout
  {
    public KeyboardView()
    {
    }
  }
}
