/*
 * Reports the outcome of deleting SL/TP orders. Field 0 holds codes and field 1 holds tickets,
 * both comma-separated and paired by index. Each pair produces a localized toast and a journal
 * entry. Afterwards the managed ids are cleared, and the shared busy indicator is hidden unless
 * pending order ids are still selected.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.ServerMessages
{
    class HandleDeleteSLTPOrderRequest : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            string[] OrderIDs = ProcessParameters[0].Split(',');
            string[] OrderTickets = ProcessParameters[1].Split(',');
            // The tickets share the index of the codes, so field 1 must have at least as many
            // entries as field 0.
            for (int i = 0; i < OrderIDs.Length; i++)
            {
                // Codes are compared as text, so only the exact strings match and anything else
                // counts as deleted. -5 means trading is closed, -4 done or cancelled, -3
                // cancelled and -2 pended.
                switch (OrderIDs[i])
                {
                    case "-5":
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + OrderTickets[i] + " ," + LocalizationResourceManager.Current.GetValue("TradingClosed"), true);
                        App.SaveInJournal("Order #" + OrderTickets[i] + " ," + LocalizationResourceManager.Current.GetValue("TradingClosed") + " for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);

                        break;
                    case "-4":
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + OrderTickets[i] + " ," + LocalizationResourceManager.Current.GetValue("DoneOrCancelled") + " for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID, true);
                        App.SaveInJournal("Order #" + OrderTickets[i] + " ," + LocalizationResourceManager.Current.GetValue("DoneOrCancelled"));

                        break;
                    case "-3":
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + OrderTickets[i] + " ," + LocalizationResourceManager.Current.GetValue("Cancelled"), true);
                        App.SaveInJournal("Order #" + OrderTickets[i] + " ," + LocalizationResourceManager.Current.GetValue("Cancelled") + " for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);

                        break;
                    case "-2":
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + OrderTickets[i] + " ," + LocalizationResourceManager.Current.GetValue("OrderPended"), true);
                        App.SaveInJournal("Order #" + OrderTickets[i] + " ," + LocalizationResourceManager.Current.GetValue("OrderPended") + " for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);

                        break;
                    default:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + OrderTickets[i] + LocalizationResourceManager.Current.GetValue("HasDeleted"));
                        App.SaveInJournal("Order #" + OrderTickets[i] + " has been deleted for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);

                        break;
                }
            }

            // This handler owns SelectedManagedIDs, and the limit order handler owns
            // SelectedOrderIDs. The indicator hides only once both are empty.
            VertexAppManager.Instance.TradeViewModel.SelectedManagedIDs = "";
            if (String.IsNullOrEmpty(VertexAppManager.Instance.TradeViewModel.SelectedOrderIDs))
            {
                VertexAppManager.Instance.TradeViewModel.BusyIndicatorOrdersVisible = false;
            }
        }

    }
}
