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
            // The lazy view creates the view model just before this view, so the markup binds to
            // it, and the view model and the buffers reach the list through this page.
            BindingContext = VertexAppManager.Instance.NetTradeViewModel;
            // Creates the search bar and list named in the markup.
            InitializeComponent();
            VertexAppManager.Instance.NetTradeViewModel.NetTradePage = this;
            VertexAppManager.Instance.NetTradePage = this;
        }

        /// <summary>
        /// The data source of the net positions list, which the search filters and the buffers
        /// refresh.
        /// </summary>
        public Syncfusion.DataSource.DataSource TradeListDataSource => TradesView.DataSource;
    }
}
