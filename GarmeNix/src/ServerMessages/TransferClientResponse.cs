/*
 * Shows the localized "ClientTransfered" toast, journals the current user's name and account id,
 * and then navigates to the home page with false, so the login details are read before navigation.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.ServerMessages
{
	internal class TransferClientResponse : ServerResult
	{
		public Task DoActionAsync(List<string> ProcessParameters)
		{
			return null;
		}
		public void DoAction(List<string> ProcessParameters)
		{
			App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientTransfered"), true);
			App.SaveInJournal($"Client Transfered , Disconnecting... for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
			App.NavigateToHomePage((false));
		}
	}
}
