/*
 * Runs the login screen. Bindable properties hold the chosen server, the saved accounts and the
 * typed credentials, and the screen's commands become navigation or a login attempt. Setting
 * SelectedServer saves the server and sizes the account-creation buttons from the bound page. It
 * then reloads saved accounts from the local database on a background task and fills the username
 * and password fields. A login goes through LoginButtonClicked, an optional fingerprint check,
 * then DirectLogin. DirectLogin validates input, marks one account as current, rewrites the whole
 * UserInfo table and opens a ClientSession.
 */
using Acr.UserDialogs;
using MvvmHelpers;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace GarmeNix.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for UserInfo, the account whose credentials fill the fields; both the
        /// SelectedServer setter and DirectLogin assign it.
        /// </summary>
        UserInfo test;
        public UserInfo UserInfo
        {
            get { return test; }
            set
            {
                SetProperty(ref test, value);
            }
        }

        /// <summary>
        /// Saved accounts for every server, read from the database. The DeleteAll/InsertAll writes
        /// rebuild the table from this list, so an entry missing here disappears from the table on
        /// the next write.
        /// </summary>
        public List<UserInfo> AllUsersInfoList;

        ObservableCollection<UserInfo> serverusersinfolist;
        /// <summary>
        /// Only the accounts whose ServerName equals the selected server's CompanyName; rebuilt
        /// each time SelectedServer is set, and DirectLogin looks up the typed username here.
        /// </summary>
        public ObservableCollection<UserInfo> ServerUsersInfoList
        {
            get
            {
                return serverusersinfolist;
            }
            set
            {
                SetProperty(ref serverusersinfolist, value);
            }
        }

        bool isHybridSolServerSelected;
        public bool IsHybridSolServerSelected
        {
            get { return isHybridSolServerSelected; }
            set
            {
                SetProperty(ref isHybridSolServerSelected, value);
            }
        }

        /// <summary>
        /// On iOS only the build number is shown; Android and other platforms show version then
        /// build in parentheses, e.g. "Version 1.2 (Build 15)" with the localized words.
        /// </summary>
        public string Version
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        return LocalizationResourceManager.Current["Version"] + " " + VersionTracking.CurrentBuild;
                    case Device.Android:
                        return LocalizationResourceManager.Current["Version"] + " " + VersionTracking.CurrentVersion + " (" + LocalizationResourceManager.Current["Build"]+" "+VersionTracking.CurrentBuild + ")";
                    default:
                        return LocalizationResourceManager.Current["Version"] + " " + VersionTracking.CurrentVersion + " (" + LocalizationResourceManager.Current["Build"] + " " + VersionTracking.CurrentBuild + ")";
                }
            }
        }

        string usernamestring = "";
        public string UsernameString
        {
            get { return usernamestring; }
            set
            {
                SetProperty(ref usernamestring, value);
                // Clearing the username also clears the password; a non-empty username leaves the
                // password untouched.
                if (String.IsNullOrEmpty(value))
                {
                    PasswordString = value;
                }
            }
        }

        private string passwordstring = "";
        public string PasswordString
        {
            get { return passwordstring; }
            set { SetProperty(ref passwordstring, value); }
        }

        private string loadingmsg;
        public string LoadingMsg
        {
            get { return loadingmsg; }
            set { SetProperty(ref loadingmsg, value); }
        }

        private bool loading;
        public bool Loading
        {
            get { return loading; }
            set { SetProperty(ref loading, value); }
        }

        private bool autologin;
        public bool AutoLogin
        {
            get { return autologin; }
            set
            {
                SetProperty(ref autologin, value);
            }
        }

        public ICommand LoginButtonCommand { get; }
        public ICommand DemoButtonCommand { get; }
        public ICommand RealAccountButtonCommand { get; }
        public ICommand SelectServerCommand { get; }

        bool _isServerSelected = false;
        public bool IsServerSelected
        {
            get { return _isServerSelected; }
            set { SetProperty(ref _isServerSelected, value); }
        }

        private Server selectederver;
        public Server SelectedServer
        {
            get
            {
                return selectederver;
            }
            set
            {
                // A null value only clears IsServerSelected and the field; every other step below
                // needs a real server.
                if (value != null)
                {
                    SetProperty(ref selectederver, value);
                    // Stored as JSON under the "SelectedServer" preference, so the choice survives
                    // a restart.
                    App.SavePreferences("SelectedServer", JsonConvert.SerializeObject(value));

                    IsServerSelected = true;
                    // page stays null until the view assigns it; without it the widths are not
                    // recalculated and the buttons keep their earlier width requests.
                    if (page != null)
                    {
                        // With both options each button gets half the section minus 6, e.g. width
                        // 300 gives 144 per button, leaving 12 between and around them; a single
                        // option takes the full width.
                        if (value.CanCreateRealAccount && value.CreateDemo)
                        {
                            DemoWidthRequest = (page.createaccountsection.Width / 2) - 6;
                            LiveWidthRequest = (page.createaccountsection.Width / 2) - 6;
                        }
                        else if (value.CanCreateRealAccount)
                        {
                            LiveWidthRequest = page.createaccountsection.Width;
                        }
                        else if (value.CreateDemo)
                        {
                            DemoWidthRequest = page.createaccountsection.Width;
                        }
                    }

                    // Read synchronously so the Count check inside the task sees the database
                    // contents; the task reads the table again before filtering.
                    AllUsersInfoList = VertexAppManager.Instance.DBConn.SelectUsernames();
                    // The setter returns before this task finishes, so code that reads
                    // ServerUsersInfoList, UserInfo or the credential fields right after setting
                    // SelectedServer may still see the previous server's values.
                    Task.Run(() =>
                    {
                        if (AllUsersInfoList.Count > 0)
                        {
                            /// get userinfo list from database
                            AllUsersInfoList = VertexAppManager.Instance.DBConn.SelectUsernames();

                            if (ServerUsersInfoList != null)
                            {
                                // A collection that is already bound is refilled on the main
                                // thread because the UI observes it. The FirstOrDefault below reads
                                // AllUsersInfoList, so it does not depend on this refill.
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    // clear list
                                    ServerUsersInfoList.Clear();
                                    // select users of the selected server
                                    foreach (var item in AllUsersInfoList.FindAll(ui => ui.ServerName == value.CompanyName))
                                    {
                                        ServerUsersInfoList.Add(item);
                                    }
                                });
                            }
                            else
                            {
                                // The first fill assigns a new collection through the property, so
                                // bindings receive a change notification instead of an
                                // item-by-item update.
                                ServerUsersInfoList = new ObservableCollection<UserInfo>(AllUsersInfoList.FindAll(ui => ui.ServerName == value.CompanyName));
                            }

                            // Picks this server's entry flagged IsCurrentLogin; null when none is
                            // flagged, which empties both fields further down.
                            UserInfo = AllUsersInfoList.FirstOrDefault(x => x.ServerName == value.CompanyName && x.IsCurrentLogin == true);
                        }
                        else
                        {
                            // Reached only when the table has no rows; a fresh empty collection is
                            // bound for this server.
                            ServerUsersInfoList = new ObservableCollection<UserInfo>();

                            // try getting un-encrypted login data
                            Boolean.TryParse(App.ReadPreferences("AutoLogin"), out Boolean isAutoLogin);
                            // If the "Username" preference is empty, nothing is migrated and
                            // UserInfo keeps whatever value it already had.
                            if (!string.IsNullOrEmpty(App.ReadPreferences("Username")))
                            {
                                UserInfo = new UserInfo()
                                {
                                    AutoLogin = isAutoLogin,
                                    Username = App.ReadPreferences("Username"),
                                    Password = App.ReadPreferences("Password"),
                                    ServerName = value.CompanyName,
                                };

                                AllUsersInfoList.ForEach(item => { item.IsCurrentLogin = false; });
                                ServerUsersInfoList.ToList().ForEach(item => { item.IsCurrentLogin = false; });

                                AllUsersInfoList.Add(UserInfo);
                                ServerUsersInfoList.Add(UserInfo);

                                // The table is replaced wholesale: delete every row, insert the
                                // in-memory list in one transaction, then commit. The delete
                                // handler and DirectLogin use the same three steps.
                                VertexAppManager.Instance.DBConn.db.DeleteAll<UserInfo>();
                                VertexAppManager.Instance.DBConn.db.InsertAll(AllUsersInfoList, typeof(UserInfo), true);
                                VertexAppManager.Instance.DBConn.db.Commit();
                            }
                        }

                        // The password is restored only for an account saved with AutoLogin;
                        // otherwise the user must type it again.
                        if (UserInfo != null)
                        {
                            UsernameString = UserInfo.Username;
                            if (UserInfo.AutoLogin)
                            {
                                PasswordString = UserInfo.Password;
                            }
                            else
                            {
                                PasswordString = string.Empty;
                            }
                        }
                        else
                        {
                            UsernameString = string.Empty;
                            PasswordString = string.Empty;
                        }
                    });

                    // Runs right away on the calling thread, before the background task completes;
                    // the flag can only be true for servers that allow real accounts and whose
                    // CompanyName equals the fixed name in the comparison.
                    if (SelectedServer.CanCreateRealAccount)
                    {
                        IsHybridSolServerSelected = (SelectedServer.CompanyName == "Hybrid Solutions DEMO");
                    }
                    else
                    {
                        IsHybridSolServerSelected = false;
                    }
                }
                else
                {
                    // No preference is written here, so the last saved server stays in
                    // preferences.
                    IsServerSelected = false;
                    SetProperty(ref selectederver, value);
                }
            }
        }

        bool isunempty;
        /// <summary>
        /// Set by DirectLogin, as are IsPWEmpty and IsServerEmpty, so the view can mark which input
        /// is missing.
        /// </summary>
        public bool IsUNEmpty
        {
            get { return isunempty; }
            set
            {
                SetProperty(ref isunempty, value);
            }
        }

        double livewidthrequest;
        /// <summary>
        /// Computed, like DemoWidthRequest, from the page's account section width in the
        /// SelectedServer setter.
        /// </summary>
        public double LiveWidthRequest
        {
            get { return livewidthrequest; }
            set
            {
                SetProperty(ref livewidthrequest, value);
            }
        }

        double demowidthrequest;
        public double DemoWidthRequest
        {
            get { return demowidthrequest; }
            set
            {
                SetProperty(ref demowidthrequest, value);
            }
        }

        bool isserverempty;
        public bool IsServerEmpty
        {
            get { return isserverempty; }
            set
            {
                SetProperty(ref isserverempty, value);
            }
        }

        bool ispwempty;
        public bool IsPWEmpty
        {
            get { return ispwempty; }
            set
            {
                SetProperty(ref ispwempty, value);
            }
        }

        /// <summary>
        /// Assigned from outside this class; the only use here is reading
        /// createaccountsection.Width.
        /// </summary>
        internal LoginPage page;

        /// <summary>
        /// FavoriteCommand and DeleteButtonCommand are not built here; each read of those
        /// properties creates a new Command.
        /// </summary>
        public LoginViewModel()
        {
            LoginButtonCommand = new Command(() => LoginButtonClicked());
            SelectServerCommand = new Command(() => SelectServerClicked());
            DemoButtonCommand = new Command(() => CreateDemoClicked());
            RealAccountButtonCommand = new Command(() => RealAccountClicked());
        }

        /// <summary>
        /// With no server chosen, shows and journals a prompt. Otherwise, if the manager's
        /// SelectedServer has a real-account URL, it opens the account page with this view model's
        /// server URL; if not, it opens the request page.
        /// </summary>
        public void RealAccountClicked()
        {
            if (selectederver == null)
            {
                App.ToastMSG(LocalizationResourceManager.Current["SelectServer"], true);
                App.SaveInJournal(LocalizationResourceManager.Current["SelectServer"]);
            }
            else
            {
                if (!string.IsNullOrEmpty(VertexAppManager.Instance.SelectedServer.CreateRealAccountURL)) VertexAppManager.Instance.Navigation.PushAsync(new CreateAccountPage(selectederver.CreateRealAccountURL));
                else VertexAppManager.Instance.Navigation.PushAsync(new RequestCreateAccountPage());
            }
        }

        /// <summary>
        /// Removes the account from both lists, then rewrites the whole table from AllUsersInfoList
        /// and commits.
        /// </summary>
        void DeleteButtonClicked(UserInfo userinfo)
        {
            ServerUsersInfoList.Remove(userinfo);
            AllUsersInfoList.Remove(userinfo);
            VertexAppManager.Instance.DBConn.db.DeleteAll<UserInfo>();
            VertexAppManager.Instance.DBConn.db.InsertAll(AllUsersInfoList, typeof(UserInfo), true);
            VertexAppManager.Instance.DBConn.db.Commit();
        }

        /// <summary>
        /// Routes to the same removal handler as DeleteButtonCommand.
        /// </summary>
        public ICommand FavoriteCommand
        {
            get
            {
                return new Command<UserInfo>(userinfo => { DeleteButtonClicked(userinfo); });
            }
        }

        public ICommand DeleteButtonCommand
        {
            get
            {
                return new Command<UserInfo>(userinfo => { DeleteButtonClicked(userinfo); });
            }
        }

        async void SelectServerClicked()
        {
            // Hands this view model to the server list page.
            await VertexAppManager.Instance.Navigation.PushAsync(new SelectServerPage(this));
        }

        /// <summary>
        /// Requires a chosen server, like RealAccountClicked, and passes both the server and this
        /// view model to the demo page.
        /// </summary>
        public async void CreateDemoClicked()
        {
            if (selectederver == null)
            {
                App.ToastMSG(LocalizationResourceManager.Current["SelectServer"], true);
                App.SaveInJournal(LocalizationResourceManager.Current["SelectServer"]);
            }
            else
            {
                await VertexAppManager.Instance.Navigation.PushAsync(new CreateDemoPage(selectederver, this));
            }
        }

        /// <summary>
        /// The fingerprint path is taken only when a sensor is available without fallback,
        /// AutoLogin is on and the "IsFingerprintEnabled" preference equals "true" in any case.
        /// Every other combination goes straight to DirectLogin.
        /// </summary>
        async void LoginButtonClicked()
        {
            if (await CrossFingerprint.Current.IsAvailableAsync(false))
            {
                if (AutoLogin && string.Equals(App.ReadPreferences("IsFingerprintEnabled"), "true", StringComparison.OrdinalIgnoreCase))
                {
                    AskForFingerprintLogin();
                    return;
                }
            }

            DirectLogin();
        }

        async void AskForFingerprintLogin()
        {
            // Empty fields stop here, before the biometric prompt appears.
            if (String.IsNullOrEmpty(UsernameString.Trim()) || String.IsNullOrEmpty(PasswordString.Trim()))
            {
                App.ToastMSG(LocalizationResourceManager.Current["EmptyUsernamePassword"], true);
                App.SaveInJournal(LocalizationResourceManager.Current["EmptyUsernamePassword"]);
                return;
            }

            var auth = await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration(LocalizationResourceManager.Current["Biometric"], LocalizationResourceManager.Current["UseBiometric"]));

            if (auth.Authenticated)
            {
                DirectLogin();
            }
            else
            {
                // On a failed scan the main page is replaced by a new LoginPage and
                // "IsFingerprintEnabled" is set to "false", so the next tap skips the fingerprint
                // path.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                    App.SaveInJournal("Can't Authenticate your Identification");
                    App.ToastMSG(LocalizationResourceManager.Current["CantAuthenticate"], true);
                    App.SavePreferences("IsFingerprintEnabled", "false");
                });
                App.ToastMSG(LocalizationResourceManager.Current["CantAuthenticate"], true);
                App.SaveInJournal("Can't Authenticate your Identification");
            }
        }

        /// <summary>
        /// Checks run in a set order: a chosen server, the manager's server, the update prompt,
        /// empty fields, the in-progress guard, connectivity. Only then come account bookkeeping,
        /// the database write and the session. Any exception in the try block is tracked and shown
        /// as an alert.
        /// </summary>
        private async void DirectLogin()
        {
            string URI;
            try {
            if (selectederver == null)
            {
                App.ToastMSG(LocalizationResourceManager.Current["SelectServer"], true);
                App.SaveInJournal(LocalizationResourceManager.Current["SelectServer"]);
                IsServerEmpty = true;
                return;
            }

            if(VertexAppManager.Instance.SelectedServer == null) {
                App.ToastMSG("Unable to find server", true);
                return;
            }

            // A negative CurrentBuild triggers the update dialog. "#*#" markers in WhatsNew become
            // line breaks, and a "Later" button is added only when ForceUpgrade is off.
            if (VertexAppManager.Instance.SelectedServer.CurrentBuild < 0)
            {
                ConfirmConfig cfg = new ConfirmConfig
                {
                    Title = "New Update",
                    Message = VertexAppManager.Instance.SelectedServer.WhatsNew.Replace("#*#", Environment.NewLine),
                    OkText = "Update",
                };

                if (!VertexAppManager.Instance.SelectedServer.ForceUpgrade) cfg.CancelText = "Later";

                var option = await UserDialogs.Instance.ConfirmAsync(cfg);
                // Accepting opens the platform store page and then continues with the login below;
                // declining continues too, unless ForceUpgrade is set.
                if (option)
                {
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:                            
                            URI = "https://apps.apple.com/us/app/zenvovan-trader-lite/id1555704316";
                            break;
                        case Device.Android:                            
                            URI = "https://play.google.com/store/apps/details?id=com.justfxtrader&hl=en&gl=US";
                            break;
                        default:
                            URI = "";
                            break;
                    }
                    await Browser.OpenAsync(URI, new BrowserLaunchOptions
                    {
                        LaunchMode = BrowserLaunchMode.SystemPreferred,
                        TitleMode = BrowserTitleMode.Show,
                        PreferredToolbarColor = System.Drawing.Color.AliceBlue,
                        PreferredControlColor = System.Drawing.Color.Violet
                    });
                }
                else
                {
                    if (selectederver.ForceUpgrade) return;
                }
            }

            // The flags are set before the early return below, so the view can mark the empty
            // field even though the login stops.
            IsUNEmpty = string.IsNullOrEmpty(UsernameString.Trim());
            IsPWEmpty = string.IsNullOrEmpty(PasswordString.Trim());
            IsServerEmpty = false;

            if (String.IsNullOrEmpty(UsernameString.Trim()) || String.IsNullOrEmpty(PasswordString.Trim()))
            {
                App.ToastMSG(LocalizationResourceManager.Current["EmptyUsernamePassword"], true);
                App.SaveInJournal(LocalizationResourceManager.Current["EmptyUsernamePassword"]);
                return;
            }

            // Loading becomes true further down, and here it is reset only in the catch block;
            // while it is true, another tap shows the loading dialog and returns without starting
            // a second session.
            if (Loading)
            {
                UserDialogs.Instance.ShowLoading("");
                return;
            }

            // Without connectivity, nothing has been changed yet and Loading stays false.
            if (!App.HasInternetAsync(false))
            {
                return;
            }

            Loading = true;
            IsLoading = true;
            LoadingMsg = "Login...";

            // The "CartData" preference is removed before every login attempt that gets this far.
            Preferences.Remove("CartData");

                // Matches on trimmed, upper-cased usernames within the selected server's list,
                // e.g. typed " trader1 " finds a stored "TRADER1".
                UserInfo tempUserInfo = ServerUsersInfoList.FirstOrDefault(ui => ui.Username.Trim().ToUpper() == UsernameString.Trim().ToUpper());
                if (tempUserInfo != null)
                {
                    // The stored entry takes the username exactly as typed, plus the new password
                    // and AutoLogin choice.
                    tempUserInfo.Username = UsernameString;
                    tempUserInfo.Password = PasswordString;
                    tempUserInfo.AutoLogin = AutoLogin;
                    tempUserInfo.IsCurrentLogin = true;

                    // Marks entries as current only when both username and server name match the
                    // chosen account; every other entry gets false.
                    AllUsersInfoList.ForEach(item => { 
                        if(item.Username.Trim().ToUpper() == tempUserInfo.Username.ToUpper() && item.ServerName.Trim().ToLower() == tempUserInfo.ServerName.Trim().ToLower())
                        {
                            item.IsCurrentLogin = true; 
                        }else 
                        {
                            item.IsCurrentLogin = false;
                        }
                    });

                    // Iterates a copy of the observable collection, but changes the flags on the
                    // same item objects.
                    ServerUsersInfoList.ToList().ForEach(item => { 
                        if(item.Username.Trim().ToUpper() == tempUserInfo.Username.ToUpper() && item.ServerName.Trim().ToLower() == tempUserInfo.ServerName.Trim().ToLower())
                        {
                            item.IsCurrentLogin = true; 
                        }else 
                        {
                            item.IsCurrentLogin = false;
                        }
                    });
                }
                else
                {
                    // A new account for the selected server; the flag passes below run before it
                    // is added to either list.
                    tempUserInfo = new UserInfo()
                    {
                        ServerName = SelectedServer.CompanyName,
                        Username = UsernameString,
                        Password = PasswordString,
                        AutoLogin = AutoLogin,
                        IsCurrentLogin = true
                    };
                    
                    AllUsersInfoList.ForEach(item => { 
                        if(item.Username.Trim().ToUpper() == tempUserInfo.Username.ToUpper() && item.ServerName.Trim().ToLower() == tempUserInfo.ServerName.Trim().ToLower())
                        {
                            item.IsCurrentLogin = true; 
                        }else 
                        {
                            item.IsCurrentLogin = false;
                        }
                    });
                    
                    ServerUsersInfoList.ToList().ForEach(item => { 
                        if(item.Username.Trim().ToUpper() == tempUserInfo.Username.ToUpper() && item.ServerName.Trim().ToLower() == tempUserInfo.ServerName.Trim().ToLower())
                        {
                            item.IsCurrentLogin = true; 
                        }else 
                        {
                            item.IsCurrentLogin = false;
                        }
                    });

                    ServerUsersInfoList.Add(tempUserInfo);
                    AllUsersInfoList.Add(tempUserInfo);
                }

                // Saved before the session is created, so the account record persists even if the
                // session constructor throws.
                VertexAppManager.Instance.DBConn.db.DeleteAll<UserInfo>();
                VertexAppManager.Instance.DBConn.db.InsertAll(AllUsersInfoList, typeof(UserInfo), true);
                VertexAppManager.Instance.DBConn.db.Commit();

                UserInfo = tempUserInfo;

                // Publishes the logged-in account through the shared manager.
                VertexAppManager.Instance.CurrentUserData = tempUserInfo;
                // Clears the flag only on entries whose username and server name both differ from
                // the chosen account; this runs after the database write, so it changes memory
                // only.
                foreach (UserInfo se in VertexAppManager.Instance.LoginViewModel.AllUsersInfoList.Where(user => user.Username != tempUserInfo.Username && user.ServerName != tempUserInfo.ServerName))
                {
                    se.IsCurrentLogin = false;
                }
                UserInfo = tempUserInfo;
                // The port string goes through int.Parse, so a non-numeric port throws here and
                // ends in the alert below.
                VertexAppManager.Instance.ClientService = new ClientSession(selectederver.ip, int.Parse(selectederver.port), UserInfo.Username, UserInfo.Password, selectederver.WLID, this, App.ReadPreferences("FCMToken"), false);
            }
            catch (Exception e)
            {
                // Resetting both flags lets the Loading guard accept the next login attempt.
                Loading = false;
                IsLoading = false;
                VertexAppManager.Instance.TrackError(e);
                App.AlertMSG("Unable to login, " + e.Message);
            }
        }

        public bool LoginClicked { get; internal set; }

        /// <summary>
        /// The override does nothing in this class.
        /// </summary>
        public override void OnCallBack() { }
    }
}
