/*
 * Reports the server's answer to a request that sets or changes stop-loss and take-profit levels.
 * The answer is only a toast and a journal entry; no buffer changes. Index 0 is either a negative
 * rejection code or the number of the placed manage order. This handler reads only that one field.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    class HandleNewSLTPRequest : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            // Only index 0 is parsed, so the reply needs at least one entry, and that entry must
            // be an integer.
            long id = Int64.Parse(ProcessParameters[0]);

            switch (id)
            {
                // These codes are read differently from the market-order handler: here -1 means
                // all lots are already managed, -2 an invalid amount, and -3 a closed position.
                case -50:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("MarketConditionViolated"), true);
                    // Unlike the market-order handler, the journal line here reuses the localized
                    // toast text. Because of that, the journal language follows the app's current
                    // culture.
                    App.SaveInJournal(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("MarketConditionViolated") + " for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -51:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("BadConnection"), true);
                    App.SaveInJournal(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("BadConnection") + " for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -1:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("AllLotsAreManaged"), true);
                    App.SaveInJournal(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("AllLotsAreManaged") + " for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -2:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                    App.SaveInJournal(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("InvalidAmount") + " for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -3:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("PositionIsClosed"), true);
                    App.SaveInJournal(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("PositionIsClosed") + " for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -5:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("TradingClosed"), true);
                    App.SaveInJournal(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("TradingClosed") + " for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                // Every id not listed above goes here, including 0 and unlisted negatives such as
                // -4. For example, a reply of -4 produces a "Manage Order #-4 has been placed"
                // message.
                default:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("ManageOrder") + " #" + id + " " + Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("HasPlaced"), false);
                    App.SaveInJournal("Manage Order #" + id + " has been placed for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
            }
        }
    }
}
