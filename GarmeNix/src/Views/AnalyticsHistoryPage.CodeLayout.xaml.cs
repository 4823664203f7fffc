/*
 * Builds a history page in code: a 60-unit header row with a centered title and a round back
 * button sits above a vertical list bound to the page's History collection. The constructor runs
 * InitializeComponent, which takes colors and direction from dynamic resources, and the list's
 * template asks the nested loader for one labelled row per item.
 */
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalyticsHistoryPage : ContentPage
    {
        /// <summary>
        /// Created in InitializeComponent with no text set; only its color follows the
        /// PageTitleColor resource.
        /// </summary>
        private Label TitleTex;
        private CollectionView collectionView;

        public AnalyticsHistoryPage()
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }

        private void InitializeComponent()
        {
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor1");
            SetDynamicResource(FlowDirectionProperty, "FlowDirction");

            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var headerGrid = new Grid
            {
                Margin = new Thickness(10),
                HeightRequest = 70,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(headerGrid, 0);

            TitleTex = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            TitleTex.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
            headerGrid.Children.Add(TitleTex);

            var backButtonBorder = new SfEffectsView
            {
                Margin = new Thickness(5, 0, 0, 0),
                Padding = new Thickness(0),
                CornerRadius = new Thickness(30),
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TouchDownEffects = SfEffects.None,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 30
            };
            backButtonBorder.SetDynamicResource(BackgroundColorProperty, "BtnBackBorderColor");

            var backButton = new SfEffectsView
            {
                Margin = new Thickness(1),
                Padding = new Thickness(0),
                CornerRadius = new Thickness(30),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TouchDownEffects = SfEffects.Ripple,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            backButton.SetDynamicResource(BackgroundColorProperty, "BtnBackBgColor");

            var backTap = new TapGestureRecognizer();
            backTap.Tapped += TapGestureRecognizer_Tapped;
            backButton.GestureRecognizers.Add(backTap);

            var backIcon = new Image
            {
                HeightRequest = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 12
            };
            backIcon.SetDynamicResource(Image.SourceProperty, "icon_arrow_back");

            backButton.Content = backIcon;
            backButtonBorder.Content = backButton;
            headerGrid.Children.Add(backButtonBorder);
            rootGrid.Children.Add(headerGrid);

            collectionView = new CollectionView
            {
                Margin = new Thickness(5, 7, 10, 0),
                EmptyView = "",
                HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
                SelectionMode = SelectionMode.None,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 7 }
            };
            Grid.SetRow(collectionView, 1);
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "History");

            var itemTemplate = new DataTemplate();
            var itemTemplateLoader = new HistoryItemTemplateLoader
            {
                parentValues = new object[] { itemTemplate, collectionView, rootGrid, this },
                root = this
            };
            ((IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
            collectionView.ItemTemplate = itemTemplate;

            rootGrid.Children.Add(collectionView);
            Content = rootGrid;
        }

        /// <summary>
        /// Builds one history row: ticket, symbol, side, amount and profit or loss.
        /// </summary>
        private sealed class HistoryItemTemplateLoader
        {
            internal object[] parentValues;
            internal AnalyticsHistoryPage root;

            /// <summary>
            /// The DataTemplate calls this each time the list needs a row view, so each call
            /// returns a new StackLayout whose five labels bind to the row item's properties, top
            /// to bottom in the order added.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var row = new StackLayout { Padding = new Thickness(5), Spacing = 2 };
                var symbol = new Label { FontAttributes = FontAttributes.Bold };
                symbol.SetBinding(Label.TextProperty, "SymbolName");
                var ticket = new Label();
                ticket.SetBinding(Label.TextProperty, "Ticket");
                var side = new Label();
                side.SetBinding(Label.TextProperty, "BuySell");
                var amount = new Label();
                amount.SetBinding(Label.TextProperty, "Amount");
                var profit = new Label();
                profit.SetBinding(Label.TextProperty, "ProfitLoss");
                row.Children.Add(symbol);
                row.Children.Add(ticket);
                row.Children.Add(side);
                row.Children.Add(amount);
                row.Children.Add(profit);
                return row;
            }
        }
    }
}
