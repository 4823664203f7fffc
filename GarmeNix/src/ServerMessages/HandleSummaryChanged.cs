/*
 * Applies an account-summary update from the server to the shared AccountSummary, then copies the
 * balance into the locally stored user list. A message of exactly 9 fields carries values at
 * indexes 1–7 and an account id at 8, which becomes the selected account. Any other length carries
 * the account id at 1 and values at 2–8, and is dropped if that id isn't the current account. Both
 * layouts derive Balance the same way, then compute either margin figures or cash figures from the
 * current account's MarginAccount flag. The balance is saved after either layout unless the update
 * was dropped.
 */
using System;
using System.Collections.Generic;
using FFImageLoading;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.ServerMessages
{
	class HandleSummaryChanged : ServerResult
	{
		public Task DoActionAsync (List<String> ProcessParameters)
		{
			return null;
		}
		public void DoAction(List<string> ProcessParameters)
		{
			// Only exactly 9 fields selects this layout; 8 or 10 fields fall to the else branch,
			// which needs at least 9 fields.
			if (ProcessParameters.Count == 9)
			{
				// Decimal.Parse uses the current culture and throws FormatException on a
				// non-numeric field, leaving fields parsed before it already assigned.
				VertexAppManager.Instance.DataBuffer.AccountSummary.Commission = Decimal.Parse(ProcessParameters[1]);
				VertexAppManager.Instance.DataBuffer.AccountSummary.Interest = Decimal.Parse(ProcessParameters[2]);
				VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin = Decimal.Parse(ProcessParameters[3]);
				VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit = Decimal.Parse(ProcessParameters[4]);
				VertexAppManager.Instance.DataBuffer.AccountSummary.Deposit = Decimal.Parse(ProcessParameters[5]);
				VertexAppManager.Instance.DataBuffer.AccountSummary.Credit = Decimal.Parse(ProcessParameters[6]);
				VertexAppManager.Instance.DataBuffer.AccountSummary.PrevMargin = Decimal.Parse(ProcessParameters[7]);

				// Example: PrevMargin 1000, Deposit 500, NetProfit 200, Commission -10 and
				// Interest -5 give Balance 1685; because Commission and Interest are added, they
				// reduce Balance only when they arrive negative.
				VertexAppManager.Instance.DataBuffer.AccountSummary.Balance = VertexAppManager.Instance.DataBuffer.AccountSummary.PrevMargin +
					VertexAppManager.Instance.DataBuffer.AccountSummary.Deposit +
					VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit +
					VertexAppManager.Instance.DataBuffer.AccountSummary.Commission +
					VertexAppManager.Instance.DataBuffer.AccountSummary.Interest;
				if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
				{
					// FloatingPL isn't in the message; the value AccountSummary already holds is
					// used.
					VertexAppManager.Instance.DataBuffer.AccountSummary.Equity = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance +
						VertexAppManager.Instance.DataBuffer.AccountSummary.Credit +
						VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;
					// Continuing the example: Balance 1685, Credit 100 and FloatingPL 15 give
					// Equity 1800, and ReqMargin 300 leaves FreeMargin 1500.
					VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin = VertexAppManager.Instance.DataBuffer.AccountSummary.Equity - VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin;
					// Called only after Equity, FreeMargin and ReqMargin hold the new values.
					VertexAppManager.Instance.DataBuffer.AccountSummary.CalculateMarginLevel();
				}
				else
				{
					// Example: 1685 + (15 − HoldingValue 400) gives Cash 1300, while AssetsValue
					// is 1685 + 15 = 1700.
					VertexAppManager.Instance.DataBuffer.AccountSummary.Cash = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + (VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL - VertexAppManager.Instance.DataBuffer.AccountSummary.HoldingValue);
					VertexAppManager.Instance.DataBuffer.AccountSummary.AssetsValue = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;
				}
				// Only this layout changes SelectedAccount; Int64.Parse throws on a non-numeric
				// id.
				VertexAppManager.Instance.SelectedAccount = Int64.Parse(ProcessParameters[8]);
				VertexAppManager.Instance.DataBuffer.AccountSummary.LabelsVisibility = true;
			}
			else
			{
				// Returning here also skips the balance save at the end of the method.
				if (long.Parse(ProcessParameters[1]) != VertexAppManager.Instance.DataBuffer.CurrentAccount.AccountId)
				{
					return;
				}

				VertexAppManager.Instance.DataBuffer.AccountSummary.Commission = Decimal.Parse(ProcessParameters[2]);
				VertexAppManager.Instance.DataBuffer.AccountSummary.Interest = Decimal.Parse(ProcessParameters[3]);
				VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin = Decimal.Parse(ProcessParameters[4]);
				VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit = Decimal.Parse(ProcessParameters[5]);
				VertexAppManager.Instance.DataBuffer.AccountSummary.Deposit = Decimal.Parse(ProcessParameters[6]);
				VertexAppManager.Instance.DataBuffer.AccountSummary.Credit = Decimal.Parse(ProcessParameters[7]);
				VertexAppManager.Instance.DataBuffer.AccountSummary.PrevMargin = Decimal.Parse(ProcessParameters[8]);

				VertexAppManager.Instance.DataBuffer.AccountSummary.Balance = VertexAppManager.Instance.DataBuffer.AccountSummary.PrevMargin +
					VertexAppManager.Instance.DataBuffer.AccountSummary.Deposit +
					VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit +
					VertexAppManager.Instance.DataBuffer.AccountSummary.Commission +
					VertexAppManager.Instance.DataBuffer.AccountSummary.Interest;
				if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
				{
					VertexAppManager.Instance.DataBuffer.AccountSummary.Equity = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance +
						VertexAppManager.Instance.DataBuffer.AccountSummary.Credit +
						VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;
					VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin = VertexAppManager.Instance.DataBuffer.AccountSummary.Equity - VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin;
					VertexAppManager.Instance.DataBuffer.AccountSummary.CalculateMarginLevel();
				}
				else
				{
					VertexAppManager.Instance.DataBuffer.AccountSummary.Cash = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + (VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL - VertexAppManager.Instance.DataBuffer.AccountSummary.HoldingValue);
					VertexAppManager.Instance.DataBuffer.AccountSummary.AssetsValue = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;
				}
				// In this layout CalculateMarginLevel runs for both margin and non-margin
				// accounts, unlike the 9-field layout.
				VertexAppManager.Instance.DataBuffer.AccountSummary.CalculateMarginLevel();
				VertexAppManager.Instance.DataBuffer.AccountSummary.LabelsVisibility = true;
			}
			//balance update to UserInfo table
			UpdateCurrentAccountBalance(VertexAppManager.Instance.DataBuffer.CurrentAccount.AccountId.ToString(), VertexAppManager.Instance.DataBuffer.AccountSummary.Balance);
		}

		/// <summary>
		/// Saves only when the account id has a stored username and both the login view model and
		/// its user list exist.
		/// </summary>
		private void UpdateCurrentAccountBalance(string accountId, decimal balance)
		{
			if (VertexAppManager.Instance.DBConn.SelectUsername(accountId) != null && VertexAppManager.Instance.LoginViewModel != null && VertexAppManager.Instance.LoginViewModel.AllUsersInfoList != null)
			{
				// Convert.ToInt64 rounds to the nearest whole number with halves going to even:
				// 1685.5 becomes 1686 and 1684.5 becomes 1684. FormattedBalance keeps two
				// decimals, so it shows 1,685.50.
				VertexAppManager.Instance.LoginViewModel.UserInfo.Balance = Convert.ToInt64(balance);
				VertexAppManager.Instance.LoginViewModel.UserInfo.FormattedBalance = balance.ToString("#,##0.00");
				// Every UserInfo row is deleted and the in-memory list is reinserted, so the table
				// ends up matching AllUsersInfoList exactly, not just the row for this account.
				VertexAppManager.Instance.DBConn.db.DeleteAll<UserInfo>();
				VertexAppManager.Instance.DBConn.db.InsertAll(VertexAppManager.Instance.LoginViewModel.AllUsersInfoList);
				VertexAppManager.Instance.DBConn.db.Commit();
			}
		}
	}
}
