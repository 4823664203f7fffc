using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    public partial class HistoryView : ContentView
    {
    }

}
