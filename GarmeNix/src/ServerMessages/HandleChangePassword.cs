/*
 * Handles the password-change result after hiding the loading indicator. The value "1" shows a
 * success toast, writes a journal entry and pops the page on the main thread. Any other value
 * reports an invalid old password, and the page stays open.
 */
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Helpers;
using Acr.UserDialogs;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    class HandleChangePassword:ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            UserDialogs.Instance.HideLoading();
            if (ProcessParameters[0] == "1")
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("PwdChangedSuccess"), false);
                App.SaveInJournal($"Password has been changed successfully for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                MainThread.BeginInvokeOnMainThread(() => VertexAppManager.Instance.Navigation.PopAsync());
            }
            else
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidOldPwd"), true);
                App.SaveInJournal($"Cannot Change password. Invalid Old Password for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");

            }
        }
    }
}
