/*
 * Turns the server's reply to a fixing-order request into user feedback and, for one kind of
 * success, a new pending order. DoAction reads a status from field 0 and branches on it: success
 * toasts, and on kind 2 it builds a BUY market order from fields 0, 2, 3 and 6 and adds it to the
 * shared pending-orders buffer on the main thread. Error codes map to localized error toasts. All
 * parsing runs inside one try block, so a malformed message is tracked rather than thrown to the
 * caller.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// Handles the reply to a fixing-order request: a positive field 0 is success, zero or negative
    /// is an error code.
    /// </summary>
    class HandleNewFixedOrderRequest : ServerResult
    {
        /// <summary>
        /// Returns null rather than a task; the handling is done in DoAction.
        /// </summary>
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            try
            {
                // Field 0 does double duty as the status and, for kind 2, as the order id, so it
                // is parsed again below. A non-numeric value throws straight to the catch.
                if (long.Parse(ProcessParameters[0]) > 0)
                {
                    // Kind 1 only shows a toast using the number at index 9; kind 2 also creates a
                    // pending buy order whose id is field 0.
                    if (ProcessParameters[1] == "1")
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("FixingOrder") + " #" + ProcessParameters[9] + " " + LocalizationResourceManager.Current.GetValue("WasExcuted"));
                    }
                    else if(ProcessParameters[1] == "2")
                    {
                        // No space separates the order number from the localized text here, unlike
                        // kind 1.
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("FixingOrder") + " #" + ProcessParameters[0] + LocalizationResourceManager.Current.GetValue("WasExcuted"));
                        // The success toast above is already shown before these parses run. A bad
                        // symbol or amount field therefore still shows the toast but queues no
                        // order, and the catch only tracks the error.
                        PendingOrder Order = new PendingOrder();
                        Order.Id = long.Parse(ProcessParameters[0]);
                        // BuySell 1 is paired with the text "BUY", and the three price strings are
                        // the fixed text "Market" rather than numbers from the message.
                        Order.BuySell = 1;
                        Order.Time = ProcessParameters[2];
                        Order.TypeDesc = "BUY";
                        Order.Symbol = long.Parse(ProcessParameters[6]);
                        Order.TransType = "Market Order";
                        Order.FormattedCurrrentPrice = "Market";
                        Order.FormattedOpenPrice = "Market";
                        Order.FormattedCurrentAndOpenPrice = "Market";
                        // Unlike the other decimal parses in these handlers, no culture is passed
                        // here. The device's current culture therefore decides which decimal
                        // separator the amount in field 3 may use.
                        Order.Amount = decimal.Parse(ProcessParameters[3], System.Globalization.NumberStyles.Float);
                        // The pending order is added on the main thread because the order list
                        // source is bound to this buffer.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // This runs later on the main thread. An exception here is outside the
                            // try block and is not tracked by the catch below.
                            VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Add(Order);
                            // If the trade page is not open, the buffer is still updated and
                            // nothing is refreshed.
                            if (VertexAppManager.Instance.TradePage != null)
                            {
                                VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh();
                            }
                        });
                    }
                }
                else
                {
                    // Codes with no case here, including 0, show nothing.
                    switch (long.Parse(ProcessParameters[0]))
                    {
                        // Every listed code shows an error toast, the second argument being true.
                        // For example, -2 shows the NoEnoughMoney text and -33 shows
                        // InvalidAmount.
                        case -50:
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("MarketConditionViolated"), true);
                            break;
                        case -51:
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("BadConnection"), true);
                            break;
                        case -52:
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("QuantityReached"), true);
                            break;
                        case -53:
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("EquityReached"), true);
                            break;
                        case -32:
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidData"), true);
                            break;
                        case -33:
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                            break;
                        case -31:
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidItem"), true);
                            break;
                        case -1:
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsDeleted"), true);
                            break;
                        case -2:
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoEnoughMoney"), true);
                            break;
                        case -3:
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoItemDelivered"), true);
                            break;
                        case -5:
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("TradeIsClose"), true);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                 // Parse errors and missing fields end up here and only get tracked, with no
                 // toast.
                 VertexAppManager.Instance.TrackError(e);
            }
        }
    }
}
