/*
 * Refreshes a buffered account's flags from a positional message; index 1 picks the account by id,
 * and an unknown id returns with no change. Type and demo flag are set before the flyout and users
 * view refresh the username, while the lock, liquidation, margin and margin-account values from
 * indexes 4, 5, 6 and 8 are written only afterwards; index 7 is not read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.Forms;

namespace GarmeNix.ServerMessages
{
	internal class UpdateAccountInfoResponse : ServerResult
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
			account.AccountType = long.Parse(ProcessParameters[2]);
			account.IsDemo = ProcessParameters[3] == "1";
			VertexAppManager.Instance.FlyoutPage1Flyout.SetUsername(account);
			if (VertexAppManager.Instance.UsersViewModel != null)
			{
				VertexAppManager.Instance.UsersViewModel.SetUsername(account);
			}

			account.isLocked = ProcessParameters[4] == "1";
			account.Liquidated = ProcessParameters[5] == "1";
			account.Margin = long.Parse(ProcessParameters[6]);
			account.MarginAccount = ProcessParameters[8] == "1";


		}
	}
}
