/*
 * Backs a form for adding a login. It holds the server, username, password and auto-login values.
 * On Login it rejects a username and server pair already in the shared user list with a toast, or
 * else adds a new UserInfo. The new entry then becomes the active session: the shared
 * ClientService is logged out and switched, and the login form and flyout header are updated.
 * Finally the whole user list is written back to the local SQLite table.
 */
using Acr.UserDialogs;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Newtonsoft.Json;
using RestSharp;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows.Input;
using GarmeNix.CustomControls;
using GarmeNix.Responses;
using Xamarin.Forms.PancakeView;

namespace GarmeNix.ViewsModels
{
    public class AddClientViewModel : BaseViewModel
    {
        #region Commands

        /// <summary>
        /// Starts as the first configured server, or null when the list is empty.
        /// </summary>
        private Server _selectedServer = VertexAppManager.Instance.Servers.ServersList.FirstOrDefault();

        public ICommand SelectServerCommand { get; }
        #endregion


        /// <summary>
        /// Read once at construction from the server selected at that moment; later changes to the
        /// manager's selection are not followed.
        /// </summary>
        private string _ServerName = VertexAppManager.Instance.SelectedServer.CompanyName;

        private string _UsernameString;

        private bool _AutoLogin;

        private string _PasswordString;

        public AddClientViewModel()
        {
            SelectServerCommand = new Command(() => SelectServerClicked());

            LoginButtonCommand = new Command(Login);
        }

        private async void SelectServerClicked()
        {
            return;
        }

        #region Methods
        public void Login()
        {
            // A duplicate is an entry with the same Username and ServerName; the same username on
            // another server counts as new.
            UserInfo info = VertexAppManager.Instance.LoginViewModel.AllUsersInfoList
                 .Where(a => a.Username == UsernameString && a.ServerName == ServerName)
                 .FirstOrDefault();


            if (info == null)
            {
                UserInfo userInfo = new UserInfo
                {
                    AutoLogin = AutoLogin,
                    Username = UsernameString,
                    Password = PasswordString,
                    ServerName = ServerName,
                };

                VertexAppManager.Instance.ClientService.LoginViewModel.AllUsersInfoList.Add(userInfo);

                // Switching runs before the save so the IsCurrentLogin flags it sets are written
                // to the database too.
                RefreshingAndLogout(userInfo);
                RefreshUserInfoDatabase();

            }
            else
            {
                App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("ClientExist"));
                return;
            }
        }

        #endregion

        #region Bindings
        public ICommand LoginButtonCommand { get; }

        public Server SelectedServer
        {
            get => _selectedServer;
            set => SetProperty(ref _selectedServer, value);
        }

        public string ServerName
        {
            get => _ServerName;
            set => SetProperty(ref _ServerName, value);
        }

        public string UsernameString
        {
            get => _UsernameString;
            set => SetProperty(ref _UsernameString, value);
        }


        public bool AutoLogin
        {
            get => _AutoLogin;

            set => SetProperty(ref _AutoLogin, value);
        }

        public string PasswordString
        {
            get => _PasswordString;
            set => SetProperty(ref _PasswordString, value);
        }

        #endregion

        void RefreshingAndLogout(UserInfo selectedUser)
        {
            UserDialogs.Instance.ShowLoading("");
            // The server is matched by CompanyName against the user's ServerName.
            Server server = VertexAppManager.Instance.Servers.ServersList.Where(a => a.CompanyName == selectedUser.ServerName).FirstOrDefault();

            // Logout comes before ChangeLogin so the old session is ended before the new
            // credentials and server are applied.
            VertexAppManager.Instance.ClientService.IsLogining = true;
            VertexAppManager.Instance.ClientService.Logout();
            VertexAppManager.Instance.ClientService.ChangeLogin(selectedUser, server);
            VertexAppManager.Instance.ClientService.AccountSwitched = true;

            VertexAppManager.Instance.LoginViewModel.UsernameString = selectedUser.Username;
            VertexAppManager.Instance.LoginViewModel.PasswordString = selectedUser.Password;
            VertexAppManager.Instance.LoginViewModel.AutoLogin = selectedUser.AutoLogin;
            VertexAppManager.Instance.FlyoutPage1Flyout.CompanyLogo.Source = server.CompanyLogo;
            VertexAppManager.Instance.FlyoutPage1Flyout.CompanyName.Text = server.CompanyName;


            // Only entries matching both username and server get IsCurrentLogin true, and every
            // other entry is cleared; for example, adding bob on server A marks only that entry as
            // current.
            foreach (var item in VertexAppManager.Instance.LoginViewModel.AllUsersInfoList)
            {
                if (item.Username == selectedUser.Username && item.ServerName == selectedUser.ServerName)
                {
                    item.IsCurrentLogin = true;
                }
                else
                {
                    item.IsCurrentLogin = false;
                }
            }
        }

        /// <summary>
        /// Replaces the table contents rather than merging: all UserInfo rows are deleted and the
        /// full in-memory list is inserted, so the table mirrors the list without duplicate rows.
        /// </summary>
        void RefreshUserInfoDatabase()
        {
            VertexAppManager.Instance.DBConn.db.DeleteAll<UserInfo>();
            VertexAppManager.Instance.DBConn.db.InsertAll(VertexAppManager.Instance.ClientService.LoginViewModel.AllUsersInfoList);
            VertexAppManager.Instance.DBConn.db.Commit();
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            // Equal values return false without raising any notification or running onChanged.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            // onChanged runs after the field is stored and before listeners hear of the change.
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// This hides the inherited event, and OnPropertyChanged below raises both this one and the inherited one.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Collection notifications are raised only through OnCollectionChanged.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs changeAction)
        {
            CollectionChanged?.Invoke(this, changeAction);
        }

        protected new void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            base.OnPropertyChanged(propertyName);
        }
    }
}
