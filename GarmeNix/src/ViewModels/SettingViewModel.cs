/*
 * Backs the settings screen. The constructor loads each toggle from stored preferences, sets the
 * right-to-left flag from the saved language, and wires commands to handlers that mostly push
 * pages on the main thread. Picking a language from the action sheet saves it, reloads language
 * resources and rebuilds the flyout menu. The one-click amount and the minimum lot size are filled
 * only when the app manager already holds a quote view model.
 */
using System;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using GarmeNix.Models;
using GarmeNix.Responses;
using GarmeNix.Views;
using GarmeNix.ViewModels;

namespace GarmeNix.ViewModels
{
    [Preserve(AllMembers = true)]
    public class SettingViewModel : BaseViewModel
    {
        long _Digits;
        bool _IsFilter;
        decimal _MinimumAmount;
        bool _isRTLLangauageSelected;
        
        bool _isAlwaysOnDisplayEnabled;
        bool _isFingerprintEnabled;
        bool _isGroupingListEnabled;
        bool _isChartTradingEnabled;
        bool _isOneClickTradingEnabled;
        string _amount;


        /// <summary>
        /// Each read builds a new Command, so two reads give distinct instances. Executing it
        /// toggles IsFilter.
        /// </summary>
        public ICommand FilterCommand
        {
            get
            {
                return new Command(FilterAsync);
            }
        }


        public SettingViewModel()
        {

            // Any stored value other than "true", ignoring case, leaves a toggle off.
            IsFingerprintEnabled = string.Equals(App.ReadPreferences("IsFingerprintEnabled"), "true", StringComparison.OrdinalIgnoreCase);
            // Going through the property setter also applies the keep-screen-on setting as soon as
            // the view model is built.
            IsAlwaysOnDisplayEnabled = string.Equals(App.ReadPreferences("IsAlwaysOnDisplayEnabled"), "true", StringComparison.OrdinalIgnoreCase);
            IsGroupingListEnabled = string.Equals(App.ReadPreferences("IsGroupingListEnabled"), "true", StringComparison.OrdinalIgnoreCase);
            isChartTradingEnabled = string.Equals(App.ReadPreferences("IsChartTradingEnabled"), "true", StringComparison.OrdinalIgnoreCase);

            IsOneClickTradingEnabled = string.Equals(App.ReadPreferences("IsOneClickTradingEnabled"), "true", StringComparison.OrdinalIgnoreCase);

            // Only EN and HI count as left-to-right; any other saved value, AR and UR included,
            // sets the right-to-left flag.
            if (string.Equals(App.ReadPreferences("SelectedLanguage"), "EN", StringComparison.OrdinalIgnoreCase) || string.Equals(App.ReadPreferences("SelectedLanguage"), "HI", StringComparison.OrdinalIgnoreCase))
            {
                IsRTLLangauageSelected = false;
            }
            else
            {
                IsRTLLangauageSelected = true;
            }

            if (VertexAppManager.Instance.QuoteViewModel != null)
            {
                // The chained assignment sets Amount first, then copies the same string into the
                // quote view model's one-click amount.
                VertexAppManager.Instance.QuoteViewModel.OneClickTradingAmount = Amount = App.ReadPreferences("OneClickTradingAmount");
            }


            ChangeLangCommand = new Command(ChangeLangClickedAsync);
            DarkModeCommand = new Command(DarkModeClicked);
            EditProfileCommand = new Command(EditProfileClicked);
            ChangePasswordCommand = new Command(ChangePasswordClicked);
            TermsEulaCommand = new Command(VertexTermsClicked);
            LinkAccountCommand = new Command(LinkAccountClicked);
            HelpCommand = new Command(HelpClicked);
            TermsCommand = new Command(TermsServiceClicked);
            PolicyCommand = new Command(PrivacyPolicyClicked);
            FAQCommand = new Command(FAQClicked);
            LogoutCommand = new Command(LogoutClicked);
            HowToUseCommand = new Command(HowTouse);

            if (VertexAppManager.Instance.QuoteViewModel != null)
            {
                // The smallest lot step is one unit in the last allowed decimal place. With
                // ValidLotsLocation 2 this gives 1 / 10^2 = 0.01, and with 0 it gives 1.
                MinimumAmount = (decimal)(1d / Math.Pow(10, (double)VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation));
            }

        }

        /// <summary>
        /// Reads the lot decimal count from the globals buffer on every get and raises no change
        /// notification.
        /// </summary>
        public long Digits
        {
            get
            {
                return VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation;
            }
        }

        public bool IsFilter
        {
            get
            {
                return this._IsFilter;
            }
            set
            {
                base.SetProperty(ref _IsFilter, value);
            }
        }

        public decimal MinimumAmount
        {
            get
            {
                return this._MinimumAmount;
            }
            set
            {
                base.SetProperty(ref _MinimumAmount, value);
            }
        }

        /// <summary>
        /// Flipping a bool always gives a different value, so each call raises PropertyChanged.
        /// </summary>
        public async void FilterAsync()
        {
            IsFilter = !IsFilter;
        }

        public bool IsRTLLangauageSelected
        {
            get
            {
                return this._isRTLLangauageSelected;
            }

            set
            {
                base.SetProperty(ref _isRTLLangauageSelected, value);
            }
        }

        public bool IsAlwaysOnDisplayEnabled
        {
            get
            {
                return this._isAlwaysOnDisplayEnabled;
            }

            set
            {
                // KeepScreenOn is written on every set, even when SetProperty finds the value
                // unchanged and raises nothing.
                SetProperty(ref _isAlwaysOnDisplayEnabled, value);

                DeviceDisplay.KeepScreenOn = value;
            }
        }

        public bool IsFingerprintEnabled
        {
            get
            {
                return this._isFingerprintEnabled;
            }

            set
            {
                base.SetProperty(ref _isFingerprintEnabled, value);
            }
        }

        public bool IsGroupingListEnabled
        {
            get
            {
                return this._isGroupingListEnabled;
            }

            set
            {
                SetProperty(ref _isGroupingListEnabled, value);
            }
        }

        public bool isChartTradingEnabled
        {
            get
            {
                return this._isChartTradingEnabled;
            }

            set
            {
                SetProperty(ref _isChartTradingEnabled, value);
            }
        }

        public bool IsOneClickTradingEnabled
        {
            get
            {
                return _isOneClickTradingEnabled;
            }
            // Unlike the other toggles, this raises PropertyChanged on every set, even when the
            // value is the same.
            set
            {
                _isOneClickTradingEnabled = value;
                OnPropertyChanged("IsOneClickTradingEnabled");
            }
        }

        /// <summary>
        /// Holds the one-click trading amount as the raw preference string. It is loaded only when
        /// a quote view model exists and otherwise stays null.
        /// </summary>
        public string Amount
        {
            get
            {
                return this._amount;
            }

            set
            {
                SetProperty(ref _amount, value);
            }
        }

        public Command ChangeLangCommand { get; set; }
        public Command DarkModeCommand { get; private set; }
        public Command OneClickTradingCommand { get; private set; }
        public Command EditProfileCommand { get; set; }
        public Command TermsEulaCommand { get; set; }
        public Command ChangePasswordCommand { get; set; }
        public Command LinkAccountCommand { get; set; }
        public Command HelpCommand { get; set; }
        public Command TermsCommand { get; set; }
        public Command PolicyCommand { get; set; }
        public Command FAQCommand { get; set; }
        public Command LogoutCommand { get; set; }
        public Command HowToUseCommand { get; set; }
        private void DarkModeClicked(object obj)
        {
            // The push is queued on the main thread and not awaited, so the handler returns before
            // the page appears. The other page handlers below follow the same pattern.
            MainThread.BeginInvokeOnMainThread(() => { VertexAppManager.Instance.Navigation.PushAsync(new DarkModePage()); });
        }

        private async void ChangeLangClickedAsync(object obj)
        {
            // IsFilter is set before the sheet opens and stays true whether or not a language is
            // picked.
            IsFilter = true;
            string result = await VertexAppManager.Instance.RootPage.DisplayActionSheet(null, LocalizationResourceManager.Current.GetValue("Cancel"), null, "English", "Arabic(العربية)", "Urdu(اردو)", "Hindi");

            // Cancel or dismissing the sheet matches no case, so the language and RTL flag stay as
            // they were. Each choice maps to a two-letter code, and Arabic and Urdu mark
            // right-to-left.
            switch (result)
            {
                case "English":
                    translateTo("EN");
                    IsRTLLangauageSelected = false;
                    break;
                case "Arabic(العربية)":
                    translateTo("AR");
                    IsRTLLangauageSelected = true;
                    break;
                case "Urdu(اردو)":
                    translateTo("UR");
                    IsRTLLangauageSelected = true;
                    break;
                case "Hindi":
                    IsRTLLangauageSelected = false;
                    translateTo("HI");
                    break;
            }

        }

        public void translateTo(string langCode)
        {
            // The choice is saved first so the stored preference matches the language FillLanguage
            // loads.
            App.SavePreferences("SelectedLanguage", langCode);

            Languages.FillLanguage(langCode, true, false);
            // A new flyout is built so its texts are created in the new language. Its logo,
            // company name and username are then refilled from the selected server and current
            // account, which must already be set.
            VertexAppManager.Instance.FlyoutPage1.Flyout = new FlyoutPage1Flyout();
            VertexAppManager.Instance.FlyoutPage1Flyout.CompanyLogo.Source = VertexAppManager.Instance.SelectedServer.CompanyLogo;
            VertexAppManager.Instance.FlyoutPage1Flyout.CompanyName.Text = VertexAppManager.Instance.SelectedServer.CompanyName;
            VertexAppManager.Instance.FlyoutPage1Flyout.SetUsername(VertexAppManager.Instance.DataBuffer.CurrentAccount);
        }



        void EditProfileClicked(object obj)
        {
        }

        void ChangePasswordClicked(object obj)
        {
            MainThread.BeginInvokeOnMainThread(() => { VertexAppManager.Instance.Navigation.PushAsync(new ChangePWpage()); });
        }

        void LinkAccountClicked(object obj)
        {
        }

        void TermsServiceClicked(object obj)
        {
            MainThread.BeginInvokeOnMainThread(() => { VertexAppManager.Instance.Navigation.PushAsync(new AboutPage()); });
        }

        void PrivacyPolicyClicked(object obj)
        {
            MainThread.BeginInvokeOnMainThread(() => { VertexAppManager.Instance.Navigation.PushAsync(new PrivacyPage()); });
        }

        void VertexTermsClicked(object obj)
        {
            MainThread.BeginInvokeOnMainThread(() => { VertexAppManager.Instance.Navigation.PushAsync(new VertexTermsPage()); });
        }


        void FAQClicked(object obj)
        {
        }
        void HelpClicked(object obj)
        {
            MainThread.BeginInvokeOnMainThread(() => { VertexAppManager.Instance.Navigation.PushAsync(new HelpPage()); });
        }

        void LogoutClicked(object obj)
        {
        }

        void HowTouse()
        {
        }
        public override void OnCallBack()
        {
        }
    }
}
