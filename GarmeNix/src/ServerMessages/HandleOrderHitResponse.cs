/*
 * Handles one server message about a single order. It splits the message on the "R,@" separator
 * into sixteen positional fields, then branches on the order status field. Most branches show a
 * localized toast and write an English journal line with the user name and account id. They then
 * queue main-thread work that removes the order from the shared DataBuffer and refreshes the trade
 * page's order list. The requote statuses instead ask the user to accept or reject the new price
 * in a dialog cancelled after the configured requote timer. The close statuses may also send an
 * opposite market order for a tracked inverse position.
 */
using System;
using GarmeNix.Responses;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Helpers;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
namespace GarmeNix.ServerMessages
{
class HandleOrderHitResponse : ServerResult
{
    /// <summary>
    /// Calls DoActionAsync without awaiting it, so this returns once that method finishes or
    /// reaches its first await. Only the requote branch awaits. The returned task is discarded.
    /// </summary>
    public void DoAction(List<string> ProcessParameters)
    {
         DoActionAsync(ProcessParameters);
    }

    /// <summary>
    /// Status codes not listed in any branch below fall through without any toast, journal entry or
    /// buffer change.
    /// </summary>
    public async System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
    {
        // This source is only given a deadline in the requote branch. The catch block reads it to
        // tell a timed-out requote dialog apart from any other error.
        CancellationTokenSource cts = new CancellationTokenSource();

        CancellationToken token = cts.Token;

        // Uses StringSplitOptions.None so empty fields are kept and every value stays at its fixed
        // position. The message needs at least sixteen fields, because index 15 is read. These
        // reads sit before the try block, so its handler never sees a short message.
        string[] Parameters = ProcessParameters[0].Split(new string[] { "R,@" }, StringSplitOptions.None);
        string RequstType = Parameters[0];
        string AccountId = Parameters[1];
        string StatusID = Parameters[2];
        string orderID = Parameters[3];
        string orderStatus = Parameters[4];
        string OrIoId = Parameters[5];
        string OrCpIoId = Parameters[6];
        string CloseQty = Parameters[7];

        // The old and new buy and sell prices are read only by the requote branch.
        string newBuy = Parameters[8];
        string NewSell = Parameters[9];

        // Amount is read only by the first branch, to detect a partly filled order.
        string Amount = Parameters[10];
        string Spread = Parameters[11];

        string OldBuy = Parameters[12];
        string OldSell = Parameters[13];
        string BuySell = Parameters[14];
        string MergStat = Parameters[15];
        try
        {
                // Unlike most other branches, the toast and journal here sit inside the
                // main-thread callback and after the null check. An order that is no longer in the
                // buffer produces no message at all.
                if (orderStatus == "20" || orderStatus == "120" || orderStatus == "22")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PendingOrder Order = VertexAppManager.Instance.DataBuffer.GetOrder(orderID);
                        
                        if (Order != null)
                        {
                            // Parsed with NumberStyles.Float and the invariant culture, so the
                            // server's dot decimal separator is read the same on every device.
                            decimal rorderAmumt = decimal.Parse(Amount, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                            // A nonzero amount below the order's amount is reported as a partial
                            // execution capped by the holding maximum. For example, an order of 10
                            // with Amount "6" gives the capped message showing 6. An Amount of 0,
                            // 10 or 15 gives the plain accepted message.
                            if (Order.Amount > rorderAmumt && rorderAmumt != 0)
                            {
                                App.ToastMSG(LocalizationResourceManager.Current.GetValue("HoldigMaxEquity") + "," + LocalizationResourceManager.Current.GetValue("Order") +
                                                   string.Format(" #{0} [{1} {2} {3}]", orderID, Order.BuySellDesc, rorderAmumt, Order.OrderSymbol.AmountUnitDescription)
                                                   + LocalizationResourceManager.Current.GetValue("Excuted"));
                                App.SaveInJournal(string.Format("Holding Max quantity reached, Order #{0} [{1} {2} {3}] excuted for {4}: {5}", orderID, Order.BuySellDesc,
                                             rorderAmumt, Order.OrderSymbol.AmountUnitDescription, VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                                             VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                            }
                            else
                            {
                                App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + orderID + " "
                                  + LocalizationResourceManager.Current.GetValue("HasAccepted"));
                                App.SaveInJournal(string.Format("Order #{0} has accepted for {1}: {2}", orderID, VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                                            VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                            }

                            // The order is removed only after the message is built, because the
                            // message reads BuySellDesc and OrderSymbol from the order.
                            VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Remove(Order);
                            // TradePage can be null when that page has not been created. The
                            // buffer is then updated without refreshing any list.
                            if (VertexAppManager.Instance.TradePage != null)
                            {
                                VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh();
                            }
                        }

                    });
                }
                else if (orderStatus == "-2")
                {
                            // Here the toast and journal run on the calling thread before the
                            // removal is queued. They appear even if the order is not found in the
                            // buffer.
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + orderID + " "
                                     + LocalizationResourceManager.Current.GetValue("CanceledDueToNoMoney"));
                            App.SaveInJournal(string.Format("Order #{0} has been canceled due to no enough money for {1}: {2}", orderID,
                               VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                               VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                PendingOrder Order = VertexAppManager.Instance.DataBuffer.GetOrder(orderID);

                                if (Order != null)
                                {
                                    VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Remove(Order);
                                    if (VertexAppManager.Instance.TradePage != null)
                                    {
                                        VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh();
                                    }
                                }
                            });
                }
                else if (orderStatus == "19" || orderStatus == "119")
                {
                                 // This is the close branch, and it can place a new order as well
                                 // as remove the pending one.
                                 App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + orderID + " "
                                 + LocalizationResourceManager.Current.GetValue("Close"));
                        App.SaveInJournal(string.Format("Order #{0} closed for {1}: {2}", orderID, VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                                                VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                PendingOrder Order = VertexAppManager.Instance.DataBuffer.GetOrder(orderID);
                                if (Order != null)
                                {
                                    // GetInversePosition looks up the position id in OrCpIoId. A
                                    // result of 0 means no inverse position is tracked, so no
                                    // opposite order is sent.
                                    long ioid = VertexAppManager.Instance.DataBuffer.GetInversePosition(OrCpIoId);
                                    if (ioid != 0)
                                    {
                                        decimal UsedForCheck;
                                        // Picks the funds figure passed with the new order. Margin
                                        // accounts use FreeMargin. Other accounts use Balance +
                                        // Credit − NetProfit, for example 1000 + 200 − 50 = 1150.
                                        if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
                                        {
                                            UsedForCheck = VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin;
                                        }
                                        else
                                        {
                                            UsedForCheck = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit - VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit;
                                        }

                                        // A selling order is answered with a buy (side 1) at
                                        // AskWithSpread. A buying order is answered with a sell
                                        // (side −1) at BidWithSpread. Both use the order's own
                                        // amount and note. The inverse entry is removed only when
                                        // one of these orders is sent. If BuySell matches neither
                                        // type, the entry stays.
                                        if (Order.BuySell == (long)BSType.Selling)
                                        {
                                            VertexAppManager.Instance.ClientService.NewBuyOrder(Order.OrderSymbol.Id, 1,
                                                           (decimal)Order.Amount, Order.OrderSymbol.AskWithSpread,
                                                           UsedForCheck, VertexAppManager.Instance.DataBuffer.LastTickTime, Order.OrderSymbol.LastQuoteTime, "", Order.Note, "", 0, -1, "", "");
                                            VertexAppManager.Instance.DataBuffer.InversePositions.Remove(ioid);

                                        }
                                        if (Order.BuySell == (long)BSType.Buying)
                                        {
                                            VertexAppManager.Instance.ClientService.newSellOrder(Order.OrderSymbol.Id, -1,
                                                          (decimal)Order.Amount, Order.OrderSymbol.BidWithSpread,
                                                          UsedForCheck, VertexAppManager.Instance.DataBuffer.LastTickTime, Order.OrderSymbol.LastQuoteTime, "", Order.Note, "", 0, -1, "", "");
                                            VertexAppManager.Instance.DataBuffer.InversePositions.Remove(ioid);
                                        }
                                    }

                                    // The pending order is removed whether or not an inverse order
                                    // was sent.
                                    VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Remove(Order);
                                    if (VertexAppManager.Instance.TradePage != null)
                                    {
                                        VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh();
                                    }

                                }
                            });
                }
                else if (orderStatus == "5" || orderStatus == "15")
                {
                                 // The executed branch. If the order belongs to an open position,
                                 // it is also detached from that position's stop-loss and
                                 // take-profit.
                                 App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + "  #" + orderID + " "
                                 + LocalizationResourceManager.Current.GetValue("HasExecuted"));
                            App.SaveInJournal(string.Format("Order  #{0} has been executed for {1}: {2}", orderID, VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                                                VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // An empty OrIoId means the order is not tied to an open position,
                                // so only the pending-order removal below runs.
                                if (OrIoId != "")
                                {
                                    OpenPosition openPos = new OpenPosition();
                                    openPos = VertexAppManager.Instance.DataBuffer.GetOpenPosition(OrIoId);
                                    if (openPos != null)
                                    {
                                        openPos.RemoveSLTPOrder(VertexAppManager.Instance.DataBuffer.GetOrder(orderID));
                                    }
                                }
                                PendingOrder Order = VertexAppManager.Instance.DataBuffer.GetOrder(orderID);
                                if (Order != null)
                                {
                                    VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Remove(Order);
                                    if (VertexAppManager.Instance.TradePage != null)
                                    {
                                        VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh();
                                    }
                                }
                            });
                }
                else if (orderStatus == "30" || orderStatus == "31" || orderStatus == "32" || orderStatus == "33")
                {
                    // Requote branch. Unlike the others, it waits for the user before anything is
                    // sent to the server.
                    string oldpr = "";
                    string newpr = "";
                    string status = "";
                    // "1" selects the buy prices and "-1" the sell prices. Any other value leaves
                    // both empty, so the dialog text reads "From  To " with no prices.
                    if (BuySell == "1")
                    {
                        oldpr = OldBuy;
                        newpr = newBuy;
                    }
                    else if (BuySell == "-1")
                    {
                        oldpr = OldSell;
                        newpr = NewSell;
                    }
                    // For example, OldBuy "1.2000" and newBuy "1.2005" give the localized form of
                    // "From 1.2000 To 1.2005".
                    status = LocalizationResourceManager.Current.GetValue("From") + " " + oldpr + " " + LocalizationResourceManager.Current.GetValue("To2") + " " + newpr;

                    // RequoteTimer is in seconds, so 10 gives a 10000 ms deadline. The countdown
                    // starts here, before the dialog appears.
                    cts.CancelAfter((VertexAppManager.Instance.DataBuffer.GlobalsBuffer.RequoteTimer) * 1000);

                    // The method stays suspended here until the user answers or the token fires. A
                    // true result means Accept was chosen.
                    if (await UserDialogs.Instance.ConfirmAsync(
                        LocalizationResourceManager.Current.GetValue("AcceptOrderConfirmation"),
                        LocalizationResourceManager.Current.GetValue("PriceChanged") + " " + status,
                        LocalizationResourceManager.Current.GetValue("Accept"),
                        LocalizationResourceManager.Current.GetValue("Reject"),
                        token))
                    {
                        // The old and new prices of the chosen side are sent back with the order
                        // id. If BuySell is neither "1" nor "-1", accepting sends nothing.
                        if (BuySell == "1")
                        {
                            VertexAppManager.Instance.ClientService.AcceptRequotedOrder(orderID, OldBuy, newBuy);
                        }
                        else if (BuySell == "-1")
                        {
                            VertexAppManager.Instance.ClientService.AcceptRequotedOrder(orderID, OldSell, NewSell);
                        }
                    }
                    else
                    {
                        // A Reject answer sends the rejection to the server.
                        VertexAppManager.Instance.ClientService.RejectRequotedOrder(orderID);

                    }

                }
                else if (orderStatus == "-33")
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + orderID + " "
                            + LocalizationResourceManager.Current.GetValue("CanceledDueToInvalidAmt"), true);
                    App.SaveInJournal(string.Format("Order #{0} canceled due to invalid amount for {1}: {2}", orderID,
                        VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                        VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PendingOrder Order = VertexAppManager.Instance.DataBuffer.GetOrder(orderID);
                        if (Order != null)
                        {
                            VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Remove(Order);
                            if (VertexAppManager.Instance.TradePage != null)
                            {
                                VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh();
                            }

                        }
                    });
                }
                else if (orderStatus == "-4")
                {
                                 // Shows the same executed text as statuses 5 and 15. Unlike that
                                 // branch, it does not touch stop-loss or take-profit orders of
                                 // open positions.
                                 App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + "  #" + orderID + " "
                                 + LocalizationResourceManager.Current.GetValue("HasExecuted"));
                            App.SaveInJournal(string.Format("Order  #{0} has been executed for {1}: {2}", orderID, VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                                                VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                PendingOrder Order = VertexAppManager.Instance.DataBuffer.GetOrder(orderID);
                                if (Order != null)
                                {
                                    VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Remove(Order);
                                    if (VertexAppManager.Instance.TradePage != null)
                                    {
                                        VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh();
                                    }
                                }
                            });
                }
                else if (orderStatus == "-52")
                {
                    // Same pattern as the invalid-amount branch, with a maximum-quantity message.
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + orderID + " "
                            + LocalizationResourceManager.Current.GetValue("CanceledDueToMaxAmt"), true);
                    App.SaveInJournal(string.Format("Order #{0} canceled due to maximum quantity for {1}: {2}", orderID,
                                 VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                                 VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PendingOrder Order = VertexAppManager.Instance.DataBuffer.GetOrder(orderID);
                        if (Order != null)
                        {
                            VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Remove(Order);
                            if (VertexAppManager.Instance.TradePage != null)
                            {
                                VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh();
                            }

                        }
                    });

                }
                else if (orderStatus == "-53")
                {
                    // Same pattern again, with a maximum-liquidation-point message.
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + orderID + " "
                            + LocalizationResourceManager.Current.GetValue("CanceledDueToMaxLiqPoint"), true);
                    App.SaveInJournal(string.Format("Order #{0} canceled due to maximum liquidation point for {1}: {2}", orderID,
                                 VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                                 VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PendingOrder Order = VertexAppManager.Instance.DataBuffer.GetOrder(orderID);
                        if (Order != null)
                        {
                            VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Remove(Order);
                            if (VertexAppManager.Instance.TradePage != null)
                            {
                                VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh();
                            }

                        }
                    });

                }
                else if (orderStatus == "21")
                {
                    // In this branch the toast and journal run inside the main-thread callback,
                    // before the lookup. They still appear when the order is missing.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + orderID + " "
                                     + LocalizationResourceManager.Current.GetValue("CanceledDueToInvalidPrice"), true);
                            App.SaveInJournal(string.Format("Order #{0} was canceled due to an invalid Price for {1}: {2}", orderID,
                                VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                                VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                            PendingOrder Order = VertexAppManager.Instance.DataBuffer.GetOrder(orderID);
                            if (Order != null)
                            {
                                VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Remove(Order);
                                if (VertexAppManager.Instance.TradePage != null)
                                {
                                    VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh();
                                }

                            }
                        
                    });
                }
     }
            catch (Exception Ex)
            {
                // Once the requote deadline has passed, any exception from the dialog is treated
                // as no answer and the order is rejected. In every other branch the source is
                // never cancelled, so errors go to TrackError.
                if(cts.IsCancellationRequested){
                VertexAppManager.Instance.ClientService.RejectRequotedOrder(orderID);
                }

                else{
                    VertexAppManager.Instance.TrackError(Ex);
                }
                
            }
    }

}
}
