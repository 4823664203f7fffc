/*
 * Removes a pending order, found by the id in field 2, for the selected account. Orders of type
 * "ST" are also detached from their managed position before the buffer removal.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    class HandleDeletePendingOrderResponse : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            if (long.Parse(ProcessParameters[1]) != VertexAppManager.Instance.SelectedAccount)
            {
                return;
            }


            var order = VertexAppManager.Instance.DataBuffer.GetOrder(ProcessParameters[2]);

            // An order that is not found skips the detach step. Only "ST" orders are detached.
            if (order != null && order.TransType == "ST")
            {
                order.ManagedPosition.RemoveSLTPOrder(order);
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The order is looked up again on the main thread when the removal runs.
                VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Remove(VertexAppManager.Instance.DataBuffer.GetOrder(ProcessParameters[2]));
            });
        }
    }
}
