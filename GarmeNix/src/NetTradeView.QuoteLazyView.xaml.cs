/*
 * Builds the quote screen lazily and decides whether a biometric check must pass first, using
 * shared state on VertexAppManager.Instance throughout. When no client session exists yet, it may
 * require a fingerprint, offer or force an app-store upgrade, and create the ClientSession. It
 * then seeds the shared symbols buffer from the cached "SymbolsList" setting using placeholder
 * prices, creates a QuoteViewModel and the TView content, and updates the flyout header. When a
 * session already exists, it may instead offer once to turn on biometric sign-in. A final landing
 * step builds the view again when a session with a selected server exists and login was clicked.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarmeNix.ViewModels;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;

namespace GarmeNix
{
    public partial class NetTradeView : ContentView
    {
    }

    /// <summary>
    /// Generic lazy view class using in Quote view
    /// </summary>
    /// <typeparam name="TView"></typeparam>
    public class QuoteLazyView<TView> : BaseLazyView where TView : View, new()
    {
        /// <summary>
        /// Loads the quote view
        /// </summary>
        public override async ValueTask LoadViewAsync()
        {
            // The pause comes before every check, so each call waits at least 500 ms before any
            // dialog or content appears.
            await Task.Delay(500);
            // A null ClientService means no session has been built yet, and each branch inside
            // creates one. A non-null session skips straight to the one-time biometric offer.
            if (VertexAppManager.Instance.ClientService == null)
            {
                // The comparison ignores case under the current culture, so "True" or "TRUE" also
                // turn on the biometric gate. A missing preference or any other value takes the
                // final else branch, which never prompts.
                if (string.Equals(App.ReadPreferences("IsFingerprintEnabled"), "true", StringComparison.CurrentCultureIgnoreCase))
                {
                    // With false, only biometric authentication is checked for availability, with
                    // no fallback to a device passcode.
                    var isFingerAvailable = await CrossFingerprint.Current.IsAvailableAsync(false);
                    // When biometrics are unavailable, the else branch runs the same upgrade check
                    // and session setup with no prompt, so the gate is passed silently.
                    if (isFingerAvailable == true)
                    {
                        // The dialog title and reason text come from the "Biometric" and
                        // "UseBiometric" localization keys.
                        var isAuth = await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration(
                                LocalizationResourceManager.Current.GetValue("Biometric"), LocalizationResourceManager.Current.GetValue("UseBiometric")));

                        // Only a successful authentication continues to the upgrade check and
                        // session setup. A failure or cancel goes to the else branch, which
                        // returns to the login page.
                        if (isAuth.Authenticated == true)
                        {
                            #region Upgrade

                            // The URI stays empty unless the platform is iOS or Android.
                            var URI = "";

                            // The prompt appears only when the server's advertised build is newer
                            // than the installed one. For example, a server build of 42 against an
                            // installed "40" shows it. int.Parse throws if the installed build
                            // string is not a plain integer, and that exception leaves this
                            // method.
                            if (VertexAppManager.Instance.SelectedServer.CurrentBuild > int.Parse(VersionTracking.CurrentBuild))
                            {
                                // When ForceUpgrade is set, no "Later" cancel text is supplied, so
                                // the dialog offers only the Update choice's text.
                                var response = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
                                {
                                    Title = "New Update",
                                    Message = VertexAppManager.Instance.SelectedServer.WhatsNew.Replace("#*#", System.Environment.NewLine),
                                    OkText = "Update",
                                    CancelText = VertexAppManager.Instance.SelectedServer.ForceUpgrade ? null : "Later",
                                });

                                // True means the user chose Update.
                                if (response == true)
                                {
                                    // Picks the store listing for the running platform. Any other
                                    // platform keeps the empty URI.
                                    switch (Device.RuntimePlatform)
                                    {
                                        case Device.iOS:
                                            URI = "https://apps.apple.com/us/app/sample-mobile-app/id1000000000";
                                            break;
                                        case Device.Android:
                                            URI = "https://play.google.com/store/apps/details?id=com.example.mobileapp&hl=en&gl=US";
                                            break;
                                        default:
                                            break;
                                    }

                                    // Opens the store page in the system-preferred browser. The
                                    // title mode and colours only style that browser.
                                    await Browser.OpenAsync(URI, new BrowserLaunchOptions
                                    {
                                        LaunchMode = BrowserLaunchMode.SystemPreferred,
                                        TitleMode = BrowserTitleMode.Show,
                                        PreferredToolbarColor = System.Drawing.Color.AliceBlue,
                                        PreferredControlColor = System.Drawing.Color.Violet
                                    });

                                    // After the store opens, the app goes back to login and
                                    // KillInstance tears down the shared manager state. Returning
                                    // here means no session is created and the landing step never
                                    // runs.
                                    Application.Current.MainPage = new NavigationPage(new GarmeNix.Views.LoginPage());
                                    VertexAppManager.Instance.KillInstance();
                                    return;
                                }
                                else if (VertexAppManager.Instance.SelectedServer.ForceUpgrade == true)
                                {
                                    // A declined forced upgrade also resets to login and kills the
                                    // instance. A declined optional upgrade falls through and
                                    // creates the session as usual.
                                    Application.Current.MainPage = new NavigationPage(new GarmeNix.Views.LoginPage());
                                    VertexAppManager.Instance.KillInstance();
                                    return;
                                }
                            }

                            // The session uses the flyout view model's selected server for
                            // address, port and WLID, plus the stored credentials and the
                            // "FCMToken" preference. The port is parsed with Int32.Parse, which
                            // throws on non-numeric text outside any try. Note the upgrade check
                            // above reads VertexAppManager.Instance.SelectedServer, a separate
                            // property from this one.
                            VertexAppManager.Instance.ClientService = new ClientSession(VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SelectedServer.ip,
                                          Int32.Parse(VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SelectedServer.port),
                                          VertexAppManager.Instance.CurrentUserData.Username,
                                          VertexAppManager.Instance.CurrentUserData.Password,
                                          VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SelectedServer.WLID,
                                          VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.LoginViewModel, App.ReadPreferences("FCMToken"), true);

                            #endregion

                            // On success this try ends with content set and the view marked
                            // loaded. If anything inside throws, the catch only reseeds the buffer
                            // from the cache, so this path leaves no TView as content.
                            try
                            {
                                // The setting holds JSON for a dictionary of symbol id to
                                // MWSymbol. A null result means nothing is cached, and seeding is
                                // skipped.
                                var symbolsDB = VertexAppManager.Instance.DBConn.GetSetting("SymbolsList");

                                // The loading indicator is hidden whether or not cached symbols
                                // exist, before any view is built.
                                UserDialogs.Instance.HideLoading();

                                if (symbolsDB != null)
                                {
                                    try
                                    {
                                        JsonConvert.DeserializeObject(App.ReadPreferences("symbolsList"));
                                        // Keys are long symbol ids. Malformed JSON throws into the
                                        // inner catch, which skips all seeding but still lets the
                                        // view be created below.
                                        var dataSS = JsonConvert.DeserializeObject<ObservableDictionary<long, MWSymbol>>(symbolsDB.Value);

                                        // Each cached symbol gets "---" prices and gray ask/bid
                                        // colours. The quote list then shows placeholders rather
                                        // than the prices stored in the cache.
                                        foreach (var keyValue in dataSS)
                                        {
                                            keyValue.Value.FormattedAskWithSpread = "---";
                                            keyValue.Value.FormattedBidWithSpread = "---";
                                            keyValue.Value.AskColor = Color.Gray;
                                            keyValue.Value.BidColor = Color.Gray;
                                            keyValue.Value.AskProMWBgColor = Color.Gray;
                                            keyValue.Value.AskProMWTextColor = Color.Gray;
                                            keyValue.Value.BidProMWTextColor = Color.Gray;
                                            keyValue.Value.BidProMWBgColor = Color.Gray;
                                            MWSymbol symD;
                                            // Only ids not already in SymbolsBuffer are added.
                                            // Entries already held keep their current object, and
                                            // Add cannot throw on a duplicate key. For example, if
                                            // the buffer holds 7 and the cache holds 7 and 9, only
                                            // 9 is added.
                                            if (VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(keyValue.Key, out symD) == false)
                                            {
                                                VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Add(keyValue.Key, keyValue.Value);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // don't want to set and save if it's deserialized
                                    }
                                }

                                // The shared QuoteViewModel is replaced before TView is built, so
                                // a view that reads it while being constructed sees the new
                                // instance.
                                VertexAppManager.Instance.QuoteViewModel = new QuoteViewModel();
                                // The new() constraint on TView allows this parameterless
                                // construction. The fill-and-expand options make it take all the
                                // space of the lazy view.
                                var view = new TView();
                                view.HorizontalOptions = LayoutOptions.FillAndExpand;
                                view.VerticalOptions = LayoutOptions.FillAndExpand;
                                // Setting Content and then calling SetIsLoaded(true) marks the
                                // lazy view loaded through its base class.
                                Content = view;
                                SetIsLoaded(true);
                            }
                            catch (Exception ex)
                            {
                                // The fallback reads the same setting and seeds the buffer with
                                // the same placeholders. It creates no view model or content, so
                                // the view stays unloaded unless the landing step builds it.
                                var symbolsDBDummy = VertexAppManager.Instance.DBConn.GetSetting("SymbolsList");

                                UserDialogs.Instance.HideLoading();

                                if (symbolsDBDummy != null)
                                {
                                    try
                                    {
                                        // Any error here is swallowed, leaving the buffer with
                                        // whatever entries were added before the failure.
                                        var dataSS = JsonConvert.DeserializeObject<ObservableDictionary<long, MWSymbol>>(symbolsDBDummy.Value);

                                        foreach (var keyValue in dataSS)
                                        {
                                            keyValue.Value.FormattedAskWithSpread = "---";
                                            keyValue.Value.FormattedBidWithSpread = "---";
                                            keyValue.Value.AskColor = Color.Gray;
                                            keyValue.Value.BidColor = Color.Gray;
                                            keyValue.Value.AskProMWBgColor = Color.Gray;
                                            keyValue.Value.AskProMWTextColor = Color.Gray;
                                            keyValue.Value.BidProMWTextColor = Color.Gray;
                                            keyValue.Value.BidProMWBgColor = Color.Gray;
                                            MWSymbol symD;
                                            if (VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(keyValue.Key, out symD) == false)
                                            {
                                                VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Add(keyValue.Key, keyValue.Value);
                                            }
                                        }
                                    }
                                    catch (Exception ex1)
                                    {
                                    }
                                }
                            }
                            // The flyout header's logo and company name update after the try,
                            // whether it succeeded or fell into the catch.
                            VertexAppManager.Instance.FlyoutPage1Flyout.CompanyLogo.Source = VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SelectedServer.CompanyLogo;
                            VertexAppManager.Instance.FlyoutPage1Flyout.CompanyName.Text = VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SelectedServer.CompanyName;
                        }
                        else
                        {
                            // Failed authentication shows a localized toast and journals the
                            // username and account id. It clears the shared QuoteViewModel and
                            // queues a return to the login page.
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("CantAuthenticate"), true, false);
                            App.SaveInJournal($"Can't Authenticate your Identification for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            VertexAppManager.Instance.QuoteViewModel = null;
                            // BeginInvokeOnMainThread only queues the page swap, so this method
                            // keeps running until its return before the login page replaces the
                            // main page.
                            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                            {
                                Application.Current.MainPage = new NavigationPage(new GarmeNix.Views.LoginPage());
                            });
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("CantAuthenticate"), true, false);
                            App.SaveInJournal($"Can't Authenticate your Identification for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            VertexAppManager.Instance.QuoteViewModel = null;
                            // Returning here leaves Content unset and skips the landing step at
                            // the end.
                            return;
                        }
                    }
                    else
                    {
                        #region Upgrade

                        var URI = "";

                        // This is the same upgrade check as the authenticated path, used when the
                        // biometric gate is on but no biometric is available.
                        if (VertexAppManager.Instance.SelectedServer.CurrentBuild > int.Parse(VersionTracking.CurrentBuild))
                        {
                            var response = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
                            {
                                Title = "New Update",
                                Message = VertexAppManager.Instance.SelectedServer.WhatsNew.Replace("#*#", System.Environment.NewLine),
                                OkText = "Update",
                                CancelText = VertexAppManager.Instance.SelectedServer.ForceUpgrade ? null : "Later",
                            });

                            if (response == true)
                            {
                                switch (Device.RuntimePlatform)
                                {
                                    case Device.iOS:
                                        URI = "https://apps.apple.com/us/app/sample-mobile-app/id1000000000";
                                        break;
                                    case Device.Android:
                                        URI = "https://play.google.com/store/apps/details?id=com.example.mobileapp&hl=en&gl=US";
                                        break;
                                    default:
                                        break;
                                }

                                await Browser.OpenAsync(URI, new BrowserLaunchOptions
                                {
                                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                                    TitleMode = BrowserTitleMode.Show,
                                    PreferredToolbarColor = System.Drawing.Color.AliceBlue,
                                    PreferredControlColor = System.Drawing.Color.Violet
                                });

                                Application.Current.MainPage = new NavigationPage(new GarmeNix.Views.LoginPage());
                                VertexAppManager.Instance.KillInstance();
                                return;
                            }
                            else if (VertexAppManager.Instance.SelectedServer.ForceUpgrade == true)
                            {
                                Application.Current.MainPage = new NavigationPage(new GarmeNix.Views.LoginPage());
                                VertexAppManager.Instance.KillInstance();
                                return;
                            }
                        }

                        // The session is created with the same arguments as the authenticated
                        // path.
                        VertexAppManager.Instance.ClientService = new ClientSession(VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SelectedServer.ip,
                                      Int32.Parse(VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SelectedServer.port),
                                      VertexAppManager.Instance.CurrentUserData.Username,
                                      VertexAppManager.Instance.CurrentUserData.Password,
                                      VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SelectedServer.WLID,
                                      VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.LoginViewModel, App.ReadPreferences("FCMToken"), true);

                        #endregion

                        // Unlike the authenticated path, this catch does nothing. A failure leaves
                        // the buffer possibly partly seeded, with no view or loaded flag set.
                        try
                        {
                            var symbolsDB = VertexAppManager.Instance.DBConn.GetSetting("SymbolsList");

                            UserDialogs.Instance.HideLoading();

                            if (symbolsDB != null)
                            {
                                try
                                {
                                    // The cache is deserialized and seeded exactly as in the
                                    // authenticated path.
                                    var dataSS = JsonConvert.DeserializeObject<ObservableDictionary<long, MWSymbol>>(symbolsDB.Value);

                                    foreach (var keyValue in dataSS)
                                    {
                                        keyValue.Value.FormattedAskWithSpread = "---";
                                        keyValue.Value.FormattedBidWithSpread = "---";
                                        keyValue.Value.AskColor = Color.Gray;
                                        keyValue.Value.BidColor = Color.Gray;
                                        keyValue.Value.AskProMWBgColor = Color.Gray;
                                        keyValue.Value.BidProMWBgColor = Color.Gray;
                                        keyValue.Value.AskProMWTextColor = Color.Gray;
                                        keyValue.Value.BidProMWTextColor = Color.Gray;
                                        MWSymbol symD;
                                        if (VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(keyValue.Key, out symD) == false)
                                        {
                                            VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Add(keyValue.Key, keyValue.Value);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // don't want to set and save if it's deserialized
                                }
                            }

                            // On success the view model and TView are created as before, and the
                            // view is marked loaded.
                            VertexAppManager.Instance.QuoteViewModel = new QuoteViewModel();
                            var view = new TView();
                            view.HorizontalOptions = LayoutOptions.FillAndExpand;
                            view.VerticalOptions = LayoutOptions.FillAndExpand;
                            Content = view;
                            SetIsLoaded(true);
                        }
                        catch (Exception ex)
                        {
                        }
                        // These header updates run after the try whether or not it succeeded.
                        VertexAppManager.Instance.FlyoutPage1Flyout.CompanyLogo.Source = VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SelectedServer.CompanyLogo;
                        VertexAppManager.Instance.FlyoutPage1Flyout.CompanyName.Text = VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SelectedServer.CompanyName;
                    }
                }
                else
                {
                    #region Upgrade

                    // The biometric gate is off here: the upgrade dialog, session creation and
                    // view building run with no authentication.
                    var URI = "";

                    if (VertexAppManager.Instance.SelectedServer.CurrentBuild < 0)
                    {
                        var response = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
                        {
                            Title = "New Update",
                            Message = VertexAppManager.Instance.SelectedServer.WhatsNew.Replace("#*#", System.Environment.NewLine),
                            OkText = "Update",
                            CancelText = VertexAppManager.Instance.SelectedServer.ForceUpgrade ? null : "Later",
                        });

                        if (response == true)
                        {
                            switch (Device.RuntimePlatform)
                            {
                                case Device.iOS:
                                    URI = "https://apps.apple.com/us/app/sample-mobile-app/id1000000000";
                                    break;
                                case Device.Android:
                                    URI = "https://play.google.com/store/apps/details?id=com.example.mobileapp&hl=en&gl=US";
                                    break;
                                default:
                                    break;
                            }

                            await Browser.OpenAsync(URI, new BrowserLaunchOptions
                            {
                                LaunchMode = BrowserLaunchMode.SystemPreferred,
                                TitleMode = BrowserTitleMode.Show,
                                PreferredToolbarColor = System.Drawing.Color.AliceBlue,
                                PreferredControlColor = System.Drawing.Color.Violet
                            });

                            Application.Current.MainPage = new NavigationPage(new GarmeNix.Views.LoginPage());
                            VertexAppManager.Instance.KillInstance();
                            return;
                        }
                        else if (VertexAppManager.Instance.SelectedServer.ForceUpgrade == true)
                        {
                            Application.Current.MainPage = new NavigationPage(new GarmeNix.Views.LoginPage());
                            VertexAppManager.Instance.KillInstance();
                            return;
                        }
                    }

                    // Same session arguments as the other two paths. This branch is the path taken
                    // when the IsFingerprintEnabled preference is not "true".
                    VertexAppManager.Instance.ClientService = new ClientSession(VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SelectedServer.ip,
                                  Int32.Parse(VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SelectedServer.port),
                                  VertexAppManager.Instance.CurrentUserData.Username,
                                  VertexAppManager.Instance.CurrentUserData.Password,
                                  VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SelectedServer.WLID,
                                  VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.LoginViewModel, App.ReadPreferences("FCMToken"), true);

                    #endregion

                    // No try surrounds this part, so an exception from the settings read or from
                    // building the view leaves LoadViewAsync. Only JSON handling is guarded, by
                    // the inner catch.
                    var symbolsDB = VertexAppManager.Instance.DBConn.GetSetting("SymbolsList");

                    UserDialogs.Instance.HideLoading();

                    if (symbolsDB != null)
                    {
                        try
                        {
                            // A parse failure skips seeding entirely but still lets the view be
                            // created below.
                            var dataSS = JsonConvert.DeserializeObject<ObservableDictionary<long, MWSymbol>>(symbolsDB.Value);

                            foreach (var keyValue in dataSS)
                            {
                                // The same placeholders and gray colours are applied, so cached
                                // prices are not shown.
                                keyValue.Value.FormattedAskWithSpread = "---";
                                keyValue.Value.FormattedBidWithSpread = "---";
                                keyValue.Value.AskColor = Color.Gray;
                                keyValue.Value.BidColor = Color.Gray;
                                keyValue.Value.AskProMWBgColor = Color.Gray;
                                keyValue.Value.BidProMWBgColor = Color.Gray;
                                keyValue.Value.AskProMWTextColor = Color.Gray;
                                keyValue.Value.BidProMWTextColor = Color.Gray;
                                MWSymbol symD;
                                // The same add-if-absent rule applies, so entries already in the
                                // buffer win over cached ones.
                                if (VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(keyValue.Key, out symD) == false)
                                {
                                    VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Add(keyValue.Key, keyValue.Value);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // don't want to set and save if it's deserialized
                        }
                    }
                    
                    // The shared view model is created first so the new TView can find it.
                    VertexAppManager.Instance.QuoteViewModel = new QuoteViewModel();
                    var view = new TView();
                    view.HorizontalOptions = LayoutOptions.FillAndExpand;
                    view.VerticalOptions = LayoutOptions.FillAndExpand;
                    Content = view;
                    SetIsLoaded(true);

                    // The header comes from the flyout view model's selected server, as in the
                    // other creation paths.
                    VertexAppManager.Instance.FlyoutPage1Flyout.CompanyLogo.Source = VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SelectedServer.CompanyLogo;
                    VertexAppManager.Instance.FlyoutPage1Flyout.CompanyName.Text = VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SelectedServer.CompanyName;
                }
            }
            else
            {
                // A session already exists here. The first-run flag decides whether to offer
                // biometric sign-in. With any value other than "true", nothing is built in this
                // block and only the landing step can set content.
                if (string.Equals(App.ReadPreferences("IsAppFirstTimeEnabledFingerprint"), "true", StringComparison.CurrentCultureIgnoreCase))
                {
                    // If biometrics are unavailable, the flag is left as is, so the offer can come
                    // up again on a later load.
                    var isFingerAvailable = await CrossFingerprint.Current.IsAvailableAsync(false);
                    if (isFingerAvailable == true)
                    {
                        // The flag is cleared before the dialog opens. The offer is not repeated
                        // on later loads, even if the user dismisses it, unless the preference is
                        // set back to "true".
                        App.SavePreferences("IsAppFirstTimeEnabledFingerprint", "false");

                        // True means the user pressed "Enable"; "Not now" returns false.
                        var result = await UserDialogs.Instance.ConfirmAsync("Use your biometric to sign in, you can always set it up later in settings", "Enable biometric authentication?", "Enable", "Not now");

                        if (result == true)
                        {
                            var isAuth = await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration(
                                LocalizationResourceManager.Current.GetValue("Biometric"), LocalizationResourceManager.Current.GetValue("UseBiometric")));
                            
                            // A successful check builds the view and stores IsFingerprintEnabled
                            // as "true". A later load that starts with no session then takes the
                            // biometric-gated branch.
                            if (isAuth.Authenticated == true)
                            {
                                VertexAppManager.Instance.QuoteViewModel = new QuoteViewModel();
                                var view = new TView();
                                view.HorizontalOptions = LayoutOptions.FillAndExpand;
                                view.VerticalOptions = LayoutOptions.FillAndExpand;
                                Content = view;
                                SetIsLoaded(true);

                                App.SavePreferences("IsFingerprintEnabled", "true");
                            }
                            else
                            {
                                // Failure stores "false" so later loads skip the gate. It then
                                // queues the login page on the main thread, with a toast and a
                                // journal entry.
                                App.SavePreferences("IsFingerprintEnabled", "false");
                                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    Application.Current.MainPage = new NavigationPage(new GarmeNix.Views.LoginPage());
                                    App.SaveInJournal($"Can't Authenticate your Identification for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("CantAuthenticate"), true, false);
                                    App.SavePreferences("IsFingerprintEnabled", "false");
                                });
                                App.ToastMSG(LocalizationResourceManager.Current.GetValue("CantAuthenticate"), true, false);
                                App.SaveInJournal($"Can't Authenticate your Identification for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                                // Returning skips the landing step, so no content is built after a
                                // failed enablement.
                                return;
                            }
                        }
                        else
                        {
                            // Declining still shows the quote view without any authentication and
                            // records biometric sign-in as off.
                            VertexAppManager.Instance.QuoteViewModel = new QuoteViewModel();
                            var view = new TView();
                            view.HorizontalOptions = LayoutOptions.FillAndExpand;
                            view.VerticalOptions = LayoutOptions.FillAndExpand;
                            Content = view;
                            SetIsLoaded(true);
                            App.SavePreferences("IsFingerprintEnabled", "false");
                        }
                    }
                }
            }


            #region LandingPageLoading

            // This step runs after every branch that did not return, including those that just
            // built content. When the session's LoginViewModel has a selected server and
            // LoginClicked is true, it builds a fresh QuoteViewModel and TView, replacing any
            // content set above. For example, on a first load with no session, the view is built
            // once in the branch and again here.
            if (VertexAppManager.Instance.ClientService != null)
            {
                if (VertexAppManager.Instance.ClientService.LoginViewModel.SelectedServer != null)
                {
                    if (VertexAppManager.Instance.LoginViewModel.LoginClicked == true)
                    {
                        VertexAppManager.Instance.QuoteViewModel = new QuoteViewModel();
                        var view = new TView();
                        view.HorizontalOptions = LayoutOptions.FillAndExpand;
                        view.VerticalOptions = LayoutOptions.FillAndExpand;
                        Content = view;
                        SetIsLoaded(true);

                        // This header update reads the selected server through the session's
                        // LoginViewModel rather than the flyout view model used in the branches
                        // above.
                        VertexAppManager.Instance.FlyoutPage1Flyout.CompanyLogo.Source = VertexAppManager.Instance.ClientService.LoginViewModel.SelectedServer.CompanyLogo;
                        VertexAppManager.Instance.FlyoutPage1Flyout.CompanyName.Text = VertexAppManager.Instance.ClientService.LoginViewModel.SelectedServer.CompanyName;
                    }
                }
            }
            #endregion
        }
    }
}
