using System.Linq;
using MvvmHelpers;
using SQLite;

namespace GarmeNix
{
    /// <summary>
    /// A saved login: one row of the UsersInfoList table, kept per user name and server. The
    /// whole table is rewritten from LoginViewModel.AllUsersInfoList whenever the list changes.
    /// </summary>
    [Table("UsersInfoList")]
    public class UserInfo : ObservableObject
    {
        string username;
        public string Username
        {
            get => username;
            set => SetProperty(ref username, value);
        }

        string password;
        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        long accountID;
        [Column("AccountID")]
        public long AccountID
        {
            get => accountID;
            set => SetProperty(ref accountID, value);
        }

        /// <summary>
        /// The CompanyName of the server this login belongs to.
        /// </summary>
        string serverName;
        [Column("ServerName")]
        public string ServerName
        {
            get => serverName;
            set => SetProperty(ref serverName, value);
        }

        string fullName;
        public string FullName
        {
            get => fullName;
            set => SetProperty(ref fullName, value);
        }

        bool autoLogin;
        public bool AutoLogin
        {
            get => autoLogin;
            set => SetProperty(ref autoLogin, value);
        }

        bool isCurrentLogin;
        public bool IsCurrentLogin
        {
            get => isCurrentLogin;
            set => SetProperty(ref isCurrentLogin, value);
        }

        bool connected;
        public bool Connected
        {
            get => connected;
            set => SetProperty(ref connected, value);
        }

        bool otpEnabled;
        public bool OTPEnabled
        {
            get => otpEnabled;
            set => SetProperty(ref otpEnabled, value);
        }

        long balance;
        public long Balance
        {
            get => balance;
            set => SetProperty(ref balance, value);
        }

        string formattedBalance;
        public string FormattedBalance
        {
            get => formattedBalance;
            set => SetProperty(ref formattedBalance, value);
        }

        bool isDemo;
        public bool IsDemo
        {
            get => isDemo;
            set => SetProperty(ref isDemo, value);
        }

        bool isReadOnly;
        public bool IsReadOnly
        {
            get => isReadOnly;
            set => SetProperty(ref isReadOnly, value);
        }

        /// <summary>
        /// The logo addresses of this login's server, taken from the loaded server list; null when
        /// the server is not in it. Not stored.
        /// </summary>
        [Ignore]
        public string CompanyLogo => VertexAppManager.Instance.Servers?.ServersList.FirstOrDefault(s => s.CompanyName == ServerName)?.CompanyLogo;

        [Ignore]
        public string CompanyLogoBackup => VertexAppManager.Instance.Servers?.ServersList.FirstOrDefault(s => s.CompanyName == ServerName)?.CompanyLogoBackup;
    }
}
