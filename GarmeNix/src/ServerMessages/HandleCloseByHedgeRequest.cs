/*
 * Turns the server's reply to a close-by-hedge request into user messages. DoAction splits
 * parameters 0, 1 and 2 on commas and walks the result codes in order. For each code it shows a
 * localized toast and writes a journal entry tagged with the current username and account id. No
 * buffer, position or page state is touched here, so the handler only reports.
 */
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// Reports each close-by-hedge result. Results, ticket ids and order ids are matched by
    /// position.
    /// </summary>
    class HandleCloseByHedgeRequest : ServerResult
    {
        /// <summary>
        /// Returns null rather than a task, so awaiting this method would throw; the work is done
        /// in DoAction.
        /// </summary>
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            // An empty parameter 0 splits to one empty string, and long.Parse of that throws, so
            // no result is reported.
            string[] resultArray = ProcessParameters[0].Split(new string[] { "," }, System.StringSplitOptions.None);
            long resultString;
            // i is the position of the current result and picks the ticket and order id at the
            // same position.
            int i = 0;
            string[] TicketIDs = ProcessParameters[1].Split(new string[] { "," }, System.StringSplitOptions.None);
            string[] OrderIDs = ProcessParameters[2].Split(new string[] { "," }, System.StringSplitOptions.None);
            // One toast and one journal entry are produced per result, so three results give three
            // toasts.
            foreach (string resultacc in resultArray)
            {
                // Negative codes and 0 are errors. Any positive value is reported as a
                // successful close.
                resultString = long.Parse(resultacc);
                switch (resultString)
                {
                    // Each known code maps to a fixed localized message, and its journal line does
                    // not name the ticket.
                    case -13:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("FreezedPosition"), true);
                        App.SaveInJournal(LocalizationResourceManager.Current.GetValue("FreezedPosition") + $" for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        break;
                    case -10:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidHedge"), true);
                        App.SaveInJournal(LocalizationResourceManager.Current.GetValue("InvalidHedge") + $" for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        break;
                    case -11:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("PositionPended"), true);
                        App.SaveInJournal(LocalizationResourceManager.Current.GetValue("PositionPended") + $" for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        break;
                    // -11 and -12 show the same message.
                    case -12:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("PositionPended"), true);
                        App.SaveInJournal(LocalizationResourceManager.Current.GetValue("PositionPended") + $" for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        break;
                    // 0 is matched here because the default branch would otherwise report it as a
                    // successful close, since 0 is not below zero.
                    case 0:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                        App.SaveInJournal(LocalizationResourceManager.Current.GetValue("InvalidAmount") + $" for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        break;
                    case -5:
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("TradeIsClose"), true);
                        App.SaveInJournal(LocalizationResourceManager.Current.GetValue("TradeIsClose") + $" for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        break;
                    // Unlisted codes land here. Example: -7 shows the generic closing error and
                    // puts -7 in the journal, while 42 reports the ticket and order at the same
                    // position as closed.
                    default:
                        // TicketIDs and OrderIDs must be at least as long as the results list, or
                        // this indexing throws.
                        if (resultString < 0)
                        {
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClosingTicketsError"), true);
                            App.SaveInJournal($"Positions #{TicketIDs[i]},#{OrderIDs[i]} could not be closed (error {resultString}) for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            break;
                        }
                        // The toast joins the localized texts around the ids, in the form "#T,#O".
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("Positions") + "#" + TicketIDs[i] + ",#" + OrderIDs[i] + LocalizationResourceManager.Current.GetValue("HaveClosed"), false);
                        App.SaveInJournal($"Positions #{TicketIDs[i]},#{OrderIDs[i]} have been closed for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        break;
                }

                // i is advanced after every switch branch, including the error ones, so positions
                // stay aligned for the next result.
                i++;
            }
        }

        
    }
}
