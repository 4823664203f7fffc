/*
 * Turns the server's reply to a close-position request into messages and state updates. DoAction
 * splits the comma lists in parameters 0, 1, 2, 5, 6, 7 and 9. For each result code it finds the
 * open position by the ticket at the same index, shows a localized toast and writes a journal
 * entry. Error codes mostly clear the position's checked flag. A positive code with reason "2"
 * builds a pending close order and adds it to the pending orders buffer on the main thread. After
 * the loop, the trade view's busy indicator is turned off when parameter 5 equals the ticket list
 * it sent.
 */
using System;
using System.Collections.Generic;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Globalization;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// Reports the outcome of each close request. On most errors it unchecks the position, and for
    /// reason "2" it adds a pending close order.
    /// </summary>
    class HandleClosePositionRefliction : ServerResult
    {
        /// <summary>
        /// Returns null rather than a task, so awaiting it would throw; only DoAction does work.
        /// </summary>
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            // All arrays are indexed by the same i, so each comma-separated parameter must list
            // positions in the same order and with at least as many entries as the results.
            string[] resultArray = ProcessParameters[0].Split(',');
            // Reasons are kept as strings and are only checked in the positive-result branch.
            string[] resultReasonArray = ProcessParameters[1].Split(',');
            string[] openingTimeArray = ProcessParameters[5].Split(',');
            // Amounts are parsed only when a pending order is built.
            string[] AmountArray = ProcessParameters[6].Split(',');
            string[] BuySellArray = ProcessParameters[7].Split(',');
            string[] OpenPriceArray = ProcessParameters[2].Split(',');
            string[] symbolArray = ProcessParameters[9].Split(',');
            int i = 0;
            string reason;
            // Reassigned on every pass. It is null when the ticket has no open position, and each
            // use below checks for that.
            OpenPosition openOrderTicket;
            foreach (string resultacc in resultArray)
            {
                // A non-numeric or empty entry throws here. That ends DoAction before the busy
                // indicator check after the loop, so the indicator is left on.
                long resultString = long.Parse(resultacc);
                reason = resultReasonArray[i];
                // Parameter 5 holds the position tickets. They are used to look up the open
                // position and are shown as "#" ticket numbers.
                openOrderTicket = VertexAppManager.Instance.DataBuffer.GetOpenPosition(openingTimeArray[i]);
                // Each error case below shows its toast and journals the reason. When the position
                // was found, it then clears the position's isChecked flag.
                switch (resultString)
                {
                    // Only the messages and the checked flag are handled for -51; nothing here
                    // closes the connection.
                    case -51:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("BadConnection"), true);
                        App.SaveInJournal($"Disconnected due to bad connection for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        if (openOrderTicket != null)
                            openOrderTicket.isChecked = false;
                        break;
                    case -50:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("MarketConditionViolated"), true);
                        App.SaveInJournal($"Cannot place order, market Condition Violated for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        if (openOrderTicket != null)
                            openOrderTicket.isChecked = false;
                        break;
                    case -13:// freezed
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("FreezedPosition"), true);
                        App.SaveInJournal($"Position is freezed, cannot close or manage it for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        if (openOrderTicket != null)
                            openOrderTicket.isChecked = false;
                        break;
                    case -12:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("PositionHasPending"), true);
                        App.SaveInJournal($"Position has pending for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        if (openOrderTicket != null)
                            openOrderTicket.isChecked = false;
                        break;
                    // Result 0 is matched here, so it never reaches the default branch.
                    case 0:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                        App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        if (openOrderTicket != null)
                            openOrderTicket.isChecked = false;
                        break;
                    case -11:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("IsPended"), true);
                        App.SaveInJournal($"Position pended for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        if (openOrderTicket != null)
                            openOrderTicket.isChecked = false;
                        break;
                    // -10 leaves the checked state as it is; every other error clears it.
                    case -10:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("PositionIsClosed"), true);
                        App.SaveInJournal($"Position is closed for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        break;
                    // -2 and -1 clear the checked flag the same way, and only their messages
                    // differ.
                    case -2:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoEnoughMoney"), true);
                        App.SaveInJournal($"Cannot place order, Not enough money for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");

                        if (openOrderTicket != null)
                            openOrderTicket.isChecked = false;
                        break;

                    case -1:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsDeleted"), true);
                        App.SaveInJournal($"Account is deleted for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");

                        if (openOrderTicket != null)
                            openOrderTicket.isChecked = false;
                        break;
                    // -5 is the last listed code; any code not listed falls through to default.
                    case -5:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("TradingClosed"), true);
                        App.SaveInJournal($"Trading closed for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        if (openOrderTicket != null)
                            openOrderTicket.isChecked = false;
                        break;
                    // Example: result 12345 with reason "2" adds pending order 12345. The same
                    // result with reason "1" only reports the position as closed. A result of -7
                    // shows nothing and leaves the checked flag as it is.
                    default:
                        // Zero and unlisted negative codes do nothing.
                        if (resultString > 0)
                        {
                            // Reason "2" means the close became a pending order whose id is the
                            // result. Any other reason is reported as a finished close.
                            if (reason == "2")
                            {
                                // The ticket shown and journaled is the same parameter-5 value
                                // used for the lookup.
                                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClosingTicketReq") + " #" + openingTimeArray[i], false);
                                App.SaveInJournal($"Request closing ticket: #{openingTimeArray[i]} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                                if (openOrderTicket != null)
                                    openOrderTicket.isChecked = false;
                                // The order is built from the values at index i: the symbol id
                                // from parameter 9, the amount from 6 and the side from 7.
                                var order = new PendingOrder();
                                // The pending order's id is the positive result code itself.
                                order.Id = resultString;
                                order.Symbol = long.Parse(symbolArray[i]);
                                // The order's Time field takes parameter 2, the array named
                                // OpenPriceArray.
                                order.Time = OpenPriceArray[i];
                                // Amount is parsed with the current culture and
                                // NumberStyles.Float, so exponent form is accepted: "1E3" gives
                                // 1000.
                                order.Amount = decimal.Parse(AmountArray[i], NumberStyles.Float);
                                order.BuySell = long.Parse(BuySellArray[i]);
                                // Marked as a close order priced at market, so both open price
                                // texts read "Market".
                                order.TransType = "Close";
                                order.FormattedOpenPrice = "Market";
                                order.FormattedCurrentAndOpenPrice = "Market";
                                // BuySell 1 is priced at the bid, and any other value at the ask.
                                if (order.BuySell == 1)
                                {
                                    // The price comes from the symbol's spread-adjusted bid or ask
                                    // when the reply is handled, not from the server message.
                                    order.CurrentPrice = order.OrderSymbol.BidWithSpread;
                                    order.FormattedCurrrentPrice = order.OrderSymbol.FormattedBidWithSpread;
                                }
                                else
                                {
                                    order.CurrentPrice = order.OrderSymbol.AskWithSpread;
                                    order.FormattedCurrrentPrice = order.OrderSymbol.FormattedAskWithSpread;
                                }
                                // The buffer is added to on the main thread, likely because the UI
                                // is bound to it.
                                Device.BeginInvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Add(order));



                            }
                            else
                            {
                                // A finished close is only reported; the checked flag is not
                                // changed in this branch.
                                App.ToastMSG(LocalizationResourceManager.Current.GetValue("Position") + " #" + openingTimeArray[i] + LocalizationResourceManager.Current.GetValue("HasClosed"), false);
                                App.SaveInJournal($"Position #{openingTimeArray[i]} has been closed for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            }
                        }
                        break;
                }

                // i advances after every case, so all arrays stay on the same position.
                i++;
            }
            // The busy indicator is cleared only when the whole ticket list matches the one the
            // trade view sent.
            if (ProcessParameters[5] == VertexAppManager.Instance.TradeViewModel.TicketIDs)
            {
                // When the lists differ, the indicator is left as it is.
                VertexAppManager.Instance.TradeViewModel.BusyIndicatorVisible = false;
            }
        }

        
    }
}
