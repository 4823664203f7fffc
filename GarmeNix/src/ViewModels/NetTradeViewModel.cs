/*
 * Backs a list of net trade positions taken from a shared data buffer, with a text search and an
 * action sheet for each position. A search stores the text and installs FilterSearch on the page's
 * data source, then recomputes the empty flag. A chosen position opens ShowDetails, which leads to
 * CloseSelected (close every open position of that symbol and side), HedgeNetPos (an order for the
 * buy/sell difference) or delivery handling. NetTradePage must be assigned before a search runs,
 * because ExecuteSearch reads it without a check.
 */
using MvvmHelpers;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using GarmeNix.Responses;
using GarmeNix.Views;
using Acr.UserDialogs;
using Xamarin.Forms;
using MvvmHelpers.Commands;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.ViewModels
{
    public class NetTradeViewModel : BaseViewModel
    {
        /// <summary>
        /// Written by ExecuteSearch and read later by FilterSearch, each time the data source
        /// re-evaluates its filter.
        /// </summary>
        private string searchText;

        public NetTradeView NetTradePage { get; internal set; }

        /// <summary>
        /// Returns the collection instance held by the data buffer, so changes made there show up
        /// in the list.
        /// </summary>
        public ObservableCollection<OpenPosition> NetTrades { get { return VertexAppManager.Instance.DataBuffer.NetTradeBuffer; } }

        private bool _isListEmpty;
        /// <summary>
        /// Set only in the constructor and after a search, so it can fall out of step when the
        /// buffer changes between searches.
        /// </summary>
        public bool IsListEmpty
        {
            get { return _isListEmpty; }
            set { SetProperty(ref _isListEmpty, value); }
        }
        public ICommand ShowDetailsCommand { get; }

        public ICommand SearchCommand { get; }

        public NetTradeViewModel()
        {
            SearchCommand = new MvvmHelpers.Commands.Command(ExecuteSearch);
            ShowDetailsCommand = new MvvmHelpers.Commands.Command<OpenPosition>(async (position) =>
            {
                await ShowDetails(position);
            });

            // Computed once from the unfiltered buffer, before any search has run.
            IsListEmpty = NetTrades.Count == 0;
        }
        void ExecuteSearch(object obj)
        {
            // A null parameter stays null, which FilterSearch treats as no filter; a non-string
            // parameter makes the cast throw.
            searchText = (string)obj;

            // Without a data source, nothing is filtered and IsListEmpty keeps its old value.
            if (NetTradePage.TradeListDataSource != null)
            {
                NetTradePage.TradeListDataSource.Filter = FilterSearch;
                NetTradePage.TradeListDataSource.RefreshFilter();

                // DisplayItems is read after RefreshFilter, so the count covers only the rows that
                // match the filter.
                IsListEmpty = NetTradePage.TradeListDataSource.DisplayItems.Count == 0;
            }
        }
        bool FilterSearch(object obj)
        {
            // A null or empty search shows every row.
            if (string.IsNullOrEmpty(searchText))
                return true;

            // Case-insensitive substring match on the symbol name: "usd" matches "EURUSD" and
            // "USDJPY".
            if ((obj as OpenPosition).SymbolName.IndexOf(searchText, System.StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            return false;
        }

        /// <summary>
        /// Gathers every open position with this symbol and side into parallel comma-separated
        /// lists and sends them in a single CloseSelectedOrders call. Index n of each list
        /// describes the same position.
        /// </summary>
        private void CloseSelected(long symID, int buySell)
        {
            try
            {
                string ssPriceAsk = "";
                string ssPriceBid = "";
                string ssCheckPrice = "";
                string volStr = "";
                string ssIDs = "";
                string ssIDs_1 = "";
                string ssPriceCurrent = "";
                string ssCheckBid = "";
                string ssCheckQuoteTime = "";

                decimal MaxAmt = 0;
                bool AmtOver = false;

                MWSymbol symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer[symID];

                // Iterates over a ToList copy, so changes to the buffer during the loop do not
                // affect the iteration.
                foreach (OpenPosition Position in VertexAppManager.Instance.DataBuffer.PositionsBuffer.ToList<OpenPosition>())
                {
                    if (Position.SymbolId == symID && Position.BuySell == buySell)
                    {
                        // Running total checked against each position's MaxAmountPerDeal. With a
                        // limit of 10 and amounts 4, 5, 3, the totals are 4 and 9, then 12 sets
                        // AmtOver and stops the loop. If the first position alone exceeds the
                        // limit, ssIDs is still empty and the user sees the NoPositions message
                        // instead.
                        MaxAmt += Position.Amount;
                        if (MaxAmt > Position.PosSymbol.MaxAmountPerDeal)
                        {
                            AmtOver = true;
                            break;
                        }
                        // The first match starts each list without a leading comma, and later
                        // matches append ",value" so the lists stay aligned.
                        if (ssIDs == "")
                        {
                            ssIDs = Position.Id.ToString();
                            // Invariant culture keeps the decimal separator as '.', so it cannot
                            // be confused with the comma that separates list entries.
                            volStr = Position.Amount.ToString(CultureInfo.InvariantCulture);
                            ssIDs_1 = Position.SymbolId.ToString();
                            ssPriceCurrent = Position.CurrentPrice.ToString(CultureInfo.InvariantCulture);
                            // A symbol without a reference symbol contributes "1" as both ask and
                            // bid.
                            if (Position.PosSymbol.ReferenceSymbol == null)
                            {
                                ssPriceAsk = "1";
                                ssPriceBid = "1";
                            }
                            else
                            {
                                ssPriceAsk = Position.PosSymbol.ReferenceSymbol.AskWithSpread.ToString(CultureInfo.InvariantCulture);
                                ssPriceBid = Position.PosSymbol.ReferenceSymbol.BidWithSpread.ToString(CultureInfo.InvariantCulture);
                            }
                            ssCheckQuoteTime = Position.PosSymbol.LastQuoteTime;
                        }
                        else
                        {
                            ssIDs = ssIDs + "," + Position.Id.ToString();
                            volStr = volStr + "," + Position.Amount.ToString(CultureInfo.InvariantCulture);
                            ssIDs_1 = ssIDs_1 + "," + Position.SymbolId.ToString();
                            ssPriceCurrent = ssPriceCurrent + "," + Position.CurrentPrice.ToString(CultureInfo.InvariantCulture);
                            if (Position.PosSymbol.ReferenceSymbol == null)
                            {
                                ssCheckPrice = "1";
                                ssCheckBid = "1";
                            }
                            else
                            {
                                ssCheckPrice = Position.PosSymbol.ReferenceSymbol.AskWithSpread.ToString(CultureInfo.InvariantCulture);
                                ssCheckBid = Position.PosSymbol.ReferenceSymbol.BidWithSpread.ToString(CultureInfo.InvariantCulture);
                            }
                            ssPriceAsk = ssPriceAsk + "," + ssCheckPrice;
                            ssPriceBid = ssPriceBid + "," + ssCheckBid;
                            ssCheckQuoteTime = ssCheckQuoteTime + "," + Position.PosSymbol.LastQuoteTime;
                        }
                    }
                }
                // An empty ID list means no matching position was recorded.
                if (ssIDs != "")
                {
                    if (AmtOver)
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true, false);
                        App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                    }
                    else
                    {
                        // Argument order: position IDs, symbol IDs, current prices, asks, amounts,
                        // quote times, an empty string, bids.
                        VertexAppManager.Instance.ClientService.CloseSelectedOrders(ssIDs, ssIDs_1, ssPriceCurrent, ssPriceAsk, volStr, ssCheckQuoteTime, "", ssPriceBid);
                    }
                }
                else
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoPositions"), true, false);
                    App.SaveInJournal(string.Format("No positions for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                }

            }
            catch (Exception ex)
            {
                // Any exception is passed to TrackError and is not rethrown, so the user gets no
                // message.
                VertexAppManager.Instance.TrackError(ex);
            }

        }

        /// <summary>
        /// Finds the opposite-side net position for the same symbol and compares the two amounts.
        /// It offers one order that brings them level, placed on the smaller side. For example, buy
        /// 5 against sell 2 gives a sell of 3.
        /// </summary>
        private void HedgeNetPos(OpenPosition NetTrade)
        {
            int BuySell;

            // Buffer key is "symbolId,oppositeSide": SymbolId 12 with BuySell 1 looks up "12,-1".
            OpenPosition openPosition = VertexAppManager.Instance.DataBuffer.GetNetTradePosition((NetTrade.SymbolId.ToString() + "," + (-1 * NetTrade.BuySell).ToString()));
            decimal ssBuy = 0;
            decimal ssSell = 0;
            decimal diffAmt = 0;

            if (NetTrade != null)
            {
                if (NetTrade.BuySell == 1)
                    ssBuy = NetTrade.Amount;
                else
                    ssSell = NetTrade.Amount;
            }

            if (openPosition != null)
            {
                if (openPosition.BuySell == 1)
                    ssBuy = openPosition.Amount;
                else
                    ssSell = openPosition.Amount;
            }

            BuySell = -1;

            // Equal amounts, including both zero, mean nothing to hedge, so only an alert is
            // shown.
            if (ssBuy > ssSell)
            {
                BuySell = -1;
                diffAmt = ssBuy - ssSell;
            }
            else if (ssBuy < ssSell)
            {
                BuySell = 1;
                diffAmt = ssSell - ssBuy;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.Alert(LocalizationResourceManager.Current.GetValue("AllPositionsHedged"), LocalizationResourceManager.Current.GetValue("Alert"), LocalizationResourceManager.Current.GetValue("OK")));
                return;
            }
            // The confirmation and the order run on the main thread, and HedgeNetPos returns
            // before the user answers.
            Device.BeginInvokeOnMainThread(async () =>
            {
                ConfirmConfig HedgeConfig = new ConfirmConfig().SetMessage(LocalizationResourceManager.Current.GetValue("HedgeRemNetPos") + " [" + LocalizationResourceManager.Current.GetValue("Amount") + ": " + Math.Abs(diffAmt).ToString() + "]").SetCancelText(LocalizationResourceManager.Current.GetValue("Cancel")).SetOkText(LocalizationResourceManager.Current.GetValue("Yes"));
                bool HedgeConfirm = await UserDialogs.Instance.ConfirmAsync(HedgeConfig);
                if (HedgeConfirm)
                {
                    var symbolBuffer = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values;
                    // Finds the symbol by a case-insensitive name match against the net trade's
                    // symbol name.
                    var symID = symbolBuffer.FirstOrDefault(x => x.Name.ToUpper() == NetTrade.SymbolName.ToUpper());
                    // Equity sent with the order: for margin accounts, free margin plus floating
                    // P/L; otherwise balance plus credit minus net profit.
                    decimal openEquity = (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount ?
                                          VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin + VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL :
                                          VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit - VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit);
                    if (BuySell == -1)
                    {
                        // The whole difference must fit in one deal. A difference of 3 against a
                        // limit of 2 is refused with a toast.
                        if (diffAmt > symID.MaxAmountPerDeal)
                        {
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true, false);
                            App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                        }
                        else
                        {
                            // The sell order uses the symbol's bid with spread. The buy branch
                            // below uses the ask with spread.
                            VertexAppManager.Instance.ClientService.newSellOrder(symID.Id, -1, Math.Abs(diffAmt), symID.BidWithSpread, openEquity, VertexAppManager.Instance.DataBuffer.LastTickTime, symID.LastQuoteTime, "", "", "", 0, -1, "", "");
                        }
                    }
                    else
                    {
                        if (diffAmt > symID.MaxAmountPerDeal)
                        {
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true, false);
                            App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                        }
                        else
                        {
                            VertexAppManager.Instance.ClientService.NewBuyOrder(symID.Id, 1, Math.Abs(diffAmt), symID.AskWithSpread, openEquity, VertexAppManager.Instance.DataBuffer.LastTickTime, symID.LastQuoteTime, "", "", "", 0, -1, "", "");
                        }
                    }
                }
            });
        }
        /// <summary>
        /// The action sheet's buttons depend on the server's DisableCloseAll flag and on whether
        /// the position is a buy on a delivery symbol. The reply is matched against the same
        /// localized strings, so the button text and the comparisons must come from the same keys.
        /// Cancel matches none of them and does nothing.
        /// </summary>
        async Task ShowDetails(OpenPosition position)
        {
            string[] buttons;

            if (position.PosSymbol.IsDelivery && position.BuySell == 1)
            {
                if (VertexAppManager.Instance.SelectedServer.DisableCloseAll)
                    buttons = new string[] { LocalizationResourceManager.Current.GetValue("HedgeNetPositions"), LocalizationResourceManager.Current.GetValue("Delivery") };
                else
                    buttons = new string[] { LocalizationResourceManager.Current.GetValue("CloseSelected"), LocalizationResourceManager.Current.GetValue("HedgeNetPositions"), LocalizationResourceManager.Current.GetValue("Delivery") };
            }
            else
            {
                if (VertexAppManager.Instance.SelectedServer.DisableCloseAll)
                    buttons = new string[] { LocalizationResourceManager.Current.GetValue("HedgeNetPositions") };
                else
                    buttons = new string[] { LocalizationResourceManager.Current.GetValue("CloseSelected"), LocalizationResourceManager.Current.GetValue("HedgeNetPositions") };
            }
            // Title is the side, the formatted amount and the symbol name.
            var response = await UserDialogs.Instance.ActionSheetAsync((position.BuySell == 1 ? LocalizationResourceManager.Current.GetValue("BUY") : LocalizationResourceManager.Current.GetValue("SELL")) + " " + position.FormattedAmount + " " + position.SymbolName, LocalizationResourceManager.Current.GetValue("Cancel"), null, null, buttons);

            if (response == LocalizationResourceManager.Current.GetValue("CloseSelected"))
            {
                // With no client service, the choice is ignored before any confirmation is shown.
                if (VertexAppManager.Instance.ClientService == null)
                    return;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    ConfirmConfig ClassicalConfig = new ConfirmConfig().SetMessage((LocalizationResourceManager.Current.GetValue("CloseNetTrade") + (position.BuySell == 1 ? LocalizationResourceManager.Current.GetValue("BUY") : LocalizationResourceManager.Current.GetValue("SELL")) + " " + position.SymbolName)).SetCancelText(LocalizationResourceManager.Current.GetValue("Cancel")).SetOkText(LocalizationResourceManager.Current.GetValue("Yes"));
                    bool ClassicalConfirm = await UserDialogs.Instance.ConfirmAsync(ClassicalConfig);
                    if (ClassicalConfirm)
                    {
                        // Runs only after the user confirms; CloseSelected collects every position
                        // with this symbol and side.
                        CloseSelected(position.SymbolId, position.BuySell);
                    }
                });
            }
            else if (response == LocalizationResourceManager.Current.GetValue("HedgeNetPositions"))
            {
                if (VertexAppManager.Instance.ClientService == null)
                    return;
                HedgeNetPos(position);
            }
            else if(response == LocalizationResourceManager.Current.GetValue("Delivery"))
            {
                // New-style delivery clears isFixing and stores the position in the data buffer
                // before requesting the symbol's delivery items. Otherwise a cart page is pushed
                // without animation.
                if(VertexAppManager.Instance.SelectedServer.isNewDelivery)
                {
                    VertexAppManager.Instance.DataBuffer.isFixing = false;
                    VertexAppManager.Instance.DataBuffer.DeliveryOrder = position;
                    VertexAppManager.Instance.ClientService.GetSymbolDeliveryItems(position.SymbolId);
                }
                else
                    await VertexAppManager.Instance.Navigation.PushAsync(new CartPage(position), false);
            }
        }

        /// <summary>
        /// Empty override: this view model does nothing on the callback.
        /// </summary>
        public override void OnCallBack() {}
    }
}
