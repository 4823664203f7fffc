/*
 * Applies a fixed order change to the shared fixed orders buffer, with the action picked by
 * parameter 0. "1" adds an order, "2" updates the delivery progress of an existing one, and "3"
 * removes one. Parameter 1 is the order ID in every case. Adds and removes run on the main thread
 * and refresh the trade page's fixed order list if that page exists. Any exception is passed to
 * the app manager's error tracking.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    class HandleNewFixedOrderRefliction : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            try
            {
                // A single-parameter message carries no order data and is ignored. Action codes
                // other than "1", "2" and "3" also have no effect.
                if (ProcessParameters.Count != 1)
                {
                    if (ProcessParameters[0] == "1")
                    {
                        FixedOrder order = new FixedOrder();
                        order.Id = long.Parse(ProcessParameters[1]);
                        order.Time = ProcessParameters[4];
                        order.Symbol = long.Parse(ProcessParameters[8]);
                        order.OpenPrice = decimal.Parse(ProcessParameters[7]);

                        order.Amount = decimal.Parse(ProcessParameters[5]);
                        order.DeliveredAmount = decimal.Parse(ProcessParameters[6]);
                        // The remaining amount is derived, not sent. For example, an amount of 10
                        // with 4 delivered gives 6.
                        order.RemainingAmount = order.Amount - order.DeliveredAmount;
                        order.Note = ProcessParameters[9];

                        order.FormatValues();

                        // The order is fully built before being queued, so the main-thread add
                        // receives a complete object.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            VertexAppManager.Instance.DataBuffer.FixedOrdersBuffer.Add(order);
                            if (VertexAppManager.Instance.TradePage != null)
                            {
                                VertexAppManager.Instance.TradePage.FixedOrderListDataSource.Refresh();

                            }
                        });

                    }
                    else if (ProcessParameters[0] == "2")
                    {
                        // The lookup takes the raw string ID, and an order that is not found makes
                        // the update a no-op.
                        FixedOrder FixedOrder = VertexAppManager.Instance.DataBuffer.GetFixedOrder(ProcessParameters[1]);

                        if (FixedOrder != null)
                        {
                            // Only the time, delivered amount, remaining amount and note change,
                            // while the amount, price and symbol keep their values. This branch
                            // edits the object directly, without dispatching to the main thread or
                            // refreshing the list.
                            FixedOrder.Time = ProcessParameters[4];

                            FixedOrder.DeliveredAmount = decimal.Parse(ProcessParameters[6]);
                            FixedOrder.RemainingAmount = FixedOrder.Amount - FixedOrder.DeliveredAmount;
                            FixedOrder.Note = ProcessParameters[9];

                            FixedOrder.FormatValues();
                        }
                    }
                    else if (ProcessParameters[0] == "3")
                    {
                        FixedOrder order = VertexAppManager.Instance.DataBuffer.GetFixedOrder(ProcessParameters[1]);

                        if (order != null)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                // The removal uses the object reference found before dispatching,
                                // not a second lookup by ID.
                                VertexAppManager.Instance.DataBuffer.FixedOrdersBuffer.Remove(order);
                                if (VertexAppManager.Instance.TradePage != null)
                                {
                                    VertexAppManager.Instance.TradePage.FixedOrderListDataSource.Refresh();
                                }
                            });
                        }
                    }
                }


            }
            catch (Exception e)
            {
                VertexAppManager.Instance.TrackError(e);
            }
        }
    }
}
