/*
 * Replaces the fixed-orders list with rows from the server. Each row is parsed into a FixedOrder
 * on the calling thread, and each add is queued to the main thread after the clear. After each add
 * the trade page's list source is refreshed, when that page exists. A parse failure stops the loop
 * and is sent to TrackError, while the work already queued still runs.
 */
using System;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    
    class HandleFixedOrdersRequest : ServerResult
    {
        
        public Task DoActionAsync(System.Collections.Generic.List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(System.Collections.Generic.List<string> ProcessParameters)
        {
            try
            {
                // Cleared on the main thread, queued ahead of the adds, so the list is empty
                // until those run.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    VertexAppManager.Instance.DataBuffer.FixedOrdersBuffer.Clear();
                });
                foreach (var result in ProcessParameters)
                {
                    var resultArr = result.Split(new string[] { "R,@" }, StringSplitOptions.None); // convert results to array
                    // A row with no "R,@" separator, such as an empty string, splits into a single
                    // element and is skipped.
                    if (resultArr.Length != 1)
                    {
                        FixedOrder order = new FixedOrder();
                        // Fields are read by position: 0 id, 2 time, 3 amount, 4 delivered amount,
                        // 5 open price, 6 symbol, 7 note, 9 main ticket.
                        order.Id = long.Parse(resultArr[0]);
                        order.Time = resultArr[2];
                        order.Symbol = long.Parse(resultArr[6]);
                        // These decimals are parsed with the device's current culture; the chart
                        // handlers parse with the invariant culture.
                        order.OpenPrice = decimal.Parse(resultArr[5]);
                        order.Amount = decimal.Parse(resultArr[3]);
                        order.DeliveredAmount = decimal.Parse(resultArr[4]);
                        // For example, amount 10 and delivered 4 give a remaining amount of 6.
                        order.RemainingAmount = order.Amount - order.DeliveredAmount;
                        order.Note = resultArr[7];
                        order.MainTicket = long.Parse(resultArr[9]);

                        order.FormatValues();

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            VertexAppManager.Instance.DataBuffer.FixedOrdersBuffer.Add(order);
                            if (VertexAppManager.Instance.TradePage != null)
                            {
                                VertexAppManager.Instance.TradePage.FixedOrderListDataSource.Refresh();
                            }
                        });

                    }

                }

            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }

        }
    }
}
