/*
 * Builds each row of the advanced quote list in code. The row has a favourite image button in an
 * Auto column, then the name, bid and ask in three equal star columns. CreatePriceColumn is called
 * once for the bid and once for the ask. Each call stacks a tick-coloured price over a translated
 * caption and the day's low or high. The favourite button's command comes from the list control
 * reached through root. That means root, and its quoteList, must be set before LoadDataTemplate
 * runs.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.CustomControls
{
    public partial class SimpleListViewAdvanceMode : ContentView
    {
        /// <summary>
        /// The advanced quote row, the item template beside HeaderLoader: a favourite
        /// button, the symbol's name, and its bid and ask prices in their tick colours with the
        /// day's low and high beneath them. Each item is a (symbol id, symbol) pair.
        /// </summary>
        private sealed class ItemLoader
        {
            internal object[] parentValues;
            /// <summary>
            /// The owning control; its quoteList is the binding source for the favourite command.
            /// </summary>
            internal SimpleListViewAdvanceMode root;

            internal object LoadDataTemplate()
            {
                var favoriteButton = new ImageButton { BackgroundColor = Color.Transparent, WidthRequest = 20, HeightRequest = 20, VerticalOptions = LayoutOptions.Center };
                // The row's own context is the item, so the command is taken from the list's
                // BindingContext through an explicit source.
                favoriteButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.FavoriteButtonCommand", source: root.quoteList));
                // "." passes the whole item as the parameter.
                favoriteButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                // The default image; the trigger swaps it while IsFavorite is true and restores it
                // when IsFavorite turns false.
                favoriteButton.Source = "ic_star_transparant";
                favoriteButton.Triggers.Add(new DataTrigger(typeof(ImageButton))
                {
                    Binding = new Binding("Value.IsFavorite"),
                    Value = true,
                    Setters = { new Setter { Property = ImageButton.SourceProperty, Value = (ImageSource)"ic_start" } }
                });

                var nameLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = 15, VerticalTextAlignment = TextAlignment.Center };
                nameLabel.SetBinding(Label.TextProperty, "Value.Name");
                nameLabel.SetDynamicResource(Label.TextColorProperty, "AdvHorContentTextColor");

                // Sizing example for a 360-wide row: padding takes 10+15=25, the button 20, and
                // three 5-unit gaps 15. That leaves 300, so each star column gets 100.
                var grid = new Grid
                {
                    Padding = new Thickness(10, 10, 15, 10),
                    ColumnSpacing = 5,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "AdvHorContentBgColor");
                grid.Children.Add(favoriteButton, 0, 0);
                grid.Children.Add(nameLabel, 1, 0);
                // The bid column pairs with the low caption and TextLow; the ask column pairs with
                // the high caption and TextHigh.
                grid.Children.Add(CreatePriceColumn("Value.FormattedBidWithSpread", "Value.BidColor", "Low1", "Value.TextLow"), 2, 0);
                grid.Children.Add(CreatePriceColumn("Value.FormattedAskWithSpread", "Value.AskColor", "High1", "Value.TextHigh"), 3, 0);
                return grid;
            }

            /// <summary>
            /// One price: the price in its tick colour over a caption and a range value.
            /// </summary>
            private static View CreatePriceColumn(string pricePath, string colorPath, string captionKey, string rangePath)
            {
                var priceLabel = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
                priceLabel.SetBinding(Label.TextProperty, pricePath);
                // The colour is bound as well as the text, so the label follows the symbol's tick
                // colour as it changes.
                priceLabel.SetBinding(Label.TextColorProperty, colorPath);

                var caption = new Span();
                // A translate binding, so the caption follows the current language.
                caption.SetBinding(Span.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = captionKey }).ProvideValue(null));
                var range = new Span();
                range.SetBinding(Span.TextProperty, rangePath);
                // The caption and range value are two spans of one label and run together; nothing
                // is placed between them here.
                var rangeLabel = new Label { FontSize = 11, HorizontalTextAlignment = TextAlignment.Center, FormattedText = new FormattedString { Spans = { caption, range } } };
                rangeLabel.SetDynamicResource(Label.TextColorProperty, "AdvHorContentTextColor");

                return new StackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center, Children = { priceLabel, rangeLabel } };
            }
        }
    }
}
