/*
 * Handles the server's reply to accepting an order, where parameter 0 is the order id and
 * parameter 1 a result code. The order is first taken out of the pending-orders buffer, and the
 * trade page's list is refreshed if that page exists. A toast and a journal entry then report the
 * outcome.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using GarmeNix.Responses;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.ServerMessages
{
    class HandleAcceptOrderResult : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }
        public void DoAction(List<string> ProcessParameters)
        {
            PendingOrder order = VertexAppManager.Instance.DataBuffer.GetOrder(ProcessParameters[0]);
            // Removal does not depend on the result code, so an order reported as already
            // processed also leaves the pending list.
            if (order != null)
            {
                VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Remove(order);

                if (VertexAppManager.Instance.TradePage != null)
                {
                    VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh();
                }
            }
            // "0" and "-7" get the same toast and journal text. Any other code is reported as
            // accepted, e.g. the localized "Order #42 Accepted".
            if (ProcessParameters[1] == "0")
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("OrderAlreadyProcessed"), false);
                App.SaveInJournal(string.Format("Order already processed for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));

            }
            else if (ProcessParameters[1] == "-7")
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("OrderAlreadyProcessed"), false);
                App.SaveInJournal(string.Format("Order already processed for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
            }
            else
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + ProcessParameters[0] + " " + LocalizationResourceManager.Current.GetValue("Accepted"), false);
                App.SaveInJournal(string.Format("Order #{0} Accepted for {1}: {2}", ProcessParameters[0], VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
            }
        }
    }
}
