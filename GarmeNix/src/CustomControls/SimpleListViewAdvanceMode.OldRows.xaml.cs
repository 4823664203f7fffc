/*
 * Loads the shared quote list into two observable collections and builds the row view for one
 * quote in code. The constructor attaches itemsHor to HorListView and items to listView, creates a
 * VFXClient from stored API settings and Helpers values, records when the quotes screen was last
 * used, and then calls LoadData. LoadData copies each group from Connections.Current.QuoteList
 * into itemsHor and flattens every group's Data into items, giving each symbol a running Index.
 * CreateQuoteItemView lays out one row as a grid. It uses shared helpers for the stacked price
 * columns, labels and translated captions, and binds every row element to the item's Value.
 */
using System;
using Syncfusion.ListView.XForms;
using Syncfusion.DataSource;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Xamarin.Forms.Xaml;
using RestSharp;
using VFXConnections;
using GarmeNix.Services;

namespace GarmeNix.CustomControls
{
    /// <summary>
    /// Class for instantiating an SfListView
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimpleListViewAdvanceMode : ContentView
    {
        /// <summary>
        /// Holds the quote groups exactly as Connections.Current.QuoteList returns them. LoadData
        /// reads this collection again to build the flat items list, so it must be filled first.
        /// </summary>
        private ObservableCollection<GroupInfo> itemsHor = new ObservableCollection<GroupInfo>();
        private ObservableCollection<FavoriteTracker> favoritesHor = new ObservableCollection<FavoriteTracker>();

        /// <summary>
        /// Holds every Symbol from every group in itemsHor, in group order. Each symbol carries its
        /// position in this list in its Index.
        /// </summary>
        private ObservableCollection<Symbol> items = new ObservableCollection<Symbol>();
        private ObservableCollection<FavoriteTracker> favorites = new ObservableCollection<FavoriteTracker>();
        private string quoteFilter;
        private Symbol itemHeld;
        /// <summary>
        /// Created once per control instance in the constructor, from the APIInterface address, key
        /// and computer ID and the Helpers credentials.
        /// </summary>
        private VFXClient client;
        private string phoneNumber = "";
        /// <summary>
        /// Default constructor of SimpleListView
        /// </summary>
        public SimpleListViewAdvanceMode(string quoteFilter)
        {
            // InitializeComponent creates the named XAML elements, so it has to run before
            // listView and HorListView are given their ItemsSource.
            InitializeComponent();
            this.quoteFilter = quoteFilter;
            // The sources are attached while still empty. Because they are ObservableCollections,
            // the Clear and Add calls in LoadData show up in the lists without assigning
            // ItemsSource again.
            listView.ItemsSource = items;
            HorListView.ItemsSource = itemsHor;
            client = new VFXClient(APIInterface.APIAdress, APIInterface.APIKey, APIInterface.SenderComputerID, Helpers.VFXPassword, Helpers.PhoneDeviceId, Helpers.Identity, Helpers.Token);

            phoneNumber = Helpers.PhoneNumber;
            // Saves the current time as DateTime ticks written as text.
            Setting.Default.LastTimeQuotesScreenUsed = System.DateTime.Now.Ticks.ToString();
            LoadData();
        }

        /// <summary>
        /// Loads a view with all the symbols to display.
        /// </summary>
        void LoadData()
        {
            // Both collections are cleared first, so calling LoadData again replaces the rows
            // instead of adding duplicates, and indexes start again at 0.
            items.Clear();
            itemsHor.Clear();
            foreach (var itemHor in Connections.Current.QuoteList)
            {
                itemsHor.Add(itemHor);
            }

            // The counter runs across all groups and is never reset per group. For example, groups
            // holding 2 and 3 symbols give the indexes 0, 1, 2, 3, 4, so each Index equals the
            // symbol's position in items.
            int i = 0;

            foreach (var item in itemsHor)
            {
                foreach (var item2 in item.Data)
                {
                    // Index is set on the symbol object taken from the group's Data, which is the
                    // object added to items next.
                    item2.Index = i;
                    items.Add(item2);
                    ++i;
                }
            }
        }

        private async void FavoriteButtonCommand(object parameter)
        {
        }

        /// <summary>
        /// Builds the row shown for one symbol of the quote list.
        /// </summary>
        private View CreateQuoteItemView()
        {
            // The grid has two auto-height rows and five columns. Column 0 is an auto-width column
            // for the star. Columns 1 to 3 share the star width equally for spread, bid and ask.
            // Column 4 is auto-width for the status markers. The name goes in row 0, and the three
            // stacked columns go in row 1 through CreateQuoteColumn.
            var itemGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(10, 10, 15, 10),
                ColumnSpacing = 5,
                RowSpacing = 10
            };
            // A dynamic resource keeps the background tied to the AdvHorContentBgColor entry, so
            // replacing that resource recolours rows that already exist.
            itemGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "AdvHorContentBgColor");
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Favourite toggle
            var favoriteButton = new ImageButton
            {
                Margin = new Thickness(0),
                Padding = new Thickness(4),
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HeightRequest = 27,
                HorizontalOptions = LayoutOptions.Center,
                Source = ImageSource.FromFile("ic_star_transparant"),
                VerticalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 27
            };
            Grid.SetColumn(favoriteButton, 0);
            // The command is read from quoteList's BindingContext rather than from the row, whose
            // BindingContext is the list item. The "." binding then passes that item as the
            // parameter.
            favoriteButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.FavoriteButtonCommand", source: quoteList));
            favoriteButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            // While Value.IsFavorite matches "True", the trigger swaps in the filled star image.
            // When it stops matching, the Source goes back to the transparent star set above.
            var favoriteTrigger = new DataTrigger(typeof(ImageButton))
            {
                Binding = new Binding("Value.IsFavorite"),
                Value = "True"
            };
            favoriteTrigger.Setters.Add(new Setter { Property = ImageButton.SourceProperty, Value = ImageSource.FromFile("ic_start") });
            favoriteButton.Triggers.Add(favoriteTrigger);
            itemGrid.Children.Add(favoriteButton);

            // Symbol name
            var nameLabel = CreateQuoteLabel(14, LayoutOptions.FillAndExpand, TextAlignment.Start);
            // The name sits in row 0 and spans columns 1 and 2, above the spread and bid columns.
            // Row 0 is left empty over the ask column.
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 1);
            Grid.SetColumnSpan(nameLabel, 2);
            nameLabel.FontAttributes = FontAttributes.Bold;
            nameLabel.SetBinding(Label.TextProperty, new Binding("Value.Name"));
            nameLabel.SetDynamicResource(Label.TextColorProperty, "AdvHorContentTextColor");
            itemGrid.Children.Add(nameLabel);

            // Spread and last quote time
            var spreadColumn = CreateQuoteColumn(1, LayoutOptions.StartAndExpand);
            var spreadLabel = CreateQuoteLabel(12, LayoutOptions.CenterAndExpand, TextAlignment.Center);
            spreadLabel.SetDynamicResource(Label.TextColorProperty, "AdvHorContentTextColor");
            var spreadText = new FormattedString();
            var spreadCaption = new Span();
            // The label text is made of three spans in sequence: the translated caption, a literal
            // colon, and the bound PriceSpread value, with no space added between them.
            spreadCaption.SetBinding(Span.TextProperty, Translate("Spread"));
            spreadText.Spans.Add(spreadCaption);
            spreadText.Spans.Add(new Span { Text = ":" });
            var spreadValue = new Span();
            spreadValue.SetBinding(Span.TextProperty, new Binding("Value.PriceSpread"));
            spreadText.Spans.Add(spreadValue);
            spreadLabel.FormattedText = spreadText;
            spreadColumn.Children.Add(spreadLabel);

            // This is the second line of the spread column and shows the last quote time under the
            // spread.
            var quoteTimeLabel = CreateQuoteLabel(12, LayoutOptions.CenterAndExpand, TextAlignment.Center);
            quoteTimeLabel.BackgroundColor = Color.Transparent;
            quoteTimeLabel.SetBinding(Label.TextProperty, new Binding("Value.LastQuoteTime1"));
            quoteTimeLabel.SetDynamicResource(Label.TextColorProperty, "AdvHorContentTextColor");
            spreadColumn.Children.Add(quoteTimeLabel);
            itemGrid.Children.Add(spreadColumn);

            // Bid and low
            itemGrid.Children.Add(CreatePriceColumn(2, "Value.FormattedBidWithSpread", "Value.BidColor", "Low1", "Value.TextLow"));

            // Ask and high
            itemGrid.Children.Add(CreatePriceColumn(3, "Value.FormattedAskWithSpread", "Value.AskColor", "High1", "Value.TextHigh"));

            // Status markers and drag handle
            var statusGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 21
            };
            // The status grid spans both rows of column 4, so its markers run down the full height
            // of the row at its right edge.
            Grid.SetRow(statusGrid, 0);
            Grid.SetRowSpan(statusGrid, 2);
            Grid.SetColumn(statusGrid, 4);

            var closedImage = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 21
            };
            // The moon image is visible only while Value.SymbolIsClosed is true. Its image comes
            // from the ic_moon resource instead of a fixed file.
            closedImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("Value.SymbolIsClosed"));
            closedImage.SetDynamicResource(FFImageLoading.Forms.CachedImage.SourceProperty, "ic_moon");
            statusGrid.Children.Add(closedImage);

            var ellipsisImage = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HeightRequest = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 10
            };
            // The ellipsis icon and the drag indicator below both sit in row 1 of statusGrid, so
            // they overlap in the same cell.
            Grid.SetRow(ellipsisImage, 1);
            ellipsisImage.SetDynamicResource(VisualElement.StyleProperty, "icon_ellips");
            statusGrid.Children.Add(ellipsisImage);

            // The indicator is linked to quoteList, so touching this cell starts a drag of the row
            // within that SfListView.
            var dragIndicator = new DragIndicatorView
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ListView = quoteList,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(dragIndicator, 1);
            dragIndicator.SetDynamicResource(VisualElement.BackgroundColorProperty, "TransparentColor");
            statusGrid.Children.Add(dragIndicator);

            var lockedImage = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HeightRequest = 18,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 19
            };
            // The lock image is placed in row 2 of statusGrid, aligned to the bottom end, and is
            // visible only while Value.SymbolIsLocked is true.
            Grid.SetRow(lockedImage, 2);
            lockedImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("Value.SymbolIsLocked"));
            lockedImage.SetDynamicResource(FFImageLoading.Forms.CachedImage.SourceProperty, "ic_lock");
            statusGrid.Children.Add(lockedImage);

            itemGrid.Children.Add(statusGrid);

            return itemGrid;
        }

        /// <summary>
        /// Builds a stacked column in row 1 at the given column. The top line is a 16-point price
        /// whose text and colour are both bound to the item, so the colour follows the data rather
        /// than the theme. Below it comes a 12-point line made of a translated caption followed
        /// directly by a bound value. For example, column 2 uses FormattedBidWithSpread and
        /// BidColor with the Low1 caption and TextLow.
        /// </summary>
        private StackLayout CreatePriceColumn(int column, string pricePath, string colorPath, string captionKey, string valuePath)
        {
            // The price columns use FillAndExpand, while the spread column uses StartAndExpand.
            var priceColumn = CreateQuoteColumn(column, LayoutOptions.FillAndExpand);

            var priceLabel = CreateQuoteLabel(16, LayoutOptions.FillAndExpand, TextAlignment.Center);
            priceLabel.SetBinding(Label.TextProperty, new Binding(pricePath));
            priceLabel.SetBinding(Label.TextColorProperty, new Binding(colorPath));
            priceColumn.Children.Add(priceLabel);

            var rangeLabel = CreateQuoteLabel(12, LayoutOptions.CenterAndExpand, TextAlignment.Center);
            rangeLabel.SetDynamicResource(Label.TextColorProperty, "AdvHorContentTextColor");
            var rangeText = new FormattedString();
            var rangeCaption = new Span();
            rangeCaption.SetBinding(Span.TextProperty, Translate(captionKey));
            rangeText.Spans.Add(rangeCaption);
            var rangeValue = new Span();
            rangeValue.SetBinding(Span.TextProperty, new Binding(valuePath));
            rangeText.Spans.Add(rangeValue);
            rangeLabel.FormattedText = rangeText;
            priceColumn.Children.Add(rangeLabel);

            return priceColumn;
        }

        /// <summary>
        /// Every column this helper makes is placed in row 1, below the name row. Callers choose
        /// only the column and the horizontal layout.
        /// </summary>
        private static StackLayout CreateQuoteColumn(int column, LayoutOptions horizontalOptions)
        {
            var quoteColumn = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HorizontalOptions = horizontalOptions,
                Orientation = StackOrientation.Vertical,
                Spacing = 3,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(quoteColumn, 1);
            Grid.SetColumn(quoteColumn, column);
            return quoteColumn;
        }

        /// <summary>
        /// These are the label settings shared by every text element in the row. Callers then set
        /// the text, colour and font weight.
        /// </summary>
        private static Label CreateQuoteLabel(double fontSize, LayoutOptions horizontalOptions, TextAlignment horizontalTextAlignment)
        {
            return new Label
            {
                FontSize = fontSize,
                HorizontalOptions = horizontalOptions,
                HorizontalTextAlignment = horizontalTextAlignment,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
        }

        /// <summary>
        /// Creates the toolkit TranslateExtension for the key and calls ProvideValue with no
        /// service provider. The binding it returns can be applied to any Span or Label property in
        /// code.
        /// </summary>
        private static BindingBase Translate(string key)
        {
            var extension = new Xamarin.CommunityToolkit.Extensions.TranslateExtension { Text = key };
            return ((IMarkupExtension<BindingBase>)extension).ProvideValue(null);
        }
    }
}
