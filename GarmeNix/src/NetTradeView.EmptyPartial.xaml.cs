using GarmeNix.Responses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    public partial class NetTradeView : ContentView
    {
    }
}
