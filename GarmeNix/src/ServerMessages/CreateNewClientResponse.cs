using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// A client was created under the logged-in client. The parameters are laid out as in the
    /// client update (UpdateClientResponse): 0 client id, 1 to 4 names (2 also the parent), 5
    /// user name, 12 email, 15 read-only. The client is added to the accounts as a row without an
    /// account, the way the accounts list carries clients, unless it is already there.
    /// </summary>
    internal class CreateNewClientResponse : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            long clientId = long.Parse(ProcessParameters[0]);
            if (VertexAppManager.Instance.DataBuffer.AccountsBuffer.Any(x => x.ClientId == clientId))
            {
                return;
            }
            Account account = new Account
            {
                AccountId = 0,
                ClientId = clientId,
                FirstName = ProcessParameters[1],
                SecondName = ProcessParameters[2],
                ThirdName = ProcessParameters[3],
                LastName = ProcessParameters[4],
                Email = ProcessParameters[12],
                ReadOnly = ProcessParameters[15] == "1"
            };
            account.name = ProcessParameters[3];
            account.parentId = ProcessParameters[2];
            account.username = ProcessParameters[5];
            VertexAppManager.Instance.DataBuffer.AccountsBuffer.Add(account);
            App.SaveInJournal($"Client {account.username}: {account.ClientId} is created.");
        }
    }
}
