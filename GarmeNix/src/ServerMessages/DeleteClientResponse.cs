using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// A client was deleted: parameter 0 is the client id, as in the client update. Its rows
    /// leave the accounts. When it is the logged-in client, the user is told and the app returns
    /// to the home page, as when the client is moved elsewhere (TransferClientResponse).
    /// </summary>
    internal class DeleteClientResponse : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            long clientId = long.Parse(ProcessParameters[0]);
            if (clientId == VertexAppManager.Instance.ClientService.LoginClientID)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsDeleted"), true);
                App.SaveInJournal($"Client is deleted, Disconnecting... for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                App.NavigateToHomePage(false);
                return;
            }
            foreach (var account in VertexAppManager.Instance.DataBuffer.AccountsBuffer.Where(x => x.ClientId == clientId).ToList())
            {
                VertexAppManager.Instance.DataBuffer.AccountsBuffer.Remove(account);
            }
            App.SaveInJournal($"Client {clientId} is deleted.");
        }
    }
}
