/*
 * Manages the saved trading accounts, switching the live session between them and keeping the
 * account list on disk in step. The current account's fields are mirrored into bindable
 * properties, and AllUserinfo lists every other saved account, with the entry marked
 * IsCurrentLogin taken out. A switch starts in ChangedUserClicked, or in Login after a password
 * popup, or in ReloginUser. Each path runs RefreshingAndLogout, which logs out, logs in as the
 * chosen account and re-marks IsCurrentLogin. Each path also runs RefreshUserInfoDatabase, which
 * rewrites the whole UserInfo table. The state is shared through VertexAppManager.Instance, and
 * the UsersPage field must be set before any code path touches its popup or flags.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using SQLite;
using Syncfusion.ListView.XForms;
using GarmeNix;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarmeNix.ViewsModels
{
    public class UsersViewModel : BaseViewModel
    {
        /// <summary>
        /// Backs CurrentUser, and it is read directly by ReloginUser.
        /// </summary>
        UserInfo currentUser;
        string _selectedUser;
        /// <summary>
        /// The account picked in the list. It is set by ChangedUserClicked and read later by Login,
        /// so Login depends on a selection made earlier.
        /// </summary>
        UserInfo selectedUser;
        string _PasswordString;
        bool _AutoLogin;

        long _Balance;
        string _Username;
        long _AccountID;
        string _ServerName;
        string _FullName;
        string _CompanyLogo;
        string _CompanyLogoBackup;
        bool _isConnected;
        ObservableCollection<UserInfo> allUserinfo;
        public GarmeNix.Views.UsersPage UsersPage;


        /// <summary>
        /// Each assignment copies the account's details into the separate bound properties, so the
        /// page shows the new account's balance, names, logo and connection state.
        /// </summary>
        public UserInfo CurrentUser
        {
            get => currentUser;
            set
            {
                SetProperty(ref currentUser, value);

                Balance = currentUser.Balance;
                Username = currentUser.Username;
                AccountID = currentUser.AccountID;
                ServerName = currentUser.ServerName;
                FullName = currentUser.FullName;
                CompanyLogo = currentUser.CompanyLogo;
                CompanyLogoBackup = currentUser.CompanyLogoBackup;
                IsConnected = currentUser.Connected;


            }
        }
        public string selectedUserName
        {
            get => _selectedUser;
            set
            {
                SetProperty(ref _selectedUser, value);
            }
        }

        public string PasswordString
        {
            get => _PasswordString;
            set
            {
                SetProperty(ref _PasswordString, value);
            }

        }
        public bool AutoLogin
        {
            get => _AutoLogin;
            set
            {
                SetProperty(ref _AutoLogin, value);
            }
        }

        public long Balance
        {
            get => _Balance;
            set
            {
                SetProperty(ref _Balance, value);

            }
        }
        public string Username
        {
            get => _Username;
            set { SetProperty(ref _Username, value); }
        }

        public long AccountID
        {
            get => _AccountID;
            set
            {
                SetProperty(ref _AccountID, value);
            }
        }
        public string ServerName
        {
            get => _ServerName;
            set
            {
                SetProperty(ref _ServerName, value);
            }
        }
        public string FullName
        {
            get => _FullName;
            set
            {
                SetProperty(ref _FullName, value);
            }
        }
        public string CompanyLogo
        {
            get
            {
                return _CompanyLogo;
            }
            set
            {
                SetProperty(ref _CompanyLogo, value);
            }
        }
        public string CompanyLogoBackup
        {
            get
            {
                return _CompanyLogoBackup;
            }
            set
            {
                SetProperty(ref _CompanyLogoBackup, value);
            }
        }


        public bool IsConnected
        {
            get => _isConnected;
            set { SetProperty(ref _isConnected, value); }
        }


        public ObservableCollection<UserInfo> AllUserinfo
        {
            get => allUserinfo;
            set
            {
                SetProperty(ref allUserinfo, value);
            }
        }
        /// <summary>
        /// Reads the shared server list on every access, so it is not a snapshot.
        /// </summary>
        public List<Server> Servers { get => VertexAppManager.Instance.Servers.ServersList; }
        public ICommand ChangedUserCommand { get; }
        public ICommand AddClientCommand { get; }
        public ICommand DeleteUserCommand { get; }
        public ICommand LoginCommand { get; }


        /// <summary>
        /// Fills the list from the login view model's saved accounts, then removes the one marked
        /// as the current login. If no entry is marked, FirstOrDefault gives null and Remove finds
        /// nothing to remove.
        /// </summary>
        public UsersViewModel() : base()
        {

            CurrentUser = VertexAppManager.Instance.LoginViewModel.UserInfo;

            AllUserinfo = new ObservableCollection<UserInfo>(VertexAppManager.Instance.LoginViewModel.AllUsersInfoList);
            var user = AllUserinfo.Where(a => a.IsCurrentLogin).FirstOrDefault();

            AllUserinfo.Remove(user);

            ChangedUserCommand = new Command(ChangedUserClicked);
            AddClientCommand = new Command(AddClient);
            DeleteUserCommand = new Command(DeleteUserClicked);
            LoginCommand = new Command(Login);


        }

        /// <summary>
        /// The push is not animated, and it is not awaited.
        /// </summary>
        public void AddClient()
        {
            VertexAppManager.Instance.Navigation.PushAsync(new AddClientPage(),false);
        }

        /// <summary>
        /// Only runs after ChangedUserClicked has set selectedUser and opened the password popup.
        /// The credentials typed into the popup overwrite the selected entry before the switch
        /// happens.
        /// </summary>
        void Login()
        {
            this.selectedUser.Username = selectedUserName;
            this.selectedUser.Password = PasswordString;
            this.selectedUser.AutoLogin = AutoLogin;
            // Saved before the switch: the switch's login replies rewrite the same table on the
            // connection's thread, and marking the current login is theirs.
            RefreshUserInfoDatabase();
            RefreshingAndLogout(selectedUser);
            UsersPage.popup.IsVisible = false;
            UsersPage.popup.IsOpen = false;
        }

        /// <summary>
        /// Does nothing until a client service and a logged-in user exist. The demo and read-only
        /// flags are changed on the main thread, while the list refresh runs on the calling thread.
        /// </summary>
        public void SetUsername(Account account)
        {
            if (VertexAppManager.Instance.ClientService != null && VertexAppManager.Instance.LoginViewModel.UserInfo != null)
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => {
                    UsersPage.IsDemoVisible = account.IsDemo;
                    UsersPage.IsReadOnlyVisible = account.ReadOnly;
                });
                UpdateUserList();
            }
        }

        /// <summary>
        /// Empties the old collection before a new one is assigned, then drops the entry marked as
        /// the current login, the same way the constructor does.
        /// </summary>
        void UpdateUserList()
        {
            AllUserinfo.Clear();
            AllUserinfo = new ObservableCollection<UserInfo>(VertexAppManager.Instance.LoginViewModel.AllUsersInfoList);

            var user = AllUserinfo.Where(a => a.IsCurrentLogin).FirstOrDefault();

            AllUserinfo.Remove(user);

        }


        /// <summary>
        /// The command parameter is taken as the UserInfo to delete. After confirmation it is
        /// removed from both the page list and the shared list, and then the database is rewritten
        /// from the shared list.
        /// </summary>
        async void DeleteUserClicked(object obj)
        {
            if (await UserDialogs.Instance.ConfirmAsync(LocalizationResourceManager.Current.GetValue("DeleteUserTitle"), LocalizationResourceManager.Current.GetValue("DeleteUser"),
                    LocalizationResourceManager.Current.GetValue("Yes"), LocalizationResourceManager.Current.GetValue("No")))
            {
                var newUserInfo = obj as UserInfo;
                AllUserinfo.Remove(newUserInfo);
                VertexAppManager.Instance.ClientService.LoginViewModel.AllUsersInfoList.Remove(newUserInfo);
                RefreshUserInfoDatabase();
            }
        }

        /// <summary>
        /// The command parameter is taken as the list view, and its selected item becomes the
        /// target account.
        /// </summary>
        public void ChangedUserClicked(object obj)
        {
            var listView = obj as SfListView;
            selectedUser = listView.SelectedItem as UserInfo;
            selectedUserName = selectedUser.Username;
            // The try block only wraps the queueing of the work. An exception thrown inside the
            // lambda happens later on the main thread and is not caught here.
            try
            {
                Device.BeginInvokeOnMainThread(() => {
                    if (VertexAppManager.Instance.QuoteViewModel != null)
                        VertexAppManager.Instance.QuoteViewModel.IsPopupVisible = false;
                    // Without auto-login, the password popup is shown and Login carries on from
                    // there. With auto-login, the stored credentials are used at once.
                    if (!selectedUser.AutoLogin)
                    {
                        UsersPage.popup.Show();
                    }
                    else
                    {
                        RefreshUserInfoDatabase();
                        RefreshingAndLogout(selectedUser);
                    }
                });
            }
            catch (Exception) { }

            // Clearing the selection right away is harmless, because the queued lambda reads the
            // selectedUser field, not the list view's selection.
            listView.SelectedItem = null;

        }

        /// <summary>
        /// Acts only when the current account is disconnected. The prompt is shown on the main
        /// thread, and failures from that queueing are passed to TrackError.
        /// </summary>
        public void ReloginUser()
        {
            try
            {
                if (!currentUser.Connected)
                {
                    Device.BeginInvokeOnMainThread(async () => {
                        if (VertexAppManager.Instance.QuoteViewModel != null)
                            VertexAppManager.Instance.QuoteViewModel.IsPopupVisible = false;
                        if (!currentUser.AutoLogin)
                        {
                            var config = new PromptConfig
                            {
                                InputType = InputType.Password,
                                OkText = "Login",
                                CancelText = "Cancel",
                                Title = "",
                                Message = "Enter Password",
                            };
                            var result = await UserDialogs.Instance.PromptAsync(config);
                            if (result.Ok)
                            {
                                // A blank or whitespace-only password is rejected with a toast,
                                // and no switch happens.
                                if (result.Text.Trim() == "")
                                {
                                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("PasswordEmpty"));
                                }
                                else
                                {
                                    // The account is switched first and saved afterwards, the
                                    // reverse of the order used in Login.
                                    currentUser.Password = result.Text;
                                    RefreshingAndLogout(currentUser);
                                    RefreshUserInfoDatabase();
                                }

                            }
                        }
                        else
                        {
                            RefreshingAndLogout(currentUser);
                            RefreshUserInfoDatabase();
                        }
                    });
                }
            }
            catch (Exception e)
            {
                VertexAppManager.Instance.TrackError(e);
            }
        }

        /// <summary>
        /// Shows a loading dialog with no text, which this method does not hide. The server is the
        /// first one whose CompanyName equals the account's ServerName.
        /// </summary>
        void RefreshingAndLogout(UserInfo selectedUser)
        {
            UserDialogs.Instance.ShowLoading("");
            var selectedServer = VertexAppManager.Instance.Servers.ServersList.FirstOrDefault(a => a.CompanyName == selectedUser.ServerName);
            // IsLogining is set before the logout, so the client service can tell that this logout
            // is part of a switch.
            VertexAppManager.Instance.ClientService.IsLogining = true;
            VertexAppManager.Instance.ClientService.Logout();

            VertexAppManager.Instance.ClientService.ChangeLogin(selectedUser, selectedServer);

            VertexAppManager.Instance.ClientService.AccountSwitched = true;
            VertexAppManager.Instance.LoginViewModel.UsernameString = selectedUser.Username;
            VertexAppManager.Instance.LoginViewModel.PasswordString = selectedUser.Password;
            VertexAppManager.Instance.LoginViewModel.AutoLogin = selectedUser.AutoLogin;
            VertexAppManager.Instance.FlyoutPage1Flyout.CompanyLogo.Source = selectedServer.CompanyLogo;
            VertexAppManager.Instance.FlyoutPage1Flyout.CompanyName.Text = selectedServer.CompanyName;


            // CurrentUser is set here, and again further down from LoginViewModel.UserInfo, so the
            // bound fields come from the same object the login view model holds.
            CurrentUser = selectedUser;

            VertexAppManager.Instance.LoginViewModel.UserInfo = CurrentUser;

            foreach (var item in VertexAppManager.Instance.LoginViewModel.AllUsersInfoList)
            {
                // An account counts as current only when both the username and the server match.
                // Every other entry is cleared, so at most matching entries stay marked.
                if (item.Username == selectedUser.Username && item.ServerName == selectedUser.ServerName)
                    item.IsCurrentLogin = true;
                else
                    item.IsCurrentLogin = false;
            }

            // A new collection is built and assigned, rather than the existing one being edited.
            // The entry just marked current is left out, as in the constructor.
            var users = new ObservableCollection<UserInfo>();
            foreach (var item in VertexAppManager.Instance.LoginViewModel.AllUsersInfoList)
            {
                users.Add(item);
            }
            var user = users.Where(a => a.IsCurrentLogin).FirstOrDefault();
            users.Remove(user);
            AllUserinfo = users;
            VertexAppManager.Instance.CurrentUserData = selectedUser;
            VertexAppManager.Instance.LoginViewModel.UserInfo = selectedUser;
            CurrentUser = VertexAppManager.Instance.LoginViewModel.UserInfo;
            // The flyout page is replaced, and the logo and company name are then assigned again
            // after the new flyout is created.
            VertexAppManager.Instance.FlyoutPage1.Flyout = new FlyoutPage1Flyout();
            VertexAppManager.Instance.FlyoutPage1Flyout.CompanyLogo.Source = selectedServer.CompanyLogo;
            VertexAppManager.Instance.FlyoutPage1Flyout.CompanyName.Text = selectedServer.CompanyName;
        }

        /// <summary>
        /// Deletes every UserInfo row and inserts the whole shared list, so the table always ends
        /// up exactly matching the in-memory list. For that reason it must run after any change to
        /// that list.
        /// </summary>
        void RefreshUserInfoDatabase()
        {
            VertexAppManager.Instance.DBConn.db.DeleteAll<UserInfo>();
            VertexAppManager.Instance.DBConn.db.InsertAll(VertexAppManager.Instance.ClientService.LoginViewModel.AllUsersInfoList, typeof(UserInfo));
            VertexAppManager.Instance.DBConn.db.Commit();
        }


        /// <summary>
        /// Has no work to do when a callback arrives.
        /// </summary>
        public override void OnCallBack()
        {

        }

    }
}
