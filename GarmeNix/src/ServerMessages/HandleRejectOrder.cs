/*
 * Removes a rejected order, looked up by the id in the first parameter, from
 * DataBuffer.PendingOrdersBuffer, then refreshes the trade page's order list if that page exists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    class HandleRejectOrder : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            // An empty parameter list throws here, before anything is removed.
            PendingOrder order = VertexAppManager.Instance.DataBuffer.GetOrder(ProcessParameters[0]);

            VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Remove(order);

            if (VertexAppManager.Instance.TradePage != null)
                VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh();
        }
    }
}
