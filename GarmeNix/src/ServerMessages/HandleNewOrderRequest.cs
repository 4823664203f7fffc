/*
 * Applies a pending-order push to the shared pending-order buffer, but only when the push is for
 * the account that is currently selected. The order record arrives as one string split on the
 * "R,@" separator. If the buffer already holds an order with that id, the existing object is
 * rewritten in place. Otherwise a new PendingOrder is built from the same fields. In both cases
 * the buffer is changed and the trade page's order list refreshed on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    class HandleNewOrderRequest : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            // Pushes for any account other than the selected one are dropped before any parsing of
            // the order record.
            if (Int64.Parse(ProcessParameters[1]) != VertexAppManager.Instance.SelectedAccount)
            {
                return;
            }

            // Field layout: 0 id, 1 time, 2 side, 3 amount, 4 symbol, 5 open price, 6 type, 7
            // managed ticket id, 8 SL, 9 TP, 11 note. The record needs at least twelve fields, or
            // the index reads throw.
            string[] order = ProcessParameters[2].Split(new string[] { "R,@" }, StringSplitOptions.None);

            // A string with no separator splits into exactly one element, and then nothing at all
            // happens.
            if (order.Length != 1)
            {
                // The lookup is by the raw id text in field 0. Amounts and prices are parsed with
                // the invariant culture, so a dot is always the decimal separator.
                PendingOrder existingOrder = VertexAppManager.Instance.DataBuffer.GetOrder(order[0]);

                if (existingOrder != null)
                {
                    existingOrder.Id = Int64.Parse(order[0]);
                    existingOrder.Time = order[1];
                    existingOrder.BuySell = Int64.Parse(order[2]);
                    existingOrder.Amount = decimal.Parse(order[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                    existingOrder.Symbol = Int64.Parse(order[4]);
                    if (order[5] != "") { existingOrder.OpenPrice = decimal.Parse(order[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture); }
                    existingOrder.TypeDesc = order[6];
                    // Unlike the new-order path, an empty SL or TP here resets the existing value
                    // to zero, so clearing a level on the server clears it on the client.
                    if (order[8] != "") { existingOrder.Sl = decimal.Parse(order[8], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture); }
                    else
                    { existingOrder.Sl = Decimal.Zero; }
                    if (order[9] != "") { existingOrder.Tp = decimal.Parse(order[9], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture); }
                    else
                    { existingOrder.Tp = Decimal.Zero; }
                    existingOrder.Note = order[11];
                    existingOrder.ManagedTktid = order[7];
                    existingOrder.TransType = order[6];
                    existingOrder.FormatValues();
                    
                    // The same object is removed and added back inside one main-thread callback.
                    // The refresh after it makes the trade page, if open, show the updated values.
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Remove(existingOrder);
                        VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Add(existingOrder);
                        if (VertexAppManager.Instance.TradePage != null) { VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh(); }
                    });
                    return;
                }


                // Like the update path, the collection is changed on the main thread. Empty SL and
                // TP fields keep the object's defaults.
                var newOrder = new PendingOrder();
                newOrder.Id = Int64.Parse(order[0]);
                newOrder.Time = order[1];
                newOrder.BuySell = Int64.Parse(order[2]);
                newOrder.Amount = decimal.Parse(order[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                newOrder.Symbol = Int64.Parse(order[4]);
                if(order[5]!="")
                { newOrder.OpenPrice = decimal.Parse(order[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture); }
                newOrder.TypeDesc = order[6];
                if (order[8] != "") { newOrder.Sl = decimal.Parse(order[8], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture); }
                if (order[9] != "") { newOrder.Tp = decimal.Parse(order[9], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture); }
                newOrder.Note = order[11];
                newOrder.ManagedTktid = order[7];
                newOrder.TransType = order[6];

                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Add(newOrder);
                    if (VertexAppManager.Instance.TradePage != null) { VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh(); }
                });
            }

        }
    }
}
