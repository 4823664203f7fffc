using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NetTradeView : ContentView
    {
        /// <summary>
        /// Built from compiled XAML; SearchCommand fires after 500 ms without typing, including
        /// when the text is cleared.
        /// </summary>
        public NetTradeView()
        {
            // Must run first; it creates the search bar and list named in the markup.
            InitializeComponent();
        }
    }
}
