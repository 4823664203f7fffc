/*
 * Starts the app and keeps its trading session alive. The constructor applies the stored theme and
 * language, loads the server list from Servers4.txt and picks the first page. It opens the main
 * flyout only when a stored user is marked both current and auto-login and that user's server is
 * found; otherwise it shows the login page. Two background tasks then start: one refreshes the
 * server file and subscribes to push and theme events, the other loops, logging out or re-logging
 * in when a page seen before sleep or a stale handshake calls for it. OnSleep and OnResume share
 * page1 and AppOnBackground with that loop, and static helpers wrap preferences, toasts, alerts,
 * journaling and logout navigation.
 */
using Acr.UserDialogs;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.FirebasePushNotification;
using Syncfusion.Licensing;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using GarmeNix.Models;
using GarmeNix.MyResources;
using GarmeNix.Responses;
using GarmeNix.Views;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;
using static GarmeNix.SqliteDB;

namespace GarmeNix
{
    public partial class App : Xamarin.Forms.Application
    {
        #region Public members
        /// <summary>
        /// Set by OnSleep to the page on top of the navigation stack and read, then cleared, by the
        /// watchdog loop started in the constructor.
        /// </summary>
        public ContentPage page1 = null;
        #endregion
        /// <summary>
        /// True only while the app is backgrounded with a connected client; OnSleep sets it,
        /// OnResume clears it, and the watchdog loop skips all checks while it is true.
        /// </summary>
        public static bool AppOnBackground = false;
        /// <summary>
        /// Read and reset by HideWaiting, so a loading dialog is hidden at most once per time this
        /// flag is raised.
        /// </summary>
        public static bool waitinghide;

        public static string SocialTradingToken { get; set; }

        /// <summary>
        /// The order of steps matters: theme and license come before InitializeComponent, MainPage
        /// is chosen before the background tasks start, and SetDefaultData runs only after the
        /// theme has been read.
        /// </summary>
        public App()
        {
            // Subscribed before Init so that AppResources.Culture follows every culture change
            // from then on.
            LocalizationResourceManager.Current.PropertyChanged += (_, __) => AppResources.Culture = LocalizationResourceManager.Current.CurrentCulture;
            LocalizationResourceManager.Current.Init(AppResources.ResourceManager);
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
            // On a first start AppThemeMode is still empty, because SetDefaultData runs later in
            // this constructor. None of the three branches match, so UserAppTheme keeps its
            // default. The stored default SystemAppTheme takes effect from the next start.
            if (string.Equals(ReadPreferences("AppThemeMode"), "DarkAppTheme", StringComparison.OrdinalIgnoreCase))
            {
                Xamarin.Forms.Application.Current.UserAppTheme = OSAppTheme.Dark;
            }
            else if (string.Equals(ReadPreferences("AppThemeMode"), "LightAppTheme", StringComparison.OrdinalIgnoreCase))
            {
                Xamarin.Forms.Application.Current.UserAppTheme = OSAppTheme.Light;
            }
            else if (string.Equals(ReadPreferences("AppThemeMode"), "SystemAppTheme", StringComparison.OrdinalIgnoreCase))
            {
                Xamarin.Forms.Application.Current.UserAppTheme = OSAppTheme.Unspecified;
            }
            // Applied even when no branch matched, so the language load in SetSelectedLanguage
            // always runs at startup.
            SetAppTheme(Xamarin.Forms.Application.Current.UserAppTheme);
            // Registered before InitializeComponent builds the XAML resources and pages.
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            InitializeComponent();

            // Whether this file exists decides the startup path. Without it the server list is
            // fetched and written, and the login page is shown.
            string ServersFilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Servers4.txt");
            if (System.IO.File.Exists(ServersFilePath))
            {

                string servers = System.IO.File.ReadAllText(ServersFilePath);

                // The file holds the XML form of Servers, the same text later written back from
                // GetAllServers.
                XmlSerializer Serializer = new XmlSerializer(typeof(GarmeNix.Responses.Servers));
                VertexAppManager.Instance.Servers = (GarmeNix.Responses.Servers)Serializer.Deserialize(new XmlTextReader(new StringReader(servers)));

                // The first stored user that is both the current login and auto-login wins; the
                // rest are ignored.
                var UserData = VertexAppManager.Instance.DBConn.SelectUsernames();
                bool isLogin = false;


                // When offline, HasInternetAsync has already shown a toast and written a journal
                // entry, and no auto-login is attempted.
                if (!HasInternetAsync(false))
                {
                    MainPage = new NavigationPage(new LoginPage());
                }
                else
                {
                    foreach (var item in UserData)
                    {
                        if (item.IsCurrentLogin && item.AutoLogin)
                        {
                            VertexAppManager.Instance.CurrentUserData = item;
                            // Servers are matched by CompanyName against the user's stored
                            // ServerName, so a renamed company leaves SelectedServer null.
                            VertexAppManager.Instance.SelectedServer = VertexAppManager.Instance.Servers.ServersList.FirstOrDefault(x => x.CompanyName == VertexAppManager.Instance.CurrentUserData.ServerName);
                            if (VertexAppManager.Instance.SelectedServer == null)
                            {
                                // Any non-empty text returned by GetAllServers replaces the file's
                                // contents for later starts. SelectedServer is not looked up again
                                // here.
                                var msg = VertexAppManager.Instance.GetAllServers(ServersFilePath);
                                if (!string.IsNullOrEmpty(msg))
                                {
                                    System.IO.File.WriteAllText(ServersFilePath, msg);
                                }
                            }
                            if (VertexAppManager.Instance.SelectedServer == null)
                            {
                                ToastMSG("Unable to find server", true);
                                // Leaving the search here shows the login page. The background
                                // startup task, the default preferences, the keep-screen-on
                                // setting and the watchdog loop below still start.
                                break;
                            }
                            MainPage = new NavigationPage(new FlyoutPage1());
                            var navigationPage = Xamarin.Forms.Application.Current.MainPage as NavigationPage;
                            // The navigation bar gets the same colors in both branches, dark theme
                            // (explicit, or system dark with no override) and light.
                            if (this.UserAppTheme == OSAppTheme.Dark || (this.UserAppTheme == OSAppTheme.Unspecified && Xamarin.Essentials.AppInfo.RequestedTheme == AppTheme.Dark))
                            {
                                navigationPage.BarBackgroundColor = Xamarin.Forms.Color.FromHex("#20387B");
                                navigationPage.BarTextColor = Xamarin.Forms.Color.White;
                            }
                            else
                            {
                                navigationPage.BarBackgroundColor = Xamarin.Forms.Color.FromHex("#20387B");
                                navigationPage.BarTextColor = Xamarin.Forms.Color.White;


                            }


                            // Marks success so the fallback below does not replace the flyout with
                            // the login page.
                            isLogin = true;
                            break;

                        }
                    }
                    // Reached when no user qualified or the server lookup failed, so MainPage is
                    // always set before the constructor continues.
                    if (!isLogin)
                    {
                        MainPage = new NavigationPage(new LoginPage());
                    }
                }

            }
            else
            {

                // First start: the list is fetched and saved first, so the next start can take the
                // auto-login path.
                var msg = VertexAppManager.Instance.GetAllServers(ServersFilePath);
                if (!string.IsNullOrEmpty(msg))
                {
                    System.IO.File.WriteAllText(ServersFilePath, msg);
                }

                MainPage = new NavigationPage(new LoginPage());
            }



            // Runs off the UI thread, so MainPage above is already set when it starts. It starts
            // analytics and crash reporting, version tracking and the event subscriptions, and
            // then refreshes the server file again.
            Task.Run(async () =>
            {
                Microsoft.AppCenter.AppCenter.Start("ios={ios-app-secret};" +
                    "android={android-app-secret};",
                       typeof(Microsoft.AppCenter.Analytics.Analytics),
                       typeof(Microsoft.AppCenter.Crashes.Crashes));

                VersionTracking.Track();
                // Theme and push handlers are attached only here, so changes raised before this
                // task runs are not handled.
                Xamarin.Forms.Application.Current.RequestedThemeChanged += Current_RequestedThemeChanged;
                CrossFirebasePushNotification.Current.OnTokenRefresh += Current_OnTokenRefresh;
                CrossFirebasePushNotification.Current.OnNotificationReceived += Current_OnNotificationReceived;
                // Clears notifications shown while the app was closed.
                CrossFirebasePushNotification.Current.ClearAllNotifications();

                var msg = VertexAppManager.Instance.GetAllServers(ServersFilePath);
                if (!string.IsNullOrEmpty(msg))
                {
                    System.IO.File.WriteAllText(ServersFilePath, msg);
                }
            });
            // Writes defaults only for keys that are still empty, so choices the user has made are
            // never overwritten.
            SetDefaultData();
            // Read after SetDefaultData, so on a first start the default "true" keeps the screen
            // on.
            DeviceDisplay.KeepScreenOn = string.Equals(ReadPreferences("IsAlwaysOnDisplayEnabled"), "true", StringComparison.OrdinalIgnoreCase);


            // Watchdog loop that runs for the app's lifetime and does nothing while
            // AppOnBackground is true.
            Task.Run(async () =>
            {
                while (true)
                {
                    if (!AppOnBackground)
                    {
                        // If the page seen at sleep time was the high-risk disclaimer (matched by
                        // its localized title), page1 is cleared. When a client exists, the
                        // session is killed and the login page is shown on the main thread.
                        if (page1 != null && page1.Title == LocalizationResourceManager.Current.GetValue("HighRiskDisclaimer"))
                        {
                            page1 = null;
                            if (VertexAppManager.Instance.ClientService != null)
                            {
                                VertexAppManager.Instance.KillInstance();
                                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    MainPage = new NavigationPage(new LoginPage());
                                });
                                // Skips the handshake check on this pass, since the instance has
                                // just been killed.
                                continue;
                            }
                        }
                        if (VertexAppManager.Instance.DataBuffer.Handeshakerecieved)
                        {
                            // Example: if the last handshake message came 21 seconds ago, 21 > 20,
                            // so the flag is reset, the client logs out and logs in again to the
                            // server whose CompanyName matches the user's ServerName. Resetting
                            // the flag first stops a new re-login on every pass until another
                            // handshake sets it again.
                            if ((DateTime.Now - VertexAppManager.Instance.DataBuffer.LastShakeMsgTime).TotalSeconds > 20)
                            {
                                VertexAppManager.Instance.DataBuffer.Handeshakerecieved = false;
                                VertexAppManager.Instance.ClientService.Logout();
                                UserDialogs.Instance.HideLoading();
                                var server = VertexAppManager.Instance.Servers.ServersList.FirstOrDefault(a => a.CompanyName == VertexAppManager.Instance.LoginViewModel.UserInfo.ServerName);
                                VertexAppManager.Instance.ClientService.ChangeLogin(VertexAppManager.Instance.LoginViewModel.UserInfo, server);
                            }

                        }
                    }
                }
            });
        }

        /// <summary>
        /// Works out the effective theme: Unspecified follows AppInfo.RequestedTheme. Each branch
        /// calls SetSelectedLanguage with that theme, which makes sure a language preference exists
        /// and reloads it. The DarkTheme instance created here is not used further in this method.
        /// </summary>
        public void SetAppTheme(OSAppTheme oSAppTheme)
        {


            if (Xamarin.Forms.Application.Current.Resources.MergedDictionaries != null)
            {
                var darktheme = new Syncfusion.XForms.Themes.DarkTheme();
                if (oSAppTheme == OSAppTheme.Light)
                {

                    SetSelectedLanguage(OSAppTheme.Light);


                }
                else if (oSAppTheme == OSAppTheme.Dark)
                {
                    SetSelectedLanguage(OSAppTheme.Dark);

                }
                else
                {
                    if (AppInfo.RequestedTheme == AppTheme.Dark)
                    {
                        SetSelectedLanguage(OSAppTheme.Dark);

                    }
                    else
                    {
                        SetSelectedLanguage(OSAppTheme.Light);
                    }
                }
            }
        }

        /// <summary>
        /// Exceptions are swallowed, so a failed reconnect leaves no trace here.
        /// </summary>
        private void Current_ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            try
            {
                // bool.ToString() yields "False", so this branch is the disconnected case.
                if (e.IsConnected.ToString().Equals("False"))
                {
                    var a = CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi);

                    // Grays out every buffered symbol's bid and ask colors in the background,
                    // showing that prices are stale while offline.
                    Task.Run(() =>
                    {
                        foreach (var item in VertexAppManager.Instance.DataBuffer.SymbolsBuffer)
                        {
                            item.Value.AskColor = Xamarin.Forms.Color.Gray;
                            item.Value.BidColor = Xamarin.Forms.Color.Gray;
                        }
                    });
                }
                else
                {
                    // No client means no session to restore.
                    if (VertexAppManager.Instance.ClientService == null)
                    {
                        return;
                    }

                    // A client that is busy and still connected is left alone; any other state on
                    // reconnection gets a logout followed by a fresh login.
                    if (VertexAppManager.Instance.ClientService.IsBusy && VertexAppManager.Instance.ClientService.IsConnectedToServer)
                    {
                        return;
                    }
                    VertexAppManager.Instance.ClientService.Logout();
                    // The server is found by company name as at startup; FirstOrDefault gives null
                    // when nothing matches.
                    var server = VertexAppManager.Instance.Servers.ServersList.FirstOrDefault(a => a.CompanyName == VertexAppManager.Instance.LoginViewModel.UserInfo.ServerName);
                    VertexAppManager.Instance.ClientService.ChangeLogin(VertexAppManager.Instance.LoginViewModel.UserInfo, server);
                }
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// ReadPreferences returns "" both for a missing key and on a read failure, so either case
        /// gets the default written here.
        /// </summary>
        private void SetDefaultData()
        {
            if (App.ReadPreferences("IsAppFirstTimeEnabledFingerprint") == "")
            {
                App.SavePreferences("IsAppFirstTimeEnabledFingerprint", "true");
            }
            if (App.ReadPreferences("IsFingerprintEnabled") == "")
            {
                App.SavePreferences("IsFingerprintEnabled", "false");
            }
            if (App.ReadPreferences("IsAlwaysOnDisplayEnabled") == "")
            {
                App.SavePreferences("IsAlwaysOnDisplayEnabled", "true");
            }
            if (App.ReadPreferences("IsGroupingListEnabled") == "")
            {
                App.SavePreferences("IsGroupingListEnabled", "false");
            }
            if (App.ReadPreferences("IsChartTradingEnabled") == "")
            {
                App.SavePreferences("IsChartTradingEnabled", "false");
            }
            if (App.ReadPreferences("IsOneClickTradingEnabled") == "")
            {
                App.SavePreferences("IsOneClickTradingEnabled", "true");
            }
            if (App.ReadPreferences("OneClickTradingAmount") == "")
            {
                App.SavePreferences("OneClickTradingAmount", "1");
            }
            if (App.ReadPreferences("IsAdvancedModeEnabled") == "")
            {
                App.SavePreferences("IsAdvancedModeEnabled", "true");
            }
            if (App.ReadPreferences("AutoLogin") == "")
            {
                App.SavePreferences("AutoLogin", "false");
            }
            if (App.ReadPreferences("FirstTimeOneClickTradingDisclaimer") == "")
            {
                App.SavePreferences("FirstTimeOneClickTradingDisclaimer", "true");
            }
            if (App.ReadPreferences("AppThemeMode") == "")
            {
                App.SavePreferences("AppThemeMode", "SystemAppTheme");
            }
        }
        /// <summary>
        /// Attached in the startup background task and raised when the system theme changes. Colors
        /// are recomputed from the user's override, falling back to the system theme when the
        /// override is Unspecified.
        /// </summary>
        private void Current_RequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
        {

            SetAppTheme(Xamarin.Forms.Application.Current.UserAppTheme);

            if (Xamarin.Forms.Application.Current.UserAppTheme == OSAppTheme.Dark || (Xamarin.Forms.Application.Current.UserAppTheme == OSAppTheme.Unspecified && Xamarin.Essentials.AppInfo.RequestedTheme == AppTheme.Dark))
            {
                // The tabbed main page is restyled only if it exists yet. The outer navigation bar
                // keeps the same colors in both branches.
                if (VertexAppManager.Instance.MainPage != null)
                {
                    VertexAppManager.Instance.MainPage.BarBackgroundColor = Xamarin.Forms.Color.Black;
                    VertexAppManager.Instance.MainPage.BarTextColor = Xamarin.Forms.Color.White;
                    VertexAppManager.Instance.MainPage.UnselectedTabColor = Xamarin.Forms.Color.LightGray;
                    VertexAppManager.Instance.MainPage.SelectedTabColor = Xamarin.Forms.Color.White;
                }
                var navigationPage = Xamarin.Forms.Application.Current.MainPage as NavigationPage;
                navigationPage.BarBackgroundColor = Xamarin.Forms.Color.FromHex("#20387B");
                navigationPage.BarTextColor = Xamarin.Forms.Color.White;
            }
            else
            {
                if (VertexAppManager.Instance.MainPage != null)
                {
                    VertexAppManager.Instance.MainPage.BarBackgroundColor = Xamarin.Forms.Color.White;
                    VertexAppManager.Instance.MainPage.BarTextColor = Xamarin.Forms.Color.Black;
                    VertexAppManager.Instance.MainPage.UnselectedTabColor = Xamarin.Forms.Color.Gray;
                    VertexAppManager.Instance.MainPage.SelectedTabColor = Xamarin.Forms.Color.FromHex("#171E26");
                }
                var navigationPage = Xamarin.Forms.Application.Current.MainPage as NavigationPage;
                navigationPage.BarBackgroundColor = Xamarin.Forms.Color.FromHex("#20387B");
                navigationPage.BarTextColor = Xamarin.Forms.Color.White;
            }
        }

        /// <summary>
        /// Stores the latest push token under FCMToken, replacing any earlier one.
        /// </summary>
        private void Current_OnTokenRefresh(object source, FirebasePushNotificationTokenEventArgs e)
        {
            SavePreferences("FCMToken", e.Token);
        }

        /// <summary>
        /// Every incoming notification clears all shown notifications.
        /// </summary>
        private void Current_OnNotificationReceived(object source, FirebasePushNotificationDataEventArgs e)
        {
            CrossFirebasePushNotification.Current.ClearAllNotifications();
        }

        #region App Management

        protected override void OnStart()
        {
        }
        /// <summary>
        /// The theme argument is not read. A missing language preference is set to "EN" before
        /// loading, so FillLanguage always gets a value.
        /// </summary>
        private void SetSelectedLanguage(OSAppTheme theme = OSAppTheme.Dark)
        {

            if (string.IsNullOrEmpty(ReadPreferences("SelectedLanguage")))
            {
                SavePreferences("SelectedLanguage", "EN");
            }
            Languages.FillLanguage(ReadPreferences("SelectedLanguage"), false, true);



        }

        /// <summary>
        /// Snack-bar variant of the toast. Warnings use one color set in both system themes, while
        /// other messages swap colors with AppInfo.RequestedTheme. Every variant lasts 6 seconds,
        /// has an OK action taken from the app resources, and vibrates.
        /// </summary>
        public static void ToastMSGAndroid(string msg, bool Iswarning = true)
        {

            var options = new SnackBarOptions();
            SnackBarActionOptions actionOption;

            if (Iswarning)
            {
                if (AppInfo.RequestedTheme == AppTheme.Dark)
                {
                    options.BackgroundColor = Xamarin.Forms.Color.FromHex("#CF6679");
                    options.Duration = TimeSpan.FromSeconds(6);
                    options.MessageOptions = new MessageOptions { Foreground = Xamarin.Forms.Color.FromHex("#FFFFFF"), Message = msg, Font = Xamarin.Forms.Font.SystemFontOfSize(18), Padding = 10 };
                    actionOption = new SnackBarActionOptions { Text = Application.Current.Resources["OK"].ToString(), Font = Xamarin.Forms.Font.SystemFontOfSize(18), ForegroundColor = Xamarin.Forms.Color.FromHex("#FFFFFF") };
                }
                else
                {
                    options.BackgroundColor = Xamarin.Forms.Color.FromHex("#CF6679");
                    options.Duration = TimeSpan.FromSeconds(6);
                    options.MessageOptions = new MessageOptions { Foreground = Xamarin.Forms.Color.FromHex("#FFFFFF"), Message = msg, Font = Xamarin.Forms.Font.SystemFontOfSize(18), Padding = 10 };
                    actionOption = new SnackBarActionOptions { Text = Application.Current.Resources["OK"].ToString(), Font = Xamarin.Forms.Font.SystemFontOfSize(18), ForegroundColor = Xamarin.Forms.Color.FromHex("#FFFFFF") };

                }
            }
            else
            {
                if (AppInfo.RequestedTheme == AppTheme.Dark)
                {
                    options.BackgroundColor = Xamarin.Forms.Color.FromHex("#FFFFFF");
                    options.Duration = TimeSpan.FromSeconds(6);
                    options.MessageOptions = new MessageOptions { Foreground = Xamarin.Forms.Color.FromHex("#000000"), Message = msg, Font = Xamarin.Forms.Font.SystemFontOfSize(18), Padding = 10 };
                    actionOption = new SnackBarActionOptions { Text = Application.Current.Resources["OK"].ToString(), Font = Xamarin.Forms.Font.SystemFontOfSize(18), ForegroundColor = Xamarin.Forms.Color.FromHex("#000000") };
                }
                else
                {
                    options.BackgroundColor = Xamarin.Forms.Color.FromHex("#000000");
                    options.Duration = TimeSpan.FromSeconds(6);
                    options.MessageOptions = new MessageOptions { Foreground = Xamarin.Forms.Color.FromHex("#FFFFFF"), Message = msg, Font = Xamarin.Forms.Font.SystemFontOfSize(18), Padding = 10 };
                    actionOption = new SnackBarActionOptions { Text = Application.Current.Resources["OK"].ToString(), Font = Xamarin.Forms.Font.SystemFontOfSize(18), ForegroundColor = Xamarin.Forms.Color.FromHex("#FFFFFF") };

                }
            }



            // Only the top corners are rounded, since the bar sits at the bottom edge.
            options.Actions = new[] { actionOption };
            options.CornerRadius = new Thickness(20, 20, 0, 0);
            // The snack bar is not awaited, so this method returns before it is dismissed.
            Application.Current.MainPage.DisplaySnackBarAsync(options);
            Vibrate();
        }
        /// <summary>
        /// Only msg and Iswarning are passed on, so ToastMSGiOS runs with its isInternetIssue
        /// default of true and its first color set. Example: ToastMSG("x", false) still gets the
        /// first branch's colors.
        /// </summary>
        public static void ToastMSG(string msg, bool Iswarning = true, bool isInternetIssue = false)
        {
            App.ToastMSGiOS(msg, Iswarning);
        }

        /// <summary>
        /// Writes a timestamped Journal row and commits it, then refreshes the journal view if one
        /// has been created.
        /// </summary>
        public static void SaveInJournal(string msg)
        {
            VertexAppManager.Instance.DBConn.db.Insert(new Journal() { DateTime = DateTime.Now, Information = msg });
            VertexAppManager.Instance.DBConn.db.Commit();
            if (VertexAppManager.Instance.JournalViewModel != null)
            {
                VertexAppManager.Instance.JournalViewModel.RefreshData();
            }
        }
        /// <summary>
        /// Colors are set on ToastConfig's static defaults before the new ToastConfig is built, so
        /// this toast takes them and they stay in place for later toasts. An internet issue takes
        /// precedence over Iswarning. Warnings follow the user's theme override, other messages
        /// only the system theme.
        /// </summary>
        public static void ToastMSGiOS(string msg, bool Iswarning = true, bool isInternetIssue = true)
        {
            if (isInternetIssue)
            {
                ToastConfig.DefaultBackgroundColor = Xamarin.Forms.Color.FromHex("#636363");
                ToastConfig.DefaultMessageTextColor = Xamarin.Forms.Color.FromHex("#FFFFFF");
                ToastConfig.DefaultActionTextColor = System.Drawing.Color.White;

            }



            else if (Iswarning)
            {
                if (App.Current.UserAppTheme == OSAppTheme.Dark || (App.Current.UserAppTheme == OSAppTheme.Unspecified && AppInfo.RequestedTheme == AppTheme.Dark))
                {
                    ToastConfig.DefaultBackgroundColor = Xamarin.Forms.Color.FromHex("#CF6679");
                    ToastConfig.DefaultMessageTextColor = Xamarin.Forms.Color.FromHex("#FFFFFF");
                    ToastConfig.DefaultActionTextColor = System.Drawing.Color.White;
                }
                else
                {
                    ToastConfig.DefaultBackgroundColor = Xamarin.Forms.Color.FromHex("#B00020");
                    ToastConfig.DefaultMessageTextColor = Xamarin.Forms.Color.FromHex("#FFFFFF");
                    ToastConfig.DefaultActionTextColor = System.Drawing.Color.White;
                }
            }
            else
            {
                if (AppInfo.RequestedTheme == AppTheme.Dark)
                {
                    ToastConfig.DefaultBackgroundColor = Xamarin.Forms.Color.FromHex("#FFFFFF");
                    ToastConfig.DefaultMessageTextColor = Xamarin.Forms.Color.FromHex("#000000");
                    ToastConfig.DefaultActionTextColor = Xamarin.Forms.Color.FromHex("#000000");
                }
                else
                {
                    ToastConfig.DefaultBackgroundColor = Xamarin.Forms.Color.FromHex("#000000");
                    ToastConfig.DefaultMessageTextColor = Xamarin.Forms.Color.FromHex("#FFFFFF");
                    ToastConfig.DefaultActionTextColor = Xamarin.Forms.Color.FromHex("#FFFFFF");
                }
            }
            // Shown at the bottom for 6 seconds with a localized OK action, then the device
            // vibrates.
            UserDialogs.Instance.Toast(new ToastConfig(msg).SetDuration(TimeSpan.FromSeconds(6)).SetPosition(ToastPosition.Bottom).SetAction(x =>
            {
                x.SetText(LocalizationResourceManager.Current.GetValue("OK"));
            }));



            Vibrate();
        }
        /// <summary>
        /// Uses the localized "Alert" title. The overload below takes a caller-given title.
        /// </summary>
        public static void AlertMSG(string msg)
        {
            var alert = new AlertConfig
            {
                OkText = LocalizationResourceManager.Current.GetValue("OK"),
                Title = LocalizationResourceManager.Current.GetValue("Alert"),
                Message = msg
            };

            UserDialogs.Instance.Alert(alert);
            Vibrate();
        }

        public static void AlertMSG(string title, string msg)
        {
            var alert = new AlertConfig
            {
                OkText = LocalizationResourceManager.Current.GetValue("OK"),
                Title = title,
                Message = msg
            };
            UserDialogs.Instance.Alert(alert);
            Vibrate();
        }
        /// <summary>
        /// Failures are ignored, so a value that cannot be saved simply stays unchanged.
        /// </summary>
        public static void SavePreferences(string key, string value)
        {
            try
            {
                Xamarin.Essentials.Preferences.Set(key, value);
            }
            catch
            {
            }
        }
        /// <summary>
        /// The empty string stands for both "not set" and "could not read", and SetDefaultData
        /// relies on that.
        /// </summary>
        public static string ReadPreferences(string key)
        {
            try
            {
                return Xamarin.Essentials.Preferences.Get(key, "");
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Defaults to true both when the key is missing and when the read fails.
        /// </summary>
        public static bool ReadBoolPreferences(string key)
        {
            try
            {
                return Xamarin.Essentials.Preferences.Get(key, true);
            }
            catch
            {
                return true;
            }
        }
        public static void RemovePreferences(string key)
        {
            try
            {
                Xamarin.Essentials.Preferences.Remove(key);
            }
            catch
            {
            }
        }

        public static void ClearPreferences()
        {
            try
            {
                Xamarin.Essentials.Preferences.Clear();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Vibrates for half a second. Devices without support or permission throw, and that is
        /// ignored here.
        /// </summary>
        public static void Vibrate()
        {
            try
            {
                Vibration.Vibrate(TimeSpan.FromSeconds(.5));
            }
            catch
            {
            }
        }
        /// <summary>
        /// Stored as lowercase "true" or "false". Reads are case-insensitive, and any other stored
        /// text reads as false.
        /// </summary>
        public static bool IsOneClickTradingEnabled
        {
            get
            {
                return string.Equals(ReadPreferences("IsOneClickTradingEnabled"), "true", StringComparison.OrdinalIgnoreCase);
            }
            set
            {

                SavePreferences("IsOneClickTradingEnabled", value.ToString().ToLower());

            }
        }
        public static bool IsGroupingListEnabled
        {
            get
            {
                return string.Equals(ReadPreferences("IsGroupingListEnabled"), "true", StringComparison.OrdinalIgnoreCase);
            }
            set
            {

                SavePreferences("IsGroupingListEnabled", value.ToString().ToLower());
            }
        }
        public static bool IsChartTradingEnabled
        {
            get
            {
                return string.Equals(ReadPreferences("IsChartTradingEnabled"), "true", StringComparison.OrdinalIgnoreCase);
            }
            set
            {


                SavePreferences("IsChartTradingEnabled", value.ToString().ToLower());

            }
        }

        /// <summary>
        /// Only full Internet access counts; constrained, local or no access shows a localized
        /// toast, journals the problem and returns false. The check runs synchronously despite the
        /// name.
        /// </summary>
        public static bool HasInternetAsync(bool WithBackToLogin)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                return true;
            }
            ToastMSG(LocalizationResourceManager.Current.GetValue("CheckConnection"), true);
            SaveInJournal("Please check your Internet connection");
            return false;
        }

        /// <summary>
        /// Returns to the login page on the UI thread. The try only covers scheduling; exceptions
        /// inside the queued lambdas are not caught here.
        /// </summary>
        public static void NavigateToHomePage(bool confirm)
        {
            try
            {
                if (confirm)
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        UserDialogs.Instance.HideLoading();
                        if (VertexAppManager.Instance.QuoteViewModel != null)
                        {
                            VertexAppManager.Instance.QuoteViewModel.IsPopupVisible = false;
                        }
                        // With confirmation, logout happens only after a Yes, and only when a
                        // client exists.
                        ConfirmConfig alert = new ConfirmConfig();
                        alert.SetMessage(LocalizationResourceManager.Current.GetValue("LogoutConfirmation"));
                        alert.UseYesNo();
                        alert.SetOkText(LocalizationResourceManager.Current.GetValue("Yes"));
                        alert.SetCancelText(LocalizationResourceManager.Current.GetValue("No"));

                        var confirmResult = await UserDialogs.Instance.ConfirmAsync(alert);


                        if (confirmResult)
                        {
                            if (VertexAppManager.Instance.ClientService == null)
                            {
                                return;
                            }

                            // Journaled before logout, while UserInfo is still set; it is nulled a
                            // few steps later.
                            App.SaveInJournal($"Client {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID} is Disconnected.");
                            VertexAppManager.Instance.ClientService.Logout();


                            VertexAppManager.Instance.LoginViewModel.PasswordString = "";
                            VertexAppManager.Instance.LoginViewModel.UsernameString = "";
                            // Replaces the whole UserInfo table with the view model's
                            // AllUsersInfoList, so that list must already reflect what should be
                            // kept.
                            VertexAppManager.Instance.DBConn.db.DeleteAll<UserInfo>();
                            VertexAppManager.Instance.DBConn.db.InsertAll(VertexAppManager.Instance.LoginViewModel.AllUsersInfoList, typeof(UserInfo), true);
                            VertexAppManager.Instance.DBConn.db.Commit();
                            VertexAppManager.Instance.LoginViewModel.UserInfo = null;
                            // AutoLogin is turned off before KillInstance tears the session down,
                            // so a later start does not log back in automatically.
                            VertexAppManager.Instance.ClientService.LoginViewModel.AutoLogin = false;
                            VertexAppManager.Instance.KillInstance();
                            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new LoginPage());
                        }
                    });

                }
                else
                {
                    // Without confirmation the session is killed at once, with no logout call or
                    // database changes.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        UserDialogs.Instance.HideLoading();
                        if (VertexAppManager.Instance.QuoteViewModel != null)
                        {
                            VertexAppManager.Instance.QuoteViewModel.IsPopupVisible = false;
                        }
                        VertexAppManager.Instance.KillInstance();
                        Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new LoginPage());
                    });
                }
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);


            }

        }

        /// <summary>
        /// Records the top page for the watchdog loop and raises AppOnBackground only when a client
        /// is connected.
        /// </summary>
        protected override void OnSleep()
        {
            try
            {


                var page = Application.Current.MainPage.Navigation.NavigationStack;
                // The cast throws if the top page is not a ContentPage. The catch block then
                // repeats the background-flag step, so the flag is still set.
                this.page1 = (ContentPage)page.LastOrDefault();
                if (VertexAppManager.Instance.ClientService == null)
                {
                    return;
                }
                if (VertexAppManager.Instance.ClientService.IsConnectedToServer)
                {
                    AppOnBackground = true;
                }
            }
            catch (Exception)
            {
                if (VertexAppManager.Instance.ClientService == null)
                {
                    return;
                }
                if (VertexAppManager.Instance.ClientService.IsConnectedToServer)
                {
                    AppOnBackground = true;
                }
            }


        }



        /// <summary>
        /// Clearing the flag lets the watchdog loop act again, including the disclaimer check
        /// against the page captured at sleep.
        /// </summary>
        protected override void OnResume()
        {
            AppOnBackground = false;
        }
        /// <summary>
        /// Re-logs in when the client is disconnected by either check, or when ServerTime lags the
        /// local clock. Example: a ServerTime 8 seconds behind gives 8 &gt; 7, so the client logs
        /// out and logs in again to the user's server.
        /// </summary>
        private async Task SendWithDelay()
        {
            if (!VertexAppManager.Instance.ClientService.IsConnectedToServer || !VertexAppManager.Instance.ClientService.IsConnected)
            {

                VertexAppManager.Instance.ClientService.Logout();
                UserDialogs.Instance.HideLoading();
                var server = VertexAppManager.Instance.Servers.ServersList.FirstOrDefault(a => a.CompanyName == VertexAppManager.Instance.LoginViewModel.UserInfo.ServerName);
                VertexAppManager.Instance.ClientService.ChangeLogin(VertexAppManager.Instance.LoginViewModel.UserInfo, server);


            }
            else
            {

                if ((DateTime.Now - VertexAppManager.Instance.ClientService.ServerTime).TotalSeconds > 7)
                {

                    VertexAppManager.Instance.ClientService.Logout();
                    UserDialogs.Instance.HideLoading();
                    var server = VertexAppManager.Instance.Servers.ServersList.FirstOrDefault(a => a.CompanyName == VertexAppManager.Instance.LoginViewModel.UserInfo.ServerName);
                    VertexAppManager.Instance.ClientService.ChangeLogin(VertexAppManager.Instance.LoginViewModel.UserInfo, server);

                }
            }
        }
        #endregion
        /// <summary>
        /// Hides the loading dialog only if waitinghide was set, and clears the flag, so repeated
        /// calls hide it once.
        /// </summary>
        public static void HideWaiting()
        {
            if (waitinghide)
            {
                waitinghide = false;
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
