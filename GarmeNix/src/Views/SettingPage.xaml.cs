/*
 * Code-behind for the settings page. It publishes its bound SettingViewModel on VertexAppManager
 * so other screens can reach it. Control handlers write preferences through App.SavePreferences as
 * soon as a value changes. The language sheet sets the translation code and the right-to-left
 * flag. Turning biometrics off requires a successful authentication first. OnDisappearing copies
 * the one-click trading, grouping and chart trading choices into the App statics and the quote and
 * chart screens, rebuilding those views only when a value differs from the stored one.
 */
using Syncfusion.SfNavigationDrawer.XForms;
using System;
using System.ComponentModel;
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Syncfusion.XForms.EffectsView;
using GarmeNix.CustomControls;
using Syncfusion.SfNumericUpDown.XForms;

namespace GarmeNix.Views
{
    public partial class SettingPage : ContentPage
    {
        public SettingPage()
        {
            InitializeComponent();
            // SettingViewModel reads BindingContext and yields null when that is not a
            // SettingViewModel, so it is registered only after InitializeComponent has built the
            // page.
            VertexAppManager.Instance.SettingViewModel = SettingViewModel;
            CheckFingerprintSenserExist();
        }
        void BiometricToggle_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Uses an "as" cast, so callers get null rather than an exception when BindingContext
        /// holds another type.
        /// </summary>
        public SettingViewModel SettingViewModel { get { return this.BindingContext as SettingViewModel; } }

        async void ChangeLangClickedAsync()
        {
            // DisplayActionSheet returns the tapped button's text, the Cancel text, or null when
            // dismissed; only the four language labels match a case, so any other result leaves
            // the language unchanged.
            var result =
                  await DisplayActionSheet(LocalizationResourceManager.Current.GetValue("Language"), LocalizationResourceManager.Current.GetValue("Cancel"), null, null,"English", "Arabic(العربية)","Hindi","Urdu(اردو)");
            // Case labels must match the button strings passed above exactly, native script
            // included.
            switch (result)
            {
                case "English":
                    {
                        VertexAppManager.Instance.SettingViewModel.translateTo("EN");
                        VertexAppManager.Instance.SettingViewModel.IsRTLLangauageSelected = false;
                        break;
                    }
                // Arabic and Urdu set the right-to-left flag; English and Hindi clear it.
                case "Arabic(العربية)":
                    {
                        VertexAppManager.Instance.SettingViewModel.translateTo("AR");
                        VertexAppManager.Instance.SettingViewModel.IsRTLLangauageSelected = true;
                        break;
                    }
                 case "Urdu(اردو)":
                    {
                        VertexAppManager.Instance.SettingViewModel.translateTo("UR");
                        VertexAppManager.Instance.SettingViewModel.IsRTLLangauageSelected = true;
                        break;
                    }
                case "Hindi":
                    {
                        VertexAppManager.Instance.SettingViewModel.IsRTLLangauageSelected = false;
                        VertexAppManager.Instance.SettingViewModel.translateTo("HI");
                        break;
                    }
            }
        }

        /// <summary>
        /// Passes false for the library's allowAlternativeAuthentication argument; the returned
        /// availability is awaited but not stored.
        /// </summary>
        async void CheckFingerprintSenserExist()
        {
            await CrossFingerprint.Current.IsAvailableAsync(false);
        }

        private void UpdateMWView()
        {
            // Posts the update to the main thread, and QuoteViewModel is null-checked because the
            // quote screen may not exist yet.
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
            {
                // Reads App.IsOneClickTradingEnabled when the delegate runs, after OnDisappearing
                // has already assigned it.
                if (VertexAppManager.Instance.QuoteViewModel != null)
                    VertexAppManager.Instance.QuoteViewModel.IsOneClickTradingEnabled = App.IsOneClickTradingEnabled;
            });
        }

        void numericUpDown_ValueChanged(object sender, ValueEventArgs e)
        {
            // Saves the amount and pushes it to the quote screen on every change, so trades use
            // the new value without leaving this page.
            App.SavePreferences("OneClickTradingAmount", SettingViewModel.Amount);
            VertexAppManager.Instance.QuoteViewModel.OneClickTradingAmount = SettingViewModel.Amount;
        }

        void groupingListSwitch_StateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        void ChartTradingSwitch_StateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        void alwaysScreenOnSwitch_StateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // bool.ToString() gives "True" or "False"; lowering it stores "true" or "false".
            App.SavePreferences("IsAlwaysOnDisplayEnabled", SettingViewModel.IsAlwaysOnDisplayEnabled.ToString().ToLower());
        }

        protected override void OnDisappearing()
        {
            // Assigned before UpdateMWView so the posted delegate reads the new value.
            App.IsOneClickTradingEnabled = SettingViewModel.IsOneClickTradingEnabled;
            UpdateMWView();
            // Compared before App.IsGroupingListEnabled is overwritten; updating App first would
            // make the values always equal and the rebuild would never run.
            if (SettingViewModel.IsGroupingListEnabled != App.IsGroupingListEnabled)
            {
                VertexAppManager.Instance.QuoteViewModel.IsGroupingListEnabled = SettingViewModel.IsGroupingListEnabled;
                // BuildMW rebuilds the quote list using the grouping flag just set on
                // QuoteViewModel.
                VertexAppManager.Instance.QuotePage.BuildMW();
                App.IsGroupingListEnabled = SettingViewModel.IsGroupingListEnabled;
            }
            if(SettingViewModel.isChartTradingEnabled != App.IsChartTradingEnabled)
            {
                App.IsChartTradingEnabled = SettingViewModel.isChartTradingEnabled;
                // The chart page is only replaced if one was created; otherwise nothing is swapped
                // and tab 1 keeps its current child.
                if (VertexAppManager.Instance.WebChartPage != null)
                {
                    VertexAppManager.Instance.WebChartPage = null;
                    // Replaces the second tab with a freshly constructed WebChartPage built after
                    // the new chart trading flag is stored.
                    VertexAppManager.Instance.MainPage.Children[1] = new WebChartPage();
                }
            }
            base.OnDisappearing();
        }

        async void enabledFingerprintSwitch_StateChangedAsync(object sender, PropertyChangedEventArgs e)
        {
            // Case-insensitive, so both "true" and "True" count as enabled; a missing preference
            // falls to the else branch.
            if (string.Equals(App.ReadPreferences("IsFingerprintEnabled"), "true", StringComparison.OrdinalIgnoreCase))
            {
                // If no sensor is available, neither branch runs and the switch and preference
                // stay as they were.
                var isAvailable = await CrossFingerprint.Current.IsAvailableAsync(false);
                if (isAvailable)
                {
                    var request = new AuthenticationRequestConfiguration(LocalizationResourceManager.Current.GetValue("Biometric"), LocalizationResourceManager.Current.GetValue("UseBiometric"));
                    // Turning biometrics off from the enabled state needs a successful
                    // authentication, prompted with the localized Biometric and UseBiometric
                    // texts.
                    var result = await CrossFingerprint.Current.AuthenticateAsync(request);
                    if (result.Authenticated)
                    { 
                        SettingViewModel.IsFingerprintEnabled = false;
                        // false.ToString() stores "False", which the case-insensitive check above
                        // still reads as not "true".
                        App.SavePreferences("IsFingerprintEnabled", false.ToString());
                        App.SavePreferences("IsAppFirstTimeEnabledFingerprint", "false");
                    }
                    else
                    {
                        // A failed or cancelled authentication turns the switch back on so it
                        // matches the saved preference.
                        SettingViewModel.IsFingerprintEnabled = true;
                    }
                }
            }
            else
            {

                // When not enabled in preferences, the switch is forced on and "true" is saved.
                SettingViewModel.IsFingerprintEnabled = true;
                App.SavePreferences("IsFingerprintEnabled", SettingViewModel.IsFingerprintEnabled.ToString().ToLower());
            }
        }


        void BiometricToggle_PropertyChanged_1(object sender, PropertyChangedEventArgs e)
        {
            // PropertyChanged fires for every bindable property, so only IsToggled changes are
            // persisted.
            if (e.PropertyName == "IsToggled")
            {
                // Saves the view model value, so it relies on the binding having updated
                // IsFingerprintEnabled before this handler runs.
                App.SavePreferences("IsFingerprintEnabled", SettingViewModel.IsFingerprintEnabled.ToString().ToLower());

            }
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var result =
                  await DisplayActionSheet(LocalizationResourceManager.Current.GetValue("Language"), LocalizationResourceManager.Current.GetValue("Cancel"), null, null,
                                      "English","Arabic(العربية)","Hindi","Urdu(اردو)");
            // Same language labels and codes as ChangeLangClickedAsync; a dismissed sheet or
            // Cancel changes nothing.
            switch (result)
            {
                case "English":
                    {
                        VertexAppManager.Instance.SettingViewModel.translateTo("EN");
                        VertexAppManager.Instance.SettingViewModel.IsRTLLangauageSelected = false;
                        break;
                    }
                case "Arabic(العربية)":
                    {
                        VertexAppManager.Instance.SettingViewModel.translateTo("AR");
                        VertexAppManager.Instance.SettingViewModel.IsRTLLangauageSelected = true;
                        break;
                    }
                case "Urdu(اردو)":
                    {
                        VertexAppManager.Instance.SettingViewModel.translateTo("UR");
                        VertexAppManager.Instance.SettingViewModel.IsRTLLangauageSelected = true;
                        break;
                    }
                case "Hindi":
                    {
                        VertexAppManager.Instance.SettingViewModel.IsRTLLangauageSelected = false;
                        VertexAppManager.Instance.SettingViewModel.translateTo("HI");
                        break;
                    }
            }
        }
        void navigationDrawer_Closing(object sender, Syncfusion.SfNavigationDrawer.XForms.CancelEventArgs e)
        {
        }
    }
}
