/*
 * Builds the panel in code as one row of three equal columns: sell button, amount entry with its
 * error label, and buy button. Every text, command and flag is bound by path to the inherited
 * binding context, and the colours are dynamic resources, so they follow theme changes.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.CustomControls
{
    /// <summary>
    /// The chart-trading panel shown under the chart: a sell button, the amount to trade and a
    /// buy button. It takes the chart page's WebChartViewModel as its binding context.
    /// </summary>
    public class ChartTradingCells : ContentView
    {
        public ChartTradingCells()
        {
            var sellButton = new Button();
            // ProvideValue yields a binding rather than a fixed string, so the button text is read
            // again when the language changes.
            sellButton.SetBinding(Button.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "SELL" }).ProvideValue(null));
            sellButton.SetBinding(Button.CommandProperty, "SellCommand");
            // A dynamic resource is looked up by key and updates when that resource is replaced.
            // The key is spelled as the resources spell it.
            sellButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "ShortCurruncyColor");

            var amountEntry = new Entry { Keyboard = Keyboard.Numeric, HorizontalTextAlignment = TextAlignment.Center };
            // Entry.Text binds two-way by default, so what the user types is written back to
            // Amount.
            amountEntry.SetBinding(Entry.TextProperty, "Amount");
            amountEntry.SetBinding(Entry.PlaceholderProperty, "AmountHelperText");
            amountEntry.SetDynamicResource(Entry.TextColorProperty, "PageTitleColor");

            var errorLabel = new Label { FontSize = 12, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Red };
            errorLabel.SetBinding(Label.TextProperty, "AmountError");
            // The error line takes space only while HasAmountError is true.
            errorLabel.SetBinding(IsVisibleProperty, "HasAmountError");

            var buyButton = new Button();
            buyButton.SetBinding(Button.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "BUY" }).ProvideValue(null));
            buyButton.SetBinding(Button.CommandProperty, "BuyCommand");
            buyButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "LongCurruncyColor");

            // Three star columns each get a third of the width left after the 10-unit side
            // padding.
            var grid = new Grid
            {
                Padding = new Thickness(10, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            grid.Children.Add(sellButton, 0, 0);
            // The error label sits directly under the entry with no spacing, in the middle column.
            grid.Children.Add(new StackLayout { Spacing = 0, Children = { amountEntry, errorLabel } }, 1, 0);
            grid.Children.Add(buyButton, 2, 0);
            Content = grid;
        }
    }
}
