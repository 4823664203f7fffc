/*
 * Sets up the trade screen's lists when the view is created. The constructor registers the
 * instance on the shared VertexAppManager as its TradePage, then gives each of the three lists an
 * item template built in code. CreatePendingOrderTemplate describes a pending-order card as a
 * two-row grid of bound labels.
 */
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.NumericUpDown;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.TreeView;
using GarmeNix.CustomControls;
using GarmeNix.Models;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TradeView : ContentView
    {
        #region Constructors

        public TradeView()
        {
            InitializeComponent();
            // Each new TradeView overwrites this singleton slot, so the manager holds only the
            // most recently constructed view.
            VertexAppManager.Instance.TradePage = this;
            // The three lists show their items through the card templates built in code.
            tradeList.ItemTemplate = new DataTemplate(new OpenPositionTemplate { root = this }.LoadDataTemplate);
            orderList.ItemTemplate = new DataTemplate(CreatePendingOrderView);
            var fixedItemLoader = new FixedListItemTemplate();
            fixedList.ItemTemplate = new DataTemplate(fixedItemLoader.LoadDataTemplate);
            // This array is built after fixedList.ItemTemplate is assigned, so it captures the new
            // template rather than whatever was set before.
            fixedItemLoader.parentValues = new object[] { fixedList.ItemTemplate, fixedList, this };
        }

        #endregion Constructors

        #region Templates

        private static DataTemplate CreatePendingOrderTemplate()
        {
            return new DataTemplate(() =>
            {
                var symbolLabel = new Xamarin.Forms.Label();
                // Binding paths resolve against each row's BindingContext, and nameof keeps them
                // in step with PendingOrder property renames.
                symbolLabel.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(PendingOrder.SymbolName));

                var amountLabel = new Xamarin.Forms.Label();
                amountLabel.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(PendingOrder.FormattedAmount));

                var currentAndOpenPriceLabel = new Xamarin.Forms.Label();
                currentAndOpenPriceLabel.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(PendingOrder.FormattedCurrentAndOpenPrice));

                var buySellLabel = new Xamarin.Forms.Label();
                buySellLabel.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(PendingOrder.BuySellDesc));

                var currentPriceLabel = new Xamarin.Forms.Label();
                currentPriceLabel.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(PendingOrder.FormattedCurrrentPrice));
                // The current price label binds both its text and its colour.
                currentPriceLabel.SetBinding(Xamarin.Forms.Label.TextColorProperty, nameof(PendingOrder.PriceColor));

                var grid = new Xamarin.Forms.Grid();
                // Children.Add takes column and then row. The symbol, amount and prices fill row
                // 0, while row 1 uses only columns 0 and 2.
                grid.Children.Add(symbolLabel, 0, 0);
                grid.Children.Add(amountLabel, 1, 0);
                grid.Children.Add(currentAndOpenPriceLabel, 2, 0);
                grid.Children.Add(buySellLabel, 0, 1);
                grid.Children.Add(currentPriceLabel, 2, 1);

                return grid;
            });
        }

        #endregion Templates
    }
}
