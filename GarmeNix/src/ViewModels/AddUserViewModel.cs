/*
 * Adds another saved account and switches the session to it. Login looks for an existing entry
 * with the same username and server in the shared user list. If none is found, it appends a new
 * UserInfo and rewrites the whole UserInfo table from that list. It then logs out, makes the new
 * user current, asks the client service to log in against the matching server, and copies the
 * credentials into the shared login view model. Finally it updates the flyout header and flags
 * which list entry is the current login. Choosing a server pushes SelectServerPage with this view
 * model.
 */
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows.Input;
using GarmeNix.Responses;
using GarmeNix.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using System.Linq;
using Acr.UserDialogs;
using Newtonsoft.Json;

namespace GarmeNix.ViewModels
{
    public class AddUserViewModel : BaseViewModel
    {
        public AddUserViewModel()
        {
            // The login button runs Login synchronously; Login performs the duplicate check and
            // the account switch.
            LoginButtonCommand = new Command(() => Login());
            SelectServerCommand = new Command(() => SelectServerClicked());
        }
        public LoginViewModel LoginViewModel { set; get; }
        public ICommand CreateButtonCommand { get; }

        public ICommand LoginButtonCommand { get; }
        public ICommand SelectServerCommand { get; }

        #region Properties
        private string _UsernameString;
        public string UsernameString
        {
            set => SetProperty(ref _UsernameString, value);
            get => _UsernameString;
        }

        private bool _AutoLogin;
        public bool AutoLogin
        {
            get => _AutoLogin;
            set
            {
                SetProperty(ref _AutoLogin, value);
            }
        }
        private string _PasswordString;
        public string PasswordString
        {
            get => _PasswordString;
            set
            {
                SetProperty(ref _PasswordString, value);
            }
        }
        private string fullname = "";
        public string FullName
        {
            get { return fullname; }
            set
            {
                SetProperty(ref fullname, value);
            }
        }
        private bool _isEnabled = true;
        public bool isEnabled
        {
            get { return _isEnabled; }
            set
            {
                SetProperty(ref _isEnabled, value);
            }
        }
        private string country = "";
        public string Country
        {
            get { return country; }
            set
            {
                SetProperty(ref country, value);
            }
        }
        private string deposit;
        public string Deposit
        {
            get { return deposit; }
            set
            {
                SetProperty(ref deposit, value);
            }
        }
        private string address;
        public string Address
        {
            get { return address; }
            set
            {
                SetProperty(ref address, value);
            }
        }
        private string phone;
        public string Phone
        {
            get { return phone; }
            set
            {
                SetProperty(ref phone, value);
            }
        }
        private string email;
        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }
        /// <summary>
        /// Seeded once from the shared login view model when this object is built. Later changes on
        /// either side are not copied across.
        /// </summary>
        private Server _selectedServer = VertexAppManager.Instance.LoginViewModel.SelectedServer;
        public Server SelectedServer
        {
            get => _selectedServer;
            set => SetProperty(ref _selectedServer, value);
        }
        #endregion
        /// <summary>
        /// Select Server
        /// </summary>
        private async void SelectServerClicked()
        {
            await VertexAppManager.Instance.Navigation.PushAsync(new SelectServerPage(this));
        }

        //Method to check email format is correct or not.
        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        private async Task LoginButtonClicked()
        {
            await VertexAppManager.Instance.Navigation.PopAsync();

        }

        public void Login()
        {
            // A match needs both the username and the server's CompanyName. The same username on a
            // different server therefore counts as a new account.
            UserInfo user = VertexAppManager.Instance.LoginViewModel.AllUsersInfoList.Where(a => a.Username == UsernameString && a.ServerName == SelectedServer.CompanyName).FirstOrDefault();
            if (user==null)
            {
                // IsCurrentLogin is not set here; RefreshingAndLogout sets it for the whole list
                // after the switch.
                user = new UserInfo()
                {
                    AutoLogin = AutoLogin,
                    Username = UsernameString,
                    Password = PasswordString,
                    ServerName = SelectedServer.CompanyName,
                };
                // The user is appended through ClientService.LoginViewModel, while the duplicate
                // lookup above reads VertexAppManager.Instance.LoginViewModel.
                VertexAppManager.Instance.ClientService.LoginViewModel.AllUsersInfoList.Add(user);
                // Saved before the switch: the switch's login replies rewrite the same table on the
                // connection's thread.
                RefreshUserInfoDatabase();
                RefreshingAndLogout(user);
            }
            else
            {
                // For an existing username and server pair, only a localized toast is shown; the
                // list, the database and the session stay unchanged.
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientExist"), false);
            }
        }



        private void RefreshingAndLogout(UserInfo selectedUser)
        {
            // The loading overlay is shown here and is not hidden anywhere in this class.
            UserDialogs.Instance.ShowLoading("",null);
            // The server is looked up again by the user record's ServerName rather than taken from
            // SelectedServer. FirstOrDefault gives null if no server has that CompanyName.
            var selectedServer = VertexAppManager.Instance.Servers.ServersList.FirstOrDefault(a => a.CompanyName == selectedUser.ServerName);
            // IsLogining is raised before Logout and ChangeLogin run. AccountSwitched is set only
            // after ChangeLogin has been called.
            VertexAppManager.Instance.ClientService.IsLogining = true;
            VertexAppManager.Instance.ClientService.Logout();
            // The login's reply marks and fills the current user, so the new one is made current first.
            VertexAppManager.Instance.CurrentUserData = selectedUser;
            VertexAppManager.Instance.LoginViewModel.UserInfo = selectedUser;
            VertexAppManager.Instance.ClientService.ChangeLogin(selectedUser,selectedServer);
            VertexAppManager.Instance.ClientService.AccountSwitched = true;

            // Copying the credentials into the shared login view model makes its fields show the
            // account that was just switched to.
            VertexAppManager.Instance.LoginViewModel.UsernameString = selectedUser.Username;
            VertexAppManager.Instance.LoginViewModel.PasswordString = selectedUser.Password;
            VertexAppManager.Instance.LoginViewModel.AutoLogin = selectedUser.AutoLogin;

            //Update Flyout's Company Logo.
            VertexAppManager.Instance.FlyoutPage1Flyout.CompanyLogo.Source = selectedServer.CompanyLogo;
            VertexAppManager.Instance.FlyoutPage1Flyout.CompanyName.Text = selectedServer.CompanyName;
            // The flyout's username comes from the data buffer's CurrentAccount, not from
            // selectedUser.
            VertexAppManager.Instance.FlyoutPage1Flyout.SetUsername(VertexAppManager.Instance.DataBuffer.CurrentAccount);

            // Every entry with the same username and server pair is flagged as the current login,
            // and every other entry is cleared. After a successful Login, that is normally only
            // the entry just added.
            foreach (var userItem in VertexAppManager.Instance.LoginViewModel.AllUsersInfoList)
            {
                if (userItem.Username == selectedUser.Username && userItem.ServerName == selectedUser.ServerName)
                {
                    userItem.IsCurrentLogin = true;
                }
                else
                {
                    userItem.IsCurrentLogin = false;
                }
            }
        }

        /// <summary>
        /// Deleting before inserting keeps the table an exact copy of the in-memory list. Inserting
        /// without the delete would add a second row for every user already stored. The final
        /// Commit saves the result.
        /// </summary>
        private void RefreshUserInfoDatabase()
        {
            VertexAppManager.Instance.DBConn.db.DeleteAll<UserInfo>();
            VertexAppManager.Instance.DBConn.db.InsertAll(VertexAppManager.Instance.ClientService.LoginViewModel.AllUsersInfoList);
            VertexAppManager.Instance.DBConn.db.Commit();
        }

        /// <summary>
        /// Required by the abstract base class; this view model does nothing on callback.
        /// </summary>
        public override void OnCallBack()
        {
        }
    }
}
