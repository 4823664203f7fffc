/*
 * Builds in code the row layout of the open positions list and exposes the data sources of the
 * three trade lists. Each row is a themed card holding an Expander. The Expander's header shows a
 * select check icon, the symbol, the amount, the open and current prices, the buy/sell text, a
 * profit badge and a rotating arrow. Its content comes from an OpenPositionDetailsTemplate. The
 * header's commands come from tradeList's BindingContext rather than from the row item, so root
 * must be assigned before LoadDataTemplate runs.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    public partial class TradeView : ContentView
    {
        /// <summary>
        /// The data sources of the positions, pending orders and fixing orders lists, which the
        /// searches filter and the buffers refresh.
        /// </summary>
        public Syncfusion.DataSource.DataSource TradeListDataSource => tradeList.DataSource;
        public Syncfusion.DataSource.DataSource OrderListDataSource => orderList.DataSource;
        public Syncfusion.DataSource.DataSource FixedOrderListDataSource => fixedList.DataSource;

        private sealed partial class OpenPositionTemplate
        {
            /// <summary>
            /// Owning view, dereferenced for tradeList and Resources inside LoadDataTemplate, so it
            /// has to be set first or the build throws NullReferenceException.
            /// </summary>
            internal TradeView root;

            /// <summary>
            /// Returns a new, independent view tree on every call; it has the Func&lt;object&gt;
            /// shape DataTemplate expects, as the details template's own LoadDataTemplate is used
            /// further down.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var selectButton = new ImageButton
                {
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 18.0,
                    WidthRequest = 18.0,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetColumn(selectButton, 0);
                // The source is the list control, so the path resolves SelectItemCommand on the
                // list's view model; the parameter binding "." hands that command the row's own
                // item.
                selectButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.SelectItemCommand", source: root.tradeList));
                selectButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                // Unchecked icon is the default; the trigger below swaps in the checked icon while
                // the item's isChecked matches "True".
                selectButton.SetDynamicResource(ImageButton.SourceProperty, "ic_box_unchecked");
                selectButton.Triggers.Add(new DataTrigger(typeof(ImageButton))
                {
                    Binding = new Binding("isChecked"),
                    Value = "True",
                    Setters =
                    {
                        new Setter
                        {
                            Property = ImageButton.SourceProperty,
                            Value = new DynamicResource("ic_box_checked")
                        }
                    }
                });

                var symbolLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14.0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                symbolLabel.SetBinding(Label.TextProperty, "SymbolName");
                symbolLabel.SetDynamicResource(Label.TextColorProperty, "TrdContentHeaderTextColor");

                var amountCaptionLabel = new Label
                {
                    FontSize = 12.0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The TranslateExtension is invoked directly with no service provider, and the
                // binding it returns is applied to Text instead of a fixed string.
                amountCaptionLabel.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "Amount" }).ProvideValue(null));
                amountCaptionLabel.SetDynamicResource(Label.TextColorProperty, "TrdAmountTextColor");

                var amountLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 12.0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // FormattedAmount and FormattedOpenAndCurrent are shown as given, so any
                // formatting happens on the item.
                amountLabel.SetBinding(Label.TextProperty, "FormattedAmount");
                amountLabel.SetDynamicResource(Label.TextColorProperty, "TrdContentTextColor");

                var amountStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5.0,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = { amountCaptionLabel, amountLabel }
                };

                var pricesLabel = new Label
                {
                    FontSize = 12.0,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                pricesLabel.SetBinding(Label.TextProperty, "FormattedOpenAndCurrent");
                pricesLabel.SetDynamicResource(Label.TextColorProperty, "TrdContentTextColor");

                // The tap is attached only to the info stack in column 1, so taps on the check
                // icon, the trade stack and the arrow do not raise ShowDetailsCommand.
                var detailsTap = new TapGestureRecognizer();
                detailsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowDetailsCommand", source: root.tradeList));
                detailsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var infoStack = new StackLayout
                {
                    Margin = new Thickness(0.0),
                    Padding = new Thickness(0.0),
                    Orientation = StackOrientation.Vertical,
                    Spacing = 7.0,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Children = { symbolLabel, amountStack, pricesLabel }
                };
                Grid.SetColumn(infoStack, 1);
                infoStack.GestureRecognizers.Add(detailsTap);

                var buySellLabel = new Label
                {
                    FontSize = 12.0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                buySellLabel.SetBinding(Label.TextProperty, "BuySellDesc");
                buySellLabel.SetDynamicResource(Label.TextColorProperty, "TrdAmountTextColor");

                // The view's own resources are searched first and the application's second. If
                // neither has the key, or the value is not an IValueConverter, the cast yields
                // null and ProfitLoss is bound without a converter.
                object priceConverter;
                if (!root.Resources.TryGetValue("priceConverter", out priceConverter))
                    Application.Current.Resources.TryGetValue("priceConverter", out priceConverter);

                var profitLabel = new Label
                {
                    FontSize = 11.0,
                    HorizontalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Text is always white, so the badge relies on the ProfitColor background bound
                // below to stay readable.
                profitLabel.SetBinding(Label.TextProperty, new Binding("ProfitLoss", converter: priceConverter as IValueConverter));

                var profitFrame = new Frame
                {
                    Margin = new Thickness(0.0),
                    Padding = new Thickness(15.0, 5.0),
                    CornerRadius = 7f,
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Content = profitLabel
                };
                // The badge colour comes from the item, unlike the card colours, which come from
                // theme resources.
                profitFrame.SetBinding(VisualElement.BackgroundColorProperty, "ProfitColor");

                var tradeStack = new StackLayout
                {
                    Margin = new Thickness(0.0),
                    Padding = new Thickness(0.0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Spacing = 7.0,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = { buySellLabel, profitFrame }
                };
                Grid.SetColumn(tradeStack, 2);

                var expandIcon = new Image
                {
                    Margin = new Thickness(0.0),
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 16.0,
                    WidthRequest = 14.0,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(expandIcon, 3);
                expandIcon.SetDynamicResource(Image.SourceProperty, "ic_polygon");
                // The arrow sits in the header inside the Expander, so FindAncestor reaches that
                // Expander. While IsExpanded is true the arrow rotates 180 degrees, and it returns
                // to its default angle when collapsed.
                expandIcon.Triggers.Add(new DataTrigger(typeof(Image))
                {
                    Binding = new Binding("IsExpanded", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
                    Value = "True",
                    Setters =
                    {
                        new Setter
                        {
                            Property = VisualElement.RotationProperty,
                            Value = 180.0
                        }
                    }
                });

                // The two fixed 20-unit columns hold the check icon and the arrow. The star
                // columns share what remains at a ratio of 1 to 0.8: with 180 units left after
                // padding, spacing and the fixed columns, the info stack gets 100 and the trade
                // stack 80.
                var headerGrid = new Grid
                {
                    Margin = new Thickness(0.0),
                    Padding = new Thickness(0.0, 0.0, 10.0, 0.0),
                    ColumnSpacing = 7.0,
                    RowSpacing = 0.0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(20.0) },
                        new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(20.0) }
                    },
                    Children = { selectButton, infoStack, tradeStack, expandIcon }
                };

                // Each row gets its own details template instance that shares the same root, so
                // the details content can reach the same view.
                var detailsTemplate = new OpenPositionDetailsTemplate();
                detailsTemplate.root = root;

                // The header grid stays visible at all times, and the row's details are produced
                // by the details template's LoadDataTemplate.
                var expander = new Expander
                {
                    Header = headerGrid,
                    ContentTemplate = new DataTemplate(detailsTemplate.LoadDataTemplate)
                };

                var card = new Frame
                {
                    Margin = new Thickness(0.0),
                    Padding = new Thickness(10.0),
                    CornerRadius = 11f,
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = expander
                };
                // Dynamic resources make the card's background and border follow changes to these
                // theme keys without rebuilding the row.
                card.SetDynamicResource(VisualElement.BackgroundColorProperty, "TrdFrmBgColor");
                card.SetDynamicResource(Frame.BorderColorProperty, "TrdFrmBorderColor");

                // The card is wrapped in a StackLayout, and that layout is the object the template
                // hands back as the row's root.
                return new StackLayout
                {
                    Children = { card }
                };
            }
        }
    }
}
