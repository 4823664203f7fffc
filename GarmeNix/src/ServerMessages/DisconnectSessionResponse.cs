/*
 * Reacts to the server ending this session by showing a localized toast, writing a journal entry
 * and then returning to the home page in every case. A first parameter of "1" records that another
 * session's connection displaced this one. Any other value logs the user and account instead and
 * closes the loading dialog.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using GarmeNix.Responses;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using Acr.UserDialogs;

namespace GarmeNix.ServerMessages
{
    class DisconnectSessionResponse : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }
        public void DoAction(List<string> ProcessParameters)
        {
            // Only the first parameter is read, so an empty list throws here.
            if (ProcessParameters[0] == "1")
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("SessionDisconnected1"), true);
                App.SaveInJournal("Session has been disconnected due to another session connection");
            }
            else
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("SessionDisconnected2"), true);
                App.SaveInJournal(string.Format("Session Disconnected for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                UserDialogs.Instance.HideLoading();
            }

            App.NavigateToHomePage(false);
        }
    }
}
