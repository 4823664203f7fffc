using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// An account was opened for a client. The parameters are laid out as in the account update
    /// (UpdateAccountInfoResponse) with the client id first: 0 client, 1 account, 2 type, 3 demo,
    /// 4 locked, 5 liquidated, 6 margin, 8 margin account. The account takes its owner's names
    /// from a row of the same client and is added to the accounts, unless it is already there.
    /// </summary>
    internal class CreateNewAccountResponse : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            long clientId = long.Parse(ProcessParameters[0]);
            long accountId = long.Parse(ProcessParameters[1]);
            if (VertexAppManager.Instance.DataBuffer.AccountsBuffer.Any(x => x.AccountId == accountId))
            {
                return;
            }
            Account owner = VertexAppManager.Instance.DataBuffer.AccountsBuffer.FirstOrDefault(x => x.ClientId == clientId);
            if (owner == null)
            {
                return;
            }
            Account account = new Account
            {
                AccountId = accountId,
                ClientId = clientId,
                ClientType = owner.ClientType,
                FirstName = owner.FirstName,
                SecondName = owner.SecondName,
                ThirdName = owner.ThirdName,
                LastName = owner.LastName,
                Email = owner.Email,
                ReadOnly = owner.ReadOnly,
                AccountType = long.Parse(ProcessParameters[2]),
                IsDemo = ProcessParameters[3] == "1",
                isLocked = ProcessParameters[4] == "1",
                Liquidated = ProcessParameters[5] == "1",
                Margin = long.Parse(ProcessParameters[6])
            };
            account.name = owner.name;
            account.parentId = owner.parentId;
            account.username = owner.username;
            VertexAppManager.Instance.DataBuffer.AccountsBuffer.Add(account);
            account.MarginAccount = ProcessParameters[8] == "1";
            App.SaveInJournal($"Account {account.username}: {account.AccountId} is created.");
        }
    }
}
