/*
 * Builds, in code, the row layout that shows one account history entry inside the HistoryView
 * content view. HistoryItemTemplate returns a DataTemplate whose factory creates a fresh set of
 * labels each time it runs. Every label binds by property name to the AccountHistory item that
 * serves as the row's binding context. The class also holds an IsLoading flag whose setter goes
 * through SetProperty.
 */
using Syncfusion.SfChart.XForms;
using Syncfusion.XForms.ComboBox;
using System;
using GarmeNix.Responses;
using GarmeNix.Services;
using GarmeNix.Utils.Session;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryView : ContentView
    {
        #region NotifyProperty
        private bool isLoading;
        public bool IsLoading
        {
            get => isLoading;
            // The backing field is passed by reference so SetProperty can assign it in place.
            set => SetProperty(ref isLoading, value);
        }
        #endregion

        private AccountHistoryOrders accountHistoryOrdersList = null;

        /// <summary>
        /// Three horizontal rows are stacked vertically: symbol and date first, then type with
        /// profit or loss, then prices with amount.
        /// </summary>
        private DataTemplate HistoryItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var symbolLabel = new Label { FontAttributes = FontAttributes.Bold };
                // nameof ties the binding path to the property, so renaming it in AccountHistory
                // updates the path instead of silently breaking the binding.
                symbolLabel.SetBinding(Label.TextProperty, nameof(AccountHistory.SymbolName));

                var dateTimeLabel = new Label();
                dateTimeLabel.SetBinding(Label.TextProperty, nameof(AccountHistory.DateTime));

                var typeLabel = new Label();
                typeLabel.SetBinding(Label.TextProperty, nameof(AccountHistory.FormattedType));

                var profitLossLabel = new Label();
                // When HasPL is false, both profit labels are hidden and the middle row shows only
                // the type.
                profitLossLabel.SetBinding(IsVisibleProperty, nameof(AccountHistory.HasPL));
                profitLossLabel.SetBinding(Label.TextProperty, nameof(AccountHistory.FormattedProfitLoss));

                // EndAndExpand takes the row's spare width and pushes this value to its right
                // edge; amountLabel does the same in the last row.
                var profitLossValueLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
                profitLossValueLabel.SetBinding(IsVisibleProperty, nameof(AccountHistory.HasPL));
                profitLossValueLabel.SetBinding(Label.TextProperty, nameof(AccountHistory.FormattedProfitLoss));
                profitLossValueLabel.SetBinding(Label.TextColorProperty, nameof(AccountHistory.ProfitColor));

                var pricesLabel = new Label();
                pricesLabel.SetBinding(Label.TextProperty, nameof(AccountHistory.OpenAndClosePrice));

                var amountLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
                amountLabel.SetBinding(Label.TextProperty, nameof(AccountHistory.FormattedAmount));

                return new StackLayout
                {
                    Padding = new Thickness(10, 5),
                    Children =
                    {
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { symbolLabel, dateTimeLabel }
                        },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { typeLabel, profitLossLabel, profitLossValueLabel }
                        },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { pricesLabel, amountLabel }
                        }
                    }
                };
            });
        }
    }
}
