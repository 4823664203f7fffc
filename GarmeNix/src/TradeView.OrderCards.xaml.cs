/*
 * Builds, in code, the card for one pending order: a themed Frame wraps an Expander whose header
 * Grid holds a selection image button, symbol and amount, a combined prices line, buy/sell text,
 * the current price and an arrow, while the details come from a template. Each header label binds
 * its data to the card's own binding context (the order item). The commands instead resolve on the
 * BindingContext of orderList, and "." passes the item in as the command parameter, so the list's
 * view model learns which order was tapped. Colors and icons are dynamic resources, so a theme
 * change restyles existing cards without rebuilding them.
 */
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    public partial class TradeView : ContentView
    {

        // Card shown for each pending order: header row with expandable details below.
        private View CreatePendingOrderView()
        {
            // Outer card: its background and border colors come from the dynamic resources set
            // just below, not from fixed values.
            var frame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(10),
                CornerRadius = 11f,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "TrdFrmBgColor");
            frame.SetDynamicResource(Frame.BorderColorProperty, "TrdFrmBorderColor");

            // One Expander per card, so expanding a card affects only that card; its header and
            // template are attached at the end, before the frame is returned.
            var expander = new Expander();

            var header = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 0, 10, 0),
                ColumnSpacing = 7,
                RowSpacing = 0
            };
            // Five columns: column 0 (Auto) sizes to the checkbox, columns 1 to 3 (Star) split the
            // remaining width equally between symbol/amount, buy/sell and price, and column 4
            // (Auto) sizes to the arrow.
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Row 0 holds the main header items; row 1 holds only the prices label.
            header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Selection checkbox
            var checkButton = new ImageButton
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 18,
                WidthRequest = 18,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(checkButton, 0);
            checkButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "TransparentColor");
            // The command path is resolved against orderList, not the card, so the command comes
            // from the list's view model and is not looked up on the order item.
            checkButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.SelectOrderItemCommand", source: orderList));
            // "." binds the parameter to the card's whole binding context, so the command receives
            // the order item itself.
            checkButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            // Default icon; the trigger below swaps it while the item reports itself checked.
            checkButton.SetDynamicResource(ImageButton.SourceProperty, "ic_box_unchecked");
            // When the item's isChecked value matches "True", the setter applies; once it no
            // longer matches, the trigger drops its setter and the unchecked icon set above shows
            // again.
            var checkedTrigger = new DataTrigger(typeof(ImageButton))
            {
                Binding = new Binding("isChecked"),
                Value = "True"
            };
            // The setter's value is a DynamicResource too, so the checked icon also follows theme
            // changes.
            checkedTrigger.Setters.Add(new Setter { Property = ImageButton.SourceProperty, Value = new DynamicResource("ic_box_checked") });
            checkButton.Triggers.Add(checkedTrigger);
            header.Children.Add(checkButton);

            var symbolAndAmountStack = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Orientation = StackOrientation.Vertical,
                Spacing = 7,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            // Symbol and amount stack vertically inside column 1, symbol on top.
            Grid.SetColumn(symbolAndAmountStack, 1);

            var symbolStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var symbolLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            symbolLabel.SetBinding(Label.TextProperty, new Binding("SymbolName"));
            symbolLabel.SetDynamicResource(Label.TextColorProperty, "TrdContentHeaderTextColor");
            var symbolTap = new TapGestureRecognizer();
            // Tapping the symbol sends the order item to ShowOrderDetailsCommand on the list's
            // view model.
            symbolTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowOrderDetailsCommand", source: orderList));
            symbolTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            symbolLabel.GestureRecognizers.Add(symbolTap);
            symbolStack.Children.Add(symbolLabel);
            symbolAndAmountStack.Children.Add(symbolStack);

            var amountStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var amountCaptionLabel = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The caption comes from TranslateExtension called directly; casting to
            // IMarkupExtension<BindingBase> selects the overload that returns a binding, so the
            // label text is the localized value for the "Amount" key, not a fixed string.
            amountCaptionLabel.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "Amount" }).ProvideValue(null));
            amountCaptionLabel.SetDynamicResource(Label.TextColorProperty, "TrdAmountTextColor");
            amountStack.Children.Add(amountCaptionLabel);

            var amountLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            amountLabel.SetBinding(Label.TextProperty, new Binding("FormattedAmount"));
            amountLabel.SetDynamicResource(Label.TextColorProperty, "TrdContentTextColor");
            var amountTap = new TapGestureRecognizer();
            // The amount label binds ShowDetailsCommand, while the symbol, buy/sell and current
            // price labels bind ShowOrderDetailsCommand.
            amountTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowDetailsCommand", source: orderList));
            amountTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            amountLabel.GestureRecognizers.Add(amountTap);
            amountStack.Children.Add(amountLabel);
            symbolAndAmountStack.Children.Add(amountStack);
            header.Children.Add(symbolAndAmountStack);

            var pricesLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 4, 0, 0),
                FontSize = 12
            };
            // The prices line sits in row 1 under the symbol; starting at column 1 with a span of
            // 4 covers columns 1, 2, 3 and 4, so it can run under every column except the
            // checkbox.
            Grid.SetRow(pricesLabel, 1);
            Grid.SetColumn(pricesLabel, 1);
            Grid.SetColumnSpan(pricesLabel, 4);
            // One bound string carries both current and open price, so its format is decided by
            // the item, not here.
            pricesLabel.SetBinding(Label.TextProperty, new Binding("FormattedCurrentAndOpenPrice"));
            pricesLabel.SetDynamicResource(Label.TextColorProperty, "TrdAmountTextColor");
            header.Children.Add(pricesLabel);

            var buySellLabel = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Buy/sell text goes in column 2 and is top-aligned (VerticalOptions.Start) so it
            // lines up with the symbol in row 0.
            Grid.SetColumn(buySellLabel, 2);
            buySellLabel.SetBinding(Label.TextProperty, new Binding("BuySellDesc"));
            buySellLabel.SetDynamicResource(Label.TextColorProperty, "TrdAmountTextColor");
            var buySellTap = new TapGestureRecognizer();
            buySellTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowOrderDetailsCommand", source: orderList));
            buySellTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            buySellLabel.GestureRecognizers.Add(buySellTap);
            header.Children.Add(buySellLabel);

            var priceStack = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 7,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            // The current price stack takes column 3 and is centered horizontally within it.
            Grid.SetColumn(priceStack, 3);
            var currentPriceLabel = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            currentPriceLabel.SetBinding(Label.TextProperty, new Binding("FormattedCurrrentPrice"));
            // The text color is bound to the item's PriceColor, not a theme resource, so each
            // order chooses its own color.
            currentPriceLabel.SetBinding(Label.TextColorProperty, new Binding("PriceColor"));
            var currentPriceTap = new TapGestureRecognizer();
            currentPriceTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowOrderDetailsCommand", source: orderList));
            currentPriceTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            currentPriceLabel.GestureRecognizers.Add(currentPriceTap);
            priceStack.Children.Add(currentPriceLabel);
            header.Children.Add(priceStack);

            // Expand arrow, rotated while the card is expanded
            var arrowImage = new Image
            {
                Margin = new Thickness(0),
                Aspect = Aspect.AspectFit,
                HeightRequest = 16,
                WidthRequest = 14,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(arrowImage, 4);
            arrowImage.SetDynamicResource(VisualElement.BackgroundColorProperty, "TransparentColor");
            arrowImage.SetDynamicResource(Image.SourceProperty, "ic_polygon");
            // FindAncestor walks up the visual tree from the arrow to the nearest Expander, which
            // is this card's expander, so the arrow tracks only its own card.
            var expandedTrigger = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("IsExpanded", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
                Value = "True"
            };
            // While IsExpanded matches "True" the arrow is turned 180 degrees; when collapsed the
            // trigger drops the setter and the rotation returns to its default.
            expandedTrigger.Setters.Add(new Setter { Property = VisualElement.RotationProperty, Value = 180d });
            arrowImage.Triggers.Add(expandedTrigger);
            header.Children.Add(arrowImage);

            // The Grid built above becomes the always-visible tappable part of the expander.
            expander.Header = header;
            // The details part is given as a template rather than a built view, so
            // LoadDataTemplate runs per card when the expander needs its content. It does not run
            // while the cards are being laid out.
            expander.ContentTemplate = new DataTemplate(LoadDataTemplate);
            // The expander is the frame's only content; the caller assigns the order item as
            // binding context, which every relative binding above relies on.
            frame.Content = expander;
            return frame;
        }
    }
}
