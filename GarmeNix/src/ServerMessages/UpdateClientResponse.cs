/*
 * Copies client details from a positional message onto every buffered account whose ClientId
 * equals index 0, then refreshes each one's username displays. Index 2 fills both parentId and
 * SecondName, and index 3 fills both name and ThirdName.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace GarmeNix.ServerMessages
{
	internal class UpdateClientResponse : ServerResult
	{
		public Task DoActionAsync(List<string> ProcessParameters)
		{
			return null;
		}
		public void DoAction(List<string> ProcessParameters)
		{
			VertexAppManager.Instance.DataBuffer.AccountsBuffer.ForEach(account =>
			{
				// An empty client id matches no account; the empty check comes first, so
				// long.Parse never sees an empty string.
				if (ProcessParameters[0] != "" && long.Parse(ProcessParameters[0]) == account.ClientId)
				{
					account.name = ProcessParameters[3];
					account.parentId = ProcessParameters[2];
					account.FirstName = ProcessParameters[1];
					account.SecondName = ProcessParameters[2];
					account.ThirdName = ProcessParameters[3];
					account.LastName = ProcessParameters[4];
					account.Email = ProcessParameters[12];
					account.username = ProcessParameters[5];
					account.ReadOnly = ProcessParameters[15] == "1";
					// Only the logged-in client's read-only flag is copied to the app-wide
					// DataBuffer setting.
					if (account.ClientId == VertexAppManager.Instance.ClientService.LoginClientID)
						VertexAppManager.Instance.DataBuffer.ReadOnly = account.ReadOnly;
					VertexAppManager.Instance.FlyoutPage1Flyout.SetUsername(account);
					if (VertexAppManager.Instance.UsersViewModel != null)
					{
						VertexAppManager.Instance.UsersViewModel.SetUsername(account);
					}
				}
			});
		}
	}
}
