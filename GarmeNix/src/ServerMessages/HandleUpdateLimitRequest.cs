/*
 * Turns the server's reply to a limit-order update into feedback for the user. The first
 * parameter, parsed as a long, selects one of five specific failure messages, a generic failure or
 * a success message that carries the order number. Specific failures show a toast and write a
 * journal line tagged with the logged-in username and account id, while the generic failure only
 * toasts. Nothing in the data buffer is changed. A missing or non-numeric first parameter throws
 * from long.Parse, since nothing here catches it.
 */
using System.Collections.Generic;

namespace GarmeNix.ServerMessages
{
    class HandleUpdateLimitRequest : ServerResult
    {
        /// <summary>
        /// Returns null rather than a Task, so all of the handling happens in DoAction.
        /// </summary>
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }


        public void DoAction(List<string> ProcessParameters)
        {
            // A negative ticket is an error code, and each known code shows a localized toast and
            // a journal entry. Any other value, including unlisted negatives, is reported as a
            // successful update.
            long ticket = long.Parse(ProcessParameters[0]);

            // The description is read but not used, so the parameter list must still hold at least
            // two entries.
            string description = ProcessParameters[1];

            // The branches are tested in order, so -51, -50, -1, -5 and -2 each get their own
            // message before the catch-all for non-positive values below.
            if (ticket == -51)
            {
                // Every error toast passes true as the first flag, while the success toast passes
                // false.
                App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("BadConnection"), true, false);
                // The journal line is the same localized text followed by " for <username>:
                // <account id>", built the same way in every specific-failure branch.
                App.SaveInJournal(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("BadConnection")
                    + string.Format(" for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                    VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
            }
            else if (ticket == -50)
            {
                App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("MarketConditionViolated"), true, false);
                App.SaveInJournal(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("MarketConditionViolated")
                    + string.Format(" for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                    VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
            }
            else if (ticket == -1)
            {
                App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("CannotMakeLimitOrder"), true, false);
                App.SaveInJournal(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("CannotMakeLimitOrder")
                    + string.Format(" for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                    VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
            }
            else if(ticket == -5)
            {
                App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("TradingClosed"), true, false);
                App.SaveInJournal(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("TradingClosed")
                    + string.Format(" for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                       VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
            }

            else if (ticket == -2 )
            {
                App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("DeleteOrDone"), true, false);
                App.SaveInJournal(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("DeleteOrDone")
                    + string.Format(" for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                     VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));

            }
            else if (ticket <= 0)
            {
                // Zero and any unlisted negative code, for example -3, land here, and this branch
                // shows a toast but writes no journal entry.
                App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("UnableUpdateLimit"), true, false);
            }
            else
            {
                // On success, the ticket number is placed between the localized "Order" and
                // "HasUpdated" texts, for example "Order #1234 has updated". The journal entry
                // stays in English.
                App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("Order") +
                    string.Format(" #{0} ", ticket) + Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("HasUpdated"), false,false);
                // The journal wording is fixed English text, so it reads the same whatever the
                // current localization.
                App.SaveInJournal(string.Format("Order #{0} has been updated for {1}: {2}", ticket, VertexAppManager.Instance.LoginViewModel.UserInfo.Username,
                    VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
            }


        }
    }
}
