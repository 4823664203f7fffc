using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// An account was deleted: parameter 0 is the client, parameter 1 the account, as in the
    /// account update. The account leaves the accounts. When it is the selected account, the
    /// user is told and the app returns to the home page, as when the client is moved elsewhere
    /// (TransferClientResponse).
    /// </summary>
    internal class DeleteAccountResponse : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            long accountId = long.Parse(ProcessParameters[1]);
            if (accountId == VertexAppManager.Instance.SelectedAccount)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsDeleted"), true);
                App.SaveInJournal($"Account is deleted, Disconnecting... for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                App.NavigateToHomePage(false);
                return;
            }
            Account account = VertexAppManager.Instance.DataBuffer.AccountsBuffer.FirstOrDefault(x => x.AccountId == accountId);
            if (account != null)
            {
                VertexAppManager.Instance.DataBuffer.AccountsBuffer.Remove(account);
                App.SaveInJournal($"Account {account.username}: {account.AccountId} is deleted.");
            }
        }
    }
}
