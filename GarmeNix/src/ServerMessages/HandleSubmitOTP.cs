/*
 * Handles the server's reply to a submitted one-time code. A "1" at index 36 either loads
 * accounts, when terms were already accepted, or opens the disclaimer page. Any other value shows
 * a localized invalid-code toast.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Xamarin.Forms;
using GarmeNix.Views;
namespace GarmeNix.ServerMessages
{
	class HandleSubmitOTP : ServerResult
	{
		public Task DoActionAsync (List<String> ProcessParameters)
		{
			return null;
		}
		public void DoAction(List<string> ProcessParameters)
		{

            // The list must hold at least 37 fields; a shorter list throws
            // ArgumentOutOfRangeException.
            if (ProcessParameters[36] == "1")
			{
				if (VertexAppManager.Instance.DataBuffer.TermsAccepted == true)
				{
					if (VertexAppManager.Instance.ClientService.isSilentLogin == true)
					{
						UserDialogs.Instance.ShowLoading();
					}
					VertexAppManager.Instance.ClientService.getAccounts();
				}
				else
				{
					// Navigation runs on the UI thread, since this handler may be called from
					// another thread.
					MainThread.BeginInvokeOnMainThread(async () =>
					{
						// The flag is set before the page is pushed, so a later successful reply
						// goes straight to getAccounts.
						VertexAppManager.Instance.DataBuffer.TermsAccepted = true;
						await VertexAppManager.Instance.Navigation.PushAsync(new DisclaimerPage(), true);
					});
				}
			}
			else
			{
				App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidOTP"));
			}

		}

	}
}
