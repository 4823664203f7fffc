/*
 * Builds a Xamarin.Forms DataTemplate for TradeView that shows one row as a vertical stack of five
 * labels. Bindings use nameof on OpenPosition members, but they resolve by name against each row's
 * binding context at runtime.
 */
using GarmeNix.Responses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    public partial class TradeView : ContentView
    {
        #region Method

        private DataTemplate CreateOpenPositionTemplate()
        {
            // The factory lambda runs for each row the template creates, so no row shares label
            // instances with another.
            return new DataTemplate(() =>
            {
                var symbolLabel = new Label();
                symbolLabel.SetBinding(Label.TextProperty, nameof(OpenPosition.SymbolName));

                var amountLabel = new Label();
                amountLabel.SetBinding(Label.TextProperty, nameof(OpenPosition.FormattedAmount));

                var openAndCurrentLabel = new Label();
                openAndCurrentLabel.SetBinding(Label.TextProperty, nameof(OpenPosition.FormattedOpenAndCurrent));

                var buySellLabel = new Label();
                buySellLabel.SetBinding(Label.TextProperty, nameof(OpenPosition.BuySellDesc));

                var profitLabel = new Label();
                // This label binds both its colour and its text, so ProfitColor sets the colour in
                // which ProfitLoss is shown.
                profitLabel.SetBinding(Label.TextColorProperty, nameof(OpenPosition.ProfitColor));
                profitLabel.SetBinding(Label.TextProperty, nameof(OpenPosition.ProfitLoss));

                // A StackLayout is vertical by default, so the labels appear top to bottom in the
                // order listed.
                return new StackLayout
                {
                    Children =
                    {
                        symbolLabel,
                        amountLabel,
                        openAndCurrentLabel,
                        buySellLabel,
                        profitLabel
                    }
                };
            });
        }

        #endregion Method
    }
}
