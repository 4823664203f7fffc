/*
 * Reports the outcome of deleting pending orders. Field 0 holds result codes and field 1 holds
 * tickets, both comma-separated and paired by index. Each pair produces a localized toast and a
 * journal entry. Afterwards the selected order ids are cleared and the busy indicator may be
 * hidden.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.ServerMessages
{
    class HandleDeleteLimitOrderRequest : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            string[] OrderIDs = ProcessParameters[0].Split(',');
            string[] OrderTickets = ProcessParameters[1].Split(',');
            // The tickets are read with the same index as the codes, so field 1 needs at least as
            // many entries as field 0.
            for (int i = 0; i < OrderIDs.Length; i++)
            {
                // Codes are parsed as numbers, so non-numeric text throws. -5 means trading is
                // closed, -1 deleted or executed, -3 not found, and any other value is reported as
                // deleted.
                switch (long.Parse(OrderIDs[i]))
                {
                    case -5:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + OrderTickets[i] + " ," + LocalizationResourceManager.Current.GetValue("TradingClosed"), true);
                        App.SaveInJournal("Order #" + OrderTickets[i] + " ," + LocalizationResourceManager.Current.GetValue("TradingClosed") + " for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);

                        break;
                    case -1:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + OrderTickets[i] + " ," + LocalizationResourceManager.Current.GetValue("DeleteOrExecuted"), true);
                        App.SaveInJournal("Order #" + OrderTickets[i] + " ," + LocalizationResourceManager.Current.GetValue("DeleteOrExecuted") + " for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);

                        break;
                    case -3:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + OrderTickets[i] + " ," + LocalizationResourceManager.Current.GetValue("NotFound"), true);
                        App.SaveInJournal(LocalizationResourceManager.Current.GetValue("Order") + " #" + OrderTickets[i] + " ," + LocalizationResourceManager.Current.GetValue("NotFound") + " for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);

                        break;
                    default:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + " #" + OrderTickets[i] + " " + LocalizationResourceManager.Current.GetValue("HasDeleted"));
                        App.SaveInJournal("Order #" + OrderTickets[i] + " has been deleted for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);

                        break;
                }
            }
            // The busy indicator is shared with the SL/TP deletion handler. It stays visible while
            // managed ids are still selected, because that handler clears those ids itself.
            VertexAppManager.Instance.TradeViewModel.SelectedOrderIDs = "";
            if (String.IsNullOrEmpty(VertexAppManager.Instance.TradeViewModel.SelectedManagedIDs))
            {
                VertexAppManager.Instance.TradeViewModel.BusyIndicatorOrdersVisible = false;
            }
        }

    }
}
