using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// The server liquidated an account: parameter 0 is the client, parameter 1 the account, as in
    /// the account update. The buffered account is marked liquidated and the journal notes it.
    /// </summary>
    internal class AccountLiqResponse : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            Account account = VertexAppManager.Instance.DataBuffer.AccountsBuffer.FirstOrDefault(x => x.AccountId == long.Parse(ProcessParameters[1]));
            if (account == null)
            {
                return;
            }
            account.Liquidated = true;
            App.SaveInJournal($"Account {account.username}: {account.AccountId} is liquidated.");
        }
    }
}
