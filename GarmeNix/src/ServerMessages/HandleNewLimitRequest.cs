/*
 * Reports the server's answer to a limit-order request to the user. DoAction parses the status in
 * field 0 and shows a localized toast. It also writes a journal line naming the logged-in user's
 * username and account ID. Known error codes get their own text, any other zero or negative code
 * gets a generic rejection, and positive codes are announced as placed orders.
 */
using Acr.UserDialogs;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// Handles the reply to a limit-order request: zero and negative codes are errors, every
    /// positive value is treated as the new order id.
    /// </summary>
    class HandleNewLimitRequest : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            // This parse is not wrapped in a try block, so a non-numeric or missing field 0 throws
            // out of DoAction to its caller.
            long RequestStatus = long.Parse(ProcessParameters[0]);
            switch (RequestStatus)
            {
                case -5:
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("TradeIsClose"), true);
                    App.SaveInJournal($"Trading is Closed for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    break;
                case -1:
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("CannotMakeLimitOrder"), true);
                    App.SaveInJournal($"Cannot Make Limit Order for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    break;
                case -50:
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("MarketConditionViolated"), true);
                    App.SaveInJournal($"Market Condition Violated for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    break;
                case -51:
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("BadConnection"), true);
                    App.SaveInJournal($"Bad Connection for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    break;
                // This catches every zero or negative code not listed above, such as 0 or -2.
                // Those codes reuse the CannotMakeLimitOrder toast, and only the journal line
                // records the actual code.
                case long unlistedStatus when unlistedStatus <= 0:
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("CannotMakeLimitOrder"), true);
                    App.SaveInJournal($"Limit Order rejected with code {RequestStatus} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    break;
                // Any positive status is reported as a placed order with that number.
                default:
                    // The default is reached only for values above zero, because the guarded case
                    // takes all others. For example, status 1234 shows the NewEntryOrder text,
                    // then " #1234 ", then the WasPlaced text.
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("NewEntryOrder") + $" #{RequestStatus} " + LocalizationResourceManager.Current.GetValue("WasPlaced"));
                    App.SaveInJournal($"New Entry Order #{RequestStatus} was placed for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    break;
            }
            return;
        }
    }
}
