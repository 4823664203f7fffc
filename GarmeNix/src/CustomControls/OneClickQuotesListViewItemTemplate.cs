/*
 * Builds each row of the one-click list in code, with a name line above two price buttons. The
 * buttons reach their actions in different ways. The favourite and sell buttons go to Clicked
 * handlers with the symbol as CommandParameter. The buy button binds its Command to
 * BuyButtonCommand on the list's binding context and passes the whole item. That binding takes the
 * oneClickTradingQuoteList field as it stands when a row is made, so the field must be assigned by
 * then.
 */
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace GarmeNix.CustomControls
{
    public partial class OneClickQuotesListView : ContentView
    {
        /// <summary>
        /// The one-click quote list that InitializeComponent builds.
        /// </summary>
        private SfListView oneClickTradingQuoteList;

        /// <summary>
        /// The advanced one-click row: the symbol's name with its favourite button, and a sell
        /// button at the bid and a buy button at the ask. Each item is a (symbol id, symbol) pair.
        /// </summary>
        private object LoadDataTemplate()
        {
            var nameLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16, VerticalTextAlignment = TextAlignment.Center };
            nameLabel.SetBinding(Label.TextProperty, "Value.Name");
            nameLabel.SetDynamicResource(Label.TextColorProperty, "AdvHorContentTextColor");

            // The outline star is the default; the trigger below shows the filled star while
            // IsFavorite is true and restores the outline when it turns false.
            var favoriteButton = new Button { Text = "\u2606", BackgroundColor = Color.Transparent, WidthRequest = 40 };
            favoriteButton.SetBinding(Button.CommandParameterProperty, "Value");
            favoriteButton.Triggers.Add(new DataTrigger(typeof(Button))
            {
                Binding = new Binding("Value.IsFavorite"),
                Value = true,
                Setters = { new Setter { Property = Button.TextProperty, Value = "\u2605" } }
            });
            // No Command is bound here, so a click goes only to Button_Clicked, which can read the
            // symbol from CommandParameter.
            favoriteButton.Clicked += Button_Clicked;

            var sellButton = new Button { FontSize = 18 };
            sellButton.SetBinding(Button.TextProperty, "Value.FormattedBidWithSpread");
            sellButton.SetBinding(Button.CommandParameterProperty, "Value");
            sellButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "ShortCurruncyColor");
            // Like the favourite button, sell goes through a Clicked handler, not a bound command.
            sellButton.Clicked += sellButton_Clicked;

            var buyButton = new Button { FontSize = 18 };
            buyButton.SetBinding(Button.TextProperty, "Value.FormattedAskWithSpread");
            // A row's binding context is its item, so the command is taken from the list control's
            // BindingContext through an explicit source.
            buyButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.BuyButtonCommand", source: oneClickTradingQuoteList));
            // "." passes the whole item, not only its Value as the sell and favourite buttons do,
            // so the command receives the pair.
            buyButton.SetBinding(Button.CommandParameterProperty, ".");
            buyButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "LongCurruncyColor");

            // The Auto top row fits the name line; the star row gives the two price buttons the
            // remaining height, half the width each.
            var grid = new Grid
            {
                Padding = new Thickness(10),
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Star } }
            };
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "AdvHorContentBgColor");
            // The span form (left 0, right 2, top 0, bottom 1) lays the name line across both
            // columns of the top row.
            grid.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { favoriteButton, nameLabel } }, 0, 2, 0, 1);
            grid.Children.Add(sellButton, 0, 1);
            grid.Children.Add(buyButton, 1, 1);
            return grid;
        }
    }
}
