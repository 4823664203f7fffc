/*
 * Handles taps on trade rows. Each command takes an open position or a pending order. When the
 * page popup is a TradingViewPopup, the command fills in that popup's labels, then shows the
 * matching popup through the page's navigation proxy. Before its popup appears, an open position
 * is also passed to the connection's position helper, and the chart command hands positions to the
 * chart page entity. Two bindable properties expose spacing and record-type settings to XAML.
 * RefreshTradeViews rebinds the open positions list from the shared global collection.
 */
using FFImageLoading;
using System;
using System.Collections.Generic;
using System.Linq;
using GarmeNix.Helpers;
using GarmeNix.Models;
using GarmeNix.Responses;
using GarmeNix.Services;
using GarmeNix.Statics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TradeView : ContentView
    {
        #region Commands

        #region OpenChartCommand

        /// <summary>
        /// A new Command is built each time this property is read, and a null parameter from the
        /// binding ends the tap without any effect.
        /// </summary>
        public Command<OpenPositionGetResponse> OpenChartCommand => new Command<OpenPositionGetResponse>(openPosition =>
        {
            // Only open open positions 
            if (openPosition == null)
                return;

            // The inner OpenPosition, not the response wrapper, is what gets added to the chart
            // page entity.
            GlobalSetting.Instance.ChartsPageEntity.AddLocalPosition(openPosition.OpenPosition);
        });

        #endregion OpenChartCommand

        #region OpenEditOpenPositionCommand

        /// <summary>
        /// Open Edit open position page
        /// </summary>
        public Command<OpenPositionGetResponse> OpenEditOpenPositionCommand => new Command<OpenPositionGetResponse>(openPosition => TradeViewItem_Tapped(openPosition));
        #endregion

        #region OpenEditCommand

        /// <summary>
        /// Declared async void, so the command that calls it cannot await it or see an exception
        /// thrown by the popup call.
        /// </summary>
        private async void TradeViewItem_Tapped(OpenPositionGetResponse openPosition)
        {

            // A null position skips everything below, including the helper update and the popup.
            if (openPosition != null)
            {
                if (this.GetPagePopup() is TradingViewPopup tradingViewPopup)
                {
                    // New text attribution
                    var oPosition = openPosition.OpenPosition;

                    // The label reads, for example, "Sell: 2 Lots". Below, profit is shown with
                    // two decimals after the account currency symbol, and a profit of exactly 0
                    // still gets the green background.
                    tradingViewPopup.LabelText = $"{(oPosition.IsBuy ? "Buy" : "Sell")}: {oPosition.Lots} Lots";

                    // Profit text attribution
                    var currencySymbol = StaticHelper.GetCurrencySymbol(SettingsService.GeneralSetting.UserAccountCurrency);

                    // Profit label
                    tradingViewPopup.ProfitLabel.Text = $"Profit: {currencySymbol}{oPosition.Profit:n2}";

                    // Profit text color attribution
                    tradingViewPopup.ProfitLabel.BackgroundColor = oPosition.Profit >= 0 ? VertexColor.VertexGreenColor.ToFormsColor() : VertexColor.VertexRedColor.ToFormsColor();
                }

                // This runs whether or not the page popup was a TradingViewPopup, so the helper
                // receives the tapped position before any popup is shown.
                App.VFXConnection.PcHelper.UpdateOpenPosition(openPosition.OpenPosition);

                // Shows the shared popup instance held in GlobalSetting, and passes no view model,
                // unlike the pending-order path.
                await this.GetPagePopup().NavigationProxy.ShowPopupAsync(GlobalSetting.Instance.TradingViewPopup);
            }
        }

        #endregion OpenEditCommand

        #region OpenUpdatePendingOrderPopUpCommand

        /// <summary>
        /// Unlike the open-position path, nothing here is sent to charts or to the connection
        /// helper; the order only reaches the popup inside a TradeViewModel.
        /// </summary>
        public Command<PendingOrder> OpenUpdatePendingOrderPopUpCommand => new Command<PendingOrder>(async pendingOrder =>
        {
            if (pendingOrder == null) return;

            // If the page popup is not a TradingViewPopup, the label is left unchanged, but the
            // popup is still shown.
            if (this.GetPagePopup() is TradingViewPopup tradingViewPopup)
                // New text attribution
                tradingViewPopup.LabelText = $"{pendingOrder.LocalizedConditionalOrderType} {pendingOrder.Lots} Lots";

            // A new view model is created on every tap, so each opening of the popup starts from
            // that order's current values.
            var viewModel = new TradeViewModel(pendingOrder);

            await this.GetPagePopup().NavigationProxy.ShowPopupAsync(GlobalSetting.Instance.UpdatePendingOrderPopup, viewModel);
        });

        #endregion OpenUpdatePendingOrderPopUpCommand

        #endregion Commands

        #region ExtraSpaceOnTop Property

        /// <summary>
        /// Gets or sets the ExtraSpaceOnTop
        /// </summary>
        public static readonly BindableProperty ExtraSpaceOnTopProperty =
            BindableProperty.Create(nameof(ExtraSpaceOnTop), typeof(bool), typeof(TradeView), false);

        /// <summary>
        /// Gets or sets the ExtraSpaceOnTop
        /// </summary>
        public bool ExtraSpaceOnTop
        {
            // The value defaults to false until XAML or code sets it.
            get { return (bool)GetValue(ExtraSpaceOnTopProperty); }
            set { SetValue(ExtraSpaceOnTopProperty, value); }
        }

        #endregion ExtraSpaceOnTop Property

        #region TradeRecordTypes Property

        /// <summary>
        /// Gets or sets the TradeRecordTypes
        /// </summary>
        public static readonly BindableProperty TradeRecordTypesProperty =
            BindableProperty.Create(nameof(TradeRecordTypes), typeof(List<TradeRecordType>), typeof(TradeView), new List<TradeRecordType>());

        /// <summary>
        /// Gets or sets the TradeRecordTypes
        /// </summary>
        public List<TradeRecordType> TradeRecordTypes
        {
            // The default is an empty list, created once when the property is registered.
            get { return (List<TradeRecordType>)GetValue(TradeRecordTypesProperty); }
            set { SetValue(TradeRecordTypesProperty, value); }
        }

        #endregion TradeRecordTypes Property

        #region RefreshTradeViews Method
        /// <summary>
        /// Update the position view from a trade call
        /// </summary>
        public void RefreshTradeViews()
        {
            // ToList takes a snapshot, so the list view binds to a separate list whose items are
            // the same position objects as the global collection.
            var openPosition = GlobalSetting.Instance.OpenPositions.ToList();

            openPosition.ForEach(x => x.OpenPosition.Updated = true);

            // Clearing ItemsSource first makes the list view drop its current items before it
            // binds the new snapshot.
            OpenPositionsList.ItemsSource = null;
            OpenPositionsList.ItemsSource = openPosition;
        }
        #endregion
    }
}
