/*
 * Backs a compose-mail page that sends to client usernames or to departments. SelectDeptCommand
 * gathers the selected departments into a comma-separated name list for display and a matching ID
 * list. SendMailCommand checks the fields in order and reports only the first failure, as a toast
 * and a journal entry. It then sends to usernames or department IDs according to
 * SelectedSenderType.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows.Input;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarmeNix.ViewsModels
{
	public class SendMailViewModel : BaseViewModel
	{
		#region variable
		/// <summary>
		/// The localized "Clients" or "Depts" text, as the receivers-type sheet sets it.
		/// </summary>
		private string _selectedSenderType = LocalizationResourceManager.Current.GetValue("Clients");
		private string _senderUsernames;
		private bool _isPopupVisible;
		/// <summary>
		/// Filled by whoever loads departments; GetSelectedDept reads IsSelected on each entry.
		/// </summary>
		private ObservableCollection<Departement> _departments = new ObservableCollection<Departement>();
		private string _DeptIds;
		private string _subject;
		private string _message;
		private Departement _selectedDepartment;
		#endregion
		#region Properties
		public string SenderUsernames { get => this._senderUsernames; set => this.SetProperty<string>(ref this._senderUsernames, value, "SenderUsernames", null); }
		public bool IsPopupVisible { get => this._isPopupVisible; set => this.SetProperty<bool>(ref _isPopupVisible, value, "IsPopupVisible", null); }
		public string DeptIds { get => this._DeptIds; set => this.SetProperty<string>(ref this._DeptIds, value, "DeptIds", null); }
		public string Subject { get => this._subject; set => this.SetProperty<string>(ref this._subject, value, "Subject", null); }
		public string Message { get => this._message; set => this.SetProperty<string>(ref this._message, value, "Message", null); }
		public string SelectedSenderType { get => this._selectedSenderType; set => this.SetProperty<string>(ref _selectedSenderType, value, "SelectedSenderType"); }
		public Departement SelectedDepartment { get => this._selectedDepartment; set => this.SetProperty<Departement>(ref _selectedDepartment, value, "SelectedDepartment", null); }
		public ObservableCollection<Departement> Departments { get => this._departments; set => this.SetProperty<ObservableCollection<Departement>>(ref this._departments, value, "Departments", null); }

		#endregion

		public ICommand SendMailCommand { get; }
		public ICommand SelectDeptCommand { get; }

		public SendMailViewModel()
		{
			SendMailCommand = new Command(ExecuteSendMail);
			SelectDeptCommand = new Command(GetSelectedDept);
		}

		private void GetSelectedDept()
		{
			// Only adds. A department unselected later stays in both SenderUsernames and DeptIds.
			for (int i = 0; i < Departments.Count; i++)
			{
				if (Departments[i].IsSelected)
				{
					if (string.IsNullOrEmpty(this.SenderUsernames))
					{
						this.SenderUsernames = Departments[i].Name ?? "";
						this.DeptIds = Departments[i].ID.ToString() ?? "";
					}
					else if (!("," + this.SenderUsernames.Trim().Replace(", ", ",") + ",").Contains("," + Departments[i].Name + ","))
					{
						this.SenderUsernames += ", " + Departments[i].Name;
						// IDs are appended in the same order as the names; only names are checked
						// for duplicates.
						this.DeptIds += ", " + Departments[i].ID.ToString();
					}
				}
			}
		}

		/// <summary>
		/// Sends the mail; the server's reply (HandleSendMailRequest) pops the page.
		/// </summary>
		private void ExecuteSendMail(object obj)
		{
			// Without internet access it returns with no toast or journal entry.
			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				return;
			}
			if (string.IsNullOrEmpty(SenderUsernames))
			{
				App.ToastMSG(LocalizationResourceManager.Current.GetValue("SenderUsernameEmpty"), true, false);
				App.SaveInJournal("Enter sender's username before sending new Email for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
				return;
			}
			else if (SelectedSenderType != LocalizationResourceManager.Current.GetValue("Clients") && string.IsNullOrEmpty(DeptIds))
			{
				SenderUsernames = string.Empty;
				App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidDept"), true, false);
				App.SaveInJournal("Cannot send email, Invalid Department for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
				return;
			}
			else if (string.IsNullOrEmpty(Subject))
			{
				App.ToastMSG(LocalizationResourceManager.Current.GetValue("EmptySubject"), true, false);
				App.SaveInJournal("Subject is Empty for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
				return;
			}
			else if (string.IsNullOrEmpty(Message))
			{
				App.ToastMSG(LocalizationResourceManager.Current.GetValue("EmptyMsg"), true, false);
				App.SaveInJournal("Message is Empty for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
				return;
			}

			// For Clients the SenderUsernames text is sent; any other type sends DeptIds instead.
			if (SelectedSenderType == LocalizationResourceManager.Current.GetValue("Clients"))
			{
				VertexAppManager.Instance.ClientService.SendMailToUN(SenderUsernames, Subject, Message);
			}
			else
			{
				VertexAppManager.Instance.ClientService.SendMailToDept(DeptIds, Subject, Message);
			}

			// The success toast appears as soon as the request is handed to ClientService, before
			// any server reply.
			App.ToastMSG(LocalizationResourceManager.Current.GetValue("EmailSent"), false, false);
			App.SaveInJournal("Mail Sent for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
		}

		#region CallBack handling
		public override void OnCallBack()
		{
		}
		#endregion
	}
}
