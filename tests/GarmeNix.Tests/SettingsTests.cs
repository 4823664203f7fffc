/*
 * Checks the settings the app keeps through the settings page and the flyout menu: the theme with
 * its resource dictionary, the language with its texts and flow direction, the password change as
 * the server's user record sees it, the preferences and the code that reads them, the biometric
 * switch, the about page's links and the help, privacy and terms pages. Stored choices outlive a
 * test, so each test that changes one restores it in a finally block or by setting it back. The
 * private helpers open pages through menu entries and find controls by their command, their type
 * or their position in the tree. The statically imported Ui helpers supply Text, All and Texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using GarmeNix.ViewsModels;
using PhoneHost;
using Syncfusion.SfNumericUpDown.XForms;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xunit;
using static GarmeNix.Tests.Ui;

namespace GarmeNix.Tests
{
    /// <summary>
    /// Theme, language, password, preferences and the static pages.
    /// </summary>
    [Collection("App")]
    public class SettingsTests
    {
        /// <summary>
        /// The fixture handed in by xUnit for the App collection; it logs in and waits on
        /// conditions.
        /// </summary>
        private readonly AppFixture app;

        public SettingsTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void DarkThemeSwapsTheThemeDictionaryAndIsKept()
        {
            app.LogIn();
            // The stored theme choice is read first so the finally block can restore exactly it.
            var before = Phone.InvokeOnMainThread(() => App.ReadPreferences("AppThemeMode"));
            var settings = OpenSettings();
            // The theme entry is the settings button whose Command is the view model's
            // DarkModeCommand.
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(settings, b => b.Command == ((SettingViewModel)settings.BindingContext).DarkModeCommand)));
            app.WaitFor(() => Phone.VisiblePage is DarkModePage, "the theme page");
            var page = Phone.InvokeOnMainThread(() => (DarkModePage)Phone.VisiblePage);
            try
            {
                TapCommand(page, page.ViewModel.DarkModeCommand);
                // Both must change: UserAppTheme is set to dark and a DarkTheme dictionary is
                // merged into the application's resources.
                app.WaitFor(() => Application.Current.UserAppTheme == OSAppTheme.Dark && Application.Current.Resources.MergedDictionaries.Any(d => d is GarmeNix.style.DarkTheme), "the dark dictionary");
                Assert.Equal("DarkAppTheme", Phone.InvokeOnMainThread(() => App.ReadPreferences("AppThemeMode")));
                Assert.True(Phone.InvokeOnMainThread(() => page.ViewModel.UseDarkMode && !page.ViewModel.UseLightMode));
            }
            finally
            {
                // Maps the stored value back to its command: "DarkAppTheme" to dark,
                // "LightAppTheme" to light, any other value to the device's theme.
                TapCommand(page, before == "DarkAppTheme" ? page.ViewModel.DarkModeCommand : before == "LightAppTheme" ? page.ViewModel.LightModeCommand : page.ViewModel.DeviceThemeSettingModeCommand);
                app.WaitFor(() => App.ReadPreferences("AppThemeMode") == before, "the theme put back");
            }
            // Whatever was restored, the merged dictionary must then be the one matching the
            // device's requested theme: DarkTheme when it is dark, LightTheme otherwise.
            app.WaitFor(() => Application.Current.Resources.MergedDictionaries.Any(d => d.GetType() == (Application.Current.RequestedTheme == OSAppTheme.Dark ? typeof(GarmeNix.style.DarkTheme) : typeof(GarmeNix.style.LightTheme))), "the theme's dictionary back");
        }

        [Fact]
        public void ArabicTextsComeFromTheirResourcesAndFlowRightToLeft()
        {
            app.LogIn();
            var settings = OpenSettings();
            try
            {
                // ChooseLanguage queues the action sheet's answer before tapping, so the sheet is
                // answered as soon as it opens.
                ChooseLanguage(settings, "Arabic(العربية)");
                // The culture must become "ar" and the "FlowDirction" resource, spelled as the app
                // spells it, right to left.
                app.WaitFor(() => LocalizationResourceManager.Current.CurrentCulture.Name == "ar" && Equals(Application.Current.Resources["FlowDirction"], FlowDirection.RightToLeft), "Arabic, right to left");
                Assert.Equal("AR", Phone.InvokeOnMainThread(() => App.ReadPreferences("SelectedLanguage")));
                Assert.Equal(FlowDirection.RightToLeft, Phone.InvokeOnMainThread(() => settings.FlowDirection));
                // The first tab's title must equal the Arabic resource string and differ from the
                // invariant one, which proves the text actually changed.
                var quotes = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.MainPage.Children[0].Title);
                Assert.Equal(GarmeNix.MyResources.AppResources.ResourceManager.GetString("Quotes", new System.Globalization.CultureInfo("ar")), quotes);
                Assert.NotEqual(GarmeNix.MyResources.AppResources.ResourceManager.GetString("Quotes", System.Globalization.CultureInfo.InvariantCulture), quotes);
            }
            finally
            {
                // English is chosen again in the finally block, so a failure above does not leave
                // later tests in right-to-left mode.
                ChooseLanguage(settings, "English");
                app.WaitFor(() => LocalizationResourceManager.Current.CurrentCulture.Name == "en" && Equals(Application.Current.Resources["FlowDirction"], FlowDirection.LeftToRight), "English again");
            }
            Assert.Equal("EN", Phone.InvokeOnMainThread(() => App.ReadPreferences("SelectedLanguage")));
        }

        [Fact]
        public void UrduFlowsRightToLeftWithTheEnglishTexts()
        {
            app.LogIn();
            var settings = OpenSettings();
            try
            {
                ChooseLanguage(settings, "Urdu(اردو)");
                app.WaitFor(() => LocalizationResourceManager.Current.CurrentCulture.Name == "ur" && Equals(Application.Current.Resources["FlowDirction"], FlowDirection.RightToLeft), "Urdu, right to left");
                // For Urdu the title equals the invariant resource string: the flow turns right to
                // left while the texts stay those of the default resources.
                Assert.Equal(GarmeNix.MyResources.AppResources.ResourceManager.GetString("Quotes", System.Globalization.CultureInfo.InvariantCulture),
                    Phone.InvokeOnMainThread(() => VertexAppManager.Instance.MainPage.Children[0].Title));
            }
            finally
            {
                ChooseLanguage(settings, "English");
                app.WaitFor(() => LocalizationResourceManager.Current.CurrentCulture.Name == "en" && Equals(Application.Current.Resources["FlowDirction"], FlowDirection.LeftToRight), "English again");
            }
        }

        [Fact]
        public void ChoosingTheLanguageKeepsEachMenuEntryThatTheBrokerGives()
        {
            // A broker that opens live accounts, with no payment and no demo, gives mail, news,
            // alerts and the live account; one that opens no accounts keeps its alerts.
            var forex = new[] { "MenuQuotes", "MenuAccountsTree", "MenuNetTrade", "MenuChart", "StatementReport", "MenuAnalytics", "MenuJournal",
                "MenuMails", "MenuNews", "MenuAlerts", "MenuOpenLiveAccount", "MenuSettings", "MenuAbout" };
            app.LogIn("demo", "demo", "GarmeNix Forex");
            // Each key goes through Text, so the comparison holds whatever the texts are, but
            // order and count must match.
            Assert.Equal(forex.Select(Text), MenuNames());
            // The trade tab loads a second after the login; the user logs out only after that.
            app.WaitFor(() => VertexAppManager.Instance.TradeViewModel != null, "the trade tab");

            // The second broker's menu is the same list without the live-account entry, in the
            // same order.
            var gold = forex.Where(key => key != "MenuOpenLiveAccount").Select(Text).ToList();
            app.LogIn("demo", "demo", "GarmeNix Gold");
            Assert.Equal(gold, MenuNames());
            // The current list instance is kept; the wait below requires a different instance with
            // the same names, proving the menu was rebuilt rather than left alone.
            var items = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.MenuItems);
            ChooseLanguage(OpenSettings(), "English");
            app.WaitFor(() => VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.MenuItems != items && MenuNames().SequenceEqual(gold), "the same entries after English is chosen");
            // Alerts must still open from the rebuilt menu.
            OpenMenu("MenuAlerts");
            app.WaitFor(() => Phone.VisiblePage is AlertsPage, "the alerts page");
        }

        [Fact]
        public void NewPasswordIsKeptByTheBrokerAndNeededAtTheNextLogin()
        {
            app.LogIn();
            // The server's user record is the one whose password the change must reach, and the
            // finally block resets it.
            var user = app.Server.State.Data.Users.Single(u => u.Username == "DEMO");
            try
            {
                // Messages are checked with printed.Has inside this block; the block ends before
                // logging out.
                using (var printed = new Printed())
                {
                    var page = OpenChangePassword();
                    Assert.Equal("Confirm", Phone.InvokeOnMainThread(() => ConfirmButton(page).Text));
                    TypePasswords(page, "demo", "demo-2", "demo-2");
                    // The confirm button enables once the three entries hold a valid change.
                    Assert.True(Phone.InvokeOnMainThread(() => ConfirmButton(page).IsEnabled));
                    Phone.InvokeOnMainThread(() => Ui.Tap(ConfirmButton(page)));
                    // The wait needs both the success message and the change-password page gone.
                    app.WaitFor(() => printed.Has(Text("PwdChangedSuccess")) && !(Phone.VisiblePage is ChangePWpage), "the password changed");
                }
                Assert.Equal("demo-2", user.Password);
                // The "Yes" answer is queued before the logout command asks its question.
                Phone.QueueAnswer(Text("Yes"));
                Phone.InvokeOnMainThread(() => VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.LogoutCommand.Execute(null));
                // Logging in with the new password must reach the menu with symbols loaded and the
                // quote view model built.
                app.TypeLogin("demo", "demo-2");
                app.WaitFor(() => AppFixture.InMenu && VertexAppManager.Instance.DataBuffer.SymbolsBuffer?.Count > 0 && VertexAppManager.Instance.QuoteViewModel != null, "the menu with the new password");
            }
            finally
            {
                // Put back on the server whether or not the test passed, so later logins with the
                // old password work.
                user.Password = "demo";
                // The app keeps the password it logged in with: log out, so the next login types the old one.
                if (Phone.InvokeOnMainThread(() => AppFixture.InMenu))
                {
                    Phone.QueueAnswer(Text("Yes"));
                    Phone.InvokeOnMainThread(() => VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.LogoutCommand.Execute(null));
                    app.WaitFor(() => Phone.VisiblePage is GarmeNix.Views.LoginPage, "the login page");
                }
            }
        }

        [Fact]
        public void WrongOldPasswordIsRefusedByTheBroker()
        {
            app.LogIn();
            var user = app.Server.State.Data.Users.Single(u => u.Username == "DEMO");
            var page = OpenChangePassword();
            using (var printed = new Printed())
            {
                TypePasswords(page, "not-demo", "demo-3", "demo-3");
                // The button enables even with a wrong old password; the refusal comes from the
                // broker, as the message and the unchanged server record show.
                Assert.True(Phone.InvokeOnMainThread(() => ConfirmButton(page).IsEnabled));
                Phone.InvokeOnMainThread(() => Ui.Tap(ConfirmButton(page)));
                app.WaitFor(() => printed.Has(Text("InvalidOldPwd")), "the wrong old password toast");
            }
            Assert.Equal("demo", user.Password);
            // A refused change leaves the user on the change-password page.
            Assert.IsType<ChangePWpage>(Phone.VisiblePage);
        }

        [Fact]
        public void MismatchedConfirmationKeepsTheConfirmButtonOff()
        {
            app.LogIn();
            var page = OpenChangePassword();
            TypePasswords(page, "demo", "demo-4", "demo-5");
            Assert.False(Phone.InvokeOnMainThread(() => ConfirmButton(page).IsEnabled));
            // Errors from every input layout are joined with "|", so this passes only when the
            // mismatch error is the single one.
            Assert.Equal(Text("PWNotMatch"), Phone.InvokeOnMainThread(() => string.Join("|", All<Syncfusion.XForms.TextInputLayout.SfTextInputLayout>(page).Where(l => l.HasError).Select(l => l.ErrorText))));
            TypePasswords(page, "demo", "demo", "demo");
            // A new password equal to the old one also keeps the button off, with its own single
            // error.
            Assert.False(Phone.InvokeOnMainThread(() => ConfirmButton(page).IsEnabled));
            Assert.Equal(Text("NewPWSameOld"), Phone.InvokeOnMainThread(() => string.Join("|", All<Syncfusion.XForms.TextInputLayout.SfTextInputLayout>(page).Where(l => l.HasError).Select(l => l.ErrorText))));
        }

        [Fact]
        public void PreferencesAreSavedAndReadBackByTheCodeThatUsesThem()
        {
            app.LogIn();
            // The four current values are read first so the finally block can set them back.
            var keep = Phone.InvokeOnMainThread(() => DeviceKeepsScreenOn());
            var grouping = Phone.InvokeOnMainThread(() => App.IsGroupingListEnabled);
            var chart = Phone.InvokeOnMainThread(() => App.IsChartTradingEnabled);
            var amount = Phone.InvokeOnMainThread(() => App.ReadPreferences("OneClickTradingAmount"));
            try
            {
                // Sets the opposite of each switch and an amount of 2.5.
                SetPreferences(!keep, !grouping, !chart, "2.5");
                // The switch is stored as a lower-case "true" or "false"; ToLower on
                // bool.ToString() gives the same form.
                Assert.Equal((!keep).ToString().ToLower(), Phone.InvokeOnMainThread(() => App.ReadPreferences("IsAlwaysOnDisplayEnabled")));
                // The device's keep-screen-on flag must follow the switch, not just the stored
                // preference.
                Assert.Equal(!keep, Phone.InvokeOnMainThread(() => DeviceKeepsScreenOn()));
                Assert.Equal("2.5", Phone.InvokeOnMainThread(() => App.ReadPreferences("OneClickTradingAmount")));
                // The quote view model must pick up the amount too, as the same "2.5" string.
                Assert.Equal("2.5", Phone.InvokeOnMainThread(() => VertexAppManager.Instance.QuoteViewModel.OneClickTradingAmount));
                Assert.Equal(!grouping, Phone.InvokeOnMainThread(() => App.IsGroupingListEnabled));
                Assert.Equal(!grouping, Phone.InvokeOnMainThread(() => VertexAppManager.Instance.QuoteViewModel.IsGroupingListEnabled));
                Assert.Equal(!chart, Phone.InvokeOnMainThread(() => App.IsChartTradingEnabled));

                // The settings page reads them back when it opens again.
                var settings = OpenSettings();
                var model = (SettingViewModel)settings.BindingContext;
                // The reopened page's view model must show all four values, in the switch order
                // used by SetPreferences.
                Assert.Equal(new object[] { !keep, !grouping, !chart, "2.5" }, Phone.InvokeOnMainThread(() => new object[] { model.IsAlwaysOnDisplayEnabled, model.IsGroupingListEnabled, model.isChartTradingEnabled, model.Amount }));
                // PopAsync(false) leaves without animation, and Wait blocks until the page is
                // gone.
                Phone.InvokeAsync(() => VertexAppManager.Instance.Navigation.PopAsync(false)).Wait();
            }
            finally
            {
                SetPreferences(keep, grouping, chart, amount);
            }
        }

        [Fact]
        public void BiometricLoginIsRefusedWithoutAFingerprintSensor()
        {
            app.LogIn();
            var settings = OpenSettings();
            // Switch 0 is the biometric one; with no fingerprint sensor the app turns it back off.
            Phone.InvokeOnMainThread(() => Switches(settings)[0].IsToggled = true);
            app.WaitFor(() => !Switches(settings)[0].IsToggled, "the biometric switch back off");
            // The stored preference is lower-cased before comparing, so any casing of "false"
            // passes.
            Assert.Equal("false", Phone.InvokeOnMainThread(() => App.ReadPreferences("IsFingerprintEnabled")).ToLower());
            Assert.False(Phone.InvokeOnMainThread(() => ((SettingViewModel)settings.BindingContext).IsFingerprintEnabled));
        }

        [Fact]
        public void AboutShowsTheBrokersContactsAndOpensEachLink()
        {
            app.LogIn();
            OpenMenu("MenuAbout");
            app.WaitFor(() => Phone.VisiblePage is AboutPage, "the about page");
            var page = Phone.InvokeOnMainThread(() => (AboutPage)Phone.VisiblePage);
            // Texts collects the page's texts once, on the main thread, for the contact checks
            // below.
            var texts = Phone.InvokeOnMainThread(() => Texts(page));
            Assert.Contains("https://www.example.com", texts);
            Assert.Contains("support@example.com", texts);
            Assert.Contains("+1 555 0100", texts);
            // The version line is Text("Version"), a space, and the app version and build joined
            // with a dot.
            Assert.Contains(Text("Version") + " " + Phone.AppVersion + "." + Phone.AppBuild, texts);
            // A broker without that social link leaves its button hidden.
            Assert.False(Phone.InvokeOnMainThread(() => page.FindByName<ImageButton>("TW").IsVisible));
            using (var printed = new Printed())
            {
                // Taps every span that has a tap recognizer, then the FB button, in one
                // main-thread call.
                Phone.InvokeOnMainThread(() =>
                {
                    foreach (var label in All<Label>(page).Where(l => l.FormattedText != null))
                    {
                        foreach (var span in label.FormattedText.Spans.Where(s => s.GestureRecognizers.Count > 0))
                        {
                            span.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(label);
                        }
                    }
                    ((IButtonController)page.FindByName<ImageButton>("FB")).SendClicked();
                });
                // Each link must be opened; the mail contact is expected with a mailto: prefix and
                // the phone number as shown.
                app.WaitFor(() => printed.Has("https://www.example.com") && printed.Has("mailto:support@example.com") && printed.Has("+1 555 0100")
                    && printed.Has("https://facebook.example/garmenix"), "each link opened");
            }
            // Logging in under another broker must hide all four social buttons on its about page.
            app.LogIn(broker: "GarmeNix Bullion");
            OpenMenu("MenuAbout");
            app.WaitFor(() => Phone.VisiblePage is AboutPage, "the about page of a broker without social links");
            Assert.DoesNotContain(true, Phone.InvokeOnMainThread(() => new[] { "FB", "YT", "TW", "LI" }.Select(n => ((AboutPage)Phone.VisiblePage).FindByName<ImageButton>(n).IsVisible).ToList()));
        }

        [Fact]
        public void HelpPrivacyAndTermsOpenTheirPages()
        {
            app.LogIn();
            var settings = OpenSettings();
            var model = (SettingViewModel)settings.BindingContext;
            // Each entry pairs a settings command with the page it must open and the exact URL
            // that page's WebView loads.
            var pages = new (ICommand Command, Type Page, string Url)[]
            {
                (model.HelpCommand, typeof(HelpPage), "https://help.example/knowledgebase/lite-zenvovan-mobile-trader-help-index/"),
                (model.PolicyCommand, typeof(PrivacyPage), "https://privacy.example/en/privacy-and-data-protection-policy-for-mobile/"),
                (model.TermsEulaCommand, typeof(VertexTermsPage), "https://vendor.example/en/eula-for-mobile/"),
            };
            foreach (var (command, type, url) in pages)
            {
                Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(settings, b => b.Command == command)));
                // The type must match exactly, so a subclass of the expected page would fail.
                app.WaitFor(() => Phone.VisiblePage?.GetType() == type, type.Name);
                Assert.Equal(url, Phone.InvokeOnMainThread(() => ((UrlWebViewSource)Ui.Find<WebView>(Phone.VisiblePage).Source).Url));
                Phone.InvokeAsync(() => VertexAppManager.Instance.Navigation.PopAsync(false)).Wait();
                // The same settings page instance must be back on top before the next entry is
                // tried.
                app.WaitFor(() => Phone.VisiblePage == settings, "the settings page again");
            }
        }

        /// <summary>
        /// Opens the settings page, sets the keep-screen-on, grouping and chart trading switches and the
        /// one-click amount on it, and leaves it.
        /// </summary>
        private void SetPreferences(bool keep, bool grouping, bool chart, string amount)
        {
            var settings = OpenSettings();
            Phone.InvokeOnMainThread(() =>
            {
                var switches = Switches(settings);
                // Indexes follow the switch order given on Switches: 1 keep screen on, 3 grouping,
                // 4 chart trading; the one-click switch at 2 is left alone.
                switches[1].IsToggled = keep;
                switches[3].IsToggled = grouping;
                switches[4].IsToggled = chart;
                // Parsed with the invariant culture, so "2.5" is 2.5 whatever the phone's culture.
                Ui.Find<SfNumericUpDown>(settings).Value = double.Parse(amount, System.Globalization.CultureInfo.InvariantCulture);
            });
            // The values are applied when the page is left, and the wait confirms the menu is
            // back.
            Phone.InvokeAsync(() => VertexAppManager.Instance.Navigation.PopAsync(false)).Wait();
            app.WaitFor(() => AppFixture.InMenu, "the menu again");
        }

        /// <summary>
        /// Reads the device's keep-screen-on flag through Xamarin.Essentials.
        /// </summary>
        private static bool DeviceKeepsScreenOn() => Xamarin.Essentials.DeviceDisplay.KeepScreenOn;

        /// <summary>
        /// The settings page's switches: biometric, keep screen on, one-click, grouping, chart trading.
        /// </summary>
        private static List<Switch> Switches(Page settings) => Phone.InvokeOnMainThread(() => All<Switch>(settings));

        /// <summary>
        /// The menu entries' display names, in order.
        /// </summary>
        private static List<string> MenuNames() => Phone.InvokeOnMainThread(() => VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.MenuItems.Select(x => x.Name).ToList());

        private ContentPage OpenSettings()
        {
            OpenMenu("MenuSettings");
            app.WaitFor(() => Phone.VisiblePage is SettingPage, "the settings page");
            // Returned as a ContentPage so callers can read its BindingContext and search its
            // controls.
            return Phone.InvokeOnMainThread(() => (ContentPage)Phone.VisiblePage);
        }

        private ChangePWpage OpenChangePassword()
        {
            var settings = OpenSettings();
            // The change-password entry is the button whose Command is the view model's
            // ChangePasswordCommand.
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(settings, b => b.Command == ((SettingViewModel)settings.BindingContext).ChangePasswordCommand)));
            app.WaitFor(() => Phone.VisiblePage is ChangePWpage, "the change password page");
            return Phone.InvokeOnMainThread(() => (ChangePWpage)Phone.VisiblePage);
        }

        /// <summary>
        /// Types the old, the new and the confirmed password into the page's three entries.
        /// </summary>
        private static void TypePasswords(ChangePWpage page, string old, string password, string confirmed)
        {
            Phone.InvokeOnMainThread(() =>
            {
                // The password entries in tree order: old, new, then confirmation; the page needs
                // at least three.
                var entries = All<Entry>(page).Where(e => e.IsPassword).ToList();
                entries[0].Text = old;
                entries[1].Text = password;
                entries[2].Text = confirmed;
            });
        }

        /// <summary>
        /// The first Button found on the page.
        /// </summary>
        private static Button ConfirmButton(ChangePWpage page) => Ui.Find<Button>(page);

        /// <summary>
        /// Taps the language label and answers the action sheet with this choice.
        /// </summary>
        private static void ChooseLanguage(Page settings, string choice)
        {
            // The answer must be queued before the tap, because the tap opens the sheet that takes
            // it.
            Phone.QueueAnswer(choice);
            // The language label is the first label with any gesture recognizer.
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Label>(settings, l => l.GestureRecognizers.Count > 0)));
        }

        /// <summary>
        /// Taps the view whose tap gesture runs this command.
        /// </summary>
        private static void TapCommand(Page page, ICommand command)
        {
            // The view is the one whose tap recognizer carries this command, the same command the
            // view model exposes.
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<View>(page, v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.Command == command))));
        }
    }
}
