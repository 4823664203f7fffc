/*
 * Turns the server's reply to a stop-loss or take-profit update into user feedback. The first
 * parameter is parsed as a numeric result code and matched against seven result constants. Each
 * matched failure shows its localized message as a toast and writes the same text to the journal,
 * followed by the logged-in username and account id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.ServerMessages
{
	/// <summary>
	/// Reports the result of a stop-loss or take-profit order update with a toast and a journal
	/// entry.
	/// </summary>
	internal class HandleUpdateSLTPOrderResponse : ServerResult
	{
		/// <summary>
		/// Returns null instead of a task; all handling is in DoAction.
		/// </summary>
		public Task DoActionAsync(List<string> ProcessParameters)
		{
			return null;
		}
		public void DoAction(List<string> ProcessParameters)
		{

			// A non-numeric first parameter makes long.Parse throw, and nothing in this method
			// catches it.
			long rv = long.Parse(ProcessParameters[0]);
			string SessionId = ProcessParameters[1];
			
			// Known failure codes show a localized message; any other value is taken as the
			// updated order number.
			switch (rv)
			{
				// Each constant is cast to long so it can be compared with the parsed code.
				case (long)ZenvoVanResultVal.BAD_CONNECTION:
					App.ToastMSG(LocalizationResourceManager.Current.GetValue("BadConnection"));
					// The journal entry repeats the localized toast text and appends the username
					// and account id read from the login view model's user info.
					App.SaveInJournal(LocalizationResourceManager.Current.GetValue("BadConnection") + $" for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
					break;
				case (long)ZenvoVanResultVal.BAD_CONDITION_VIOLATED:
					App.ToastMSG(LocalizationResourceManager.Current.GetValue("MarketConditionViolated"));
					App.SaveInJournal(LocalizationResourceManager.Current.GetValue("MarketConditionViolated") + $" for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
					break;
				case (long)ZenvoVanResultVal.CLOSED_TRADING:
					App.ToastMSG(LocalizationResourceManager.Current.GetValue("TradingClosed"));
					App.SaveInJournal(LocalizationResourceManager.Current.GetValue("TradingClosed") + $" for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
					break;
				case (long)ZenvoVanResultVal.NOT_FOUND:
					App.ToastMSG(LocalizationResourceManager.Current.GetValue("NotFound"));
					App.SaveInJournal(LocalizationResourceManager.Current.GetValue("NotFound") + $" for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
					break;
				case (long)ZenvoVanResultVal.INVALID_AMOUNT:
					App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
					App.SaveInJournal(LocalizationResourceManager.Current.GetValue("InvalidAmount") + $" for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
					break;
				case (long)ZenvoVanResultVal.ORDER_ALREADY_DONE_OR_CANCELLED:
					App.ToastMSG(LocalizationResourceManager.Current.GetValue("DoneOrCancelled"));
					App.SaveInJournal(LocalizationResourceManager.Current.GetValue("DoneOrCancelled") + $" for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
					break;
				case (long)ZenvoVanResultVal.ORDER_PENDED:
					App.ToastMSG(LocalizationResourceManager.Current.GetValue("OrderPended"));
					App.SaveInJournal(LocalizationResourceManager.Current.GetValue("OrderPended") + $" for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
					break;
				// Any code equal to none of the seven constants lands here. For example, with rv
				// 1234 the toast reads the localized Order text, then #1234, then the localized
				// HasUpdated text.
				default:
					// Success shows a plain, non-warning toast and is written to the journal.
					App.ToastMSG(LocalizationResourceManager.Current.GetValue("Order") + $" #{rv} " + LocalizationResourceManager.Current.GetValue("HasUpdated"), false);
					// Unlike the failure entries, this journal text is fixed English rather than a
					// localized resource.
					App.SaveInJournal($"Order #{rv} has been updated for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
					break;
			}
		}
	}
}
