/*
 * Handles the answer to the one-click trading disclaimer. Okay turns one-click trading on and
 * Cancel turns it off. Each pops the page, saves the choice as a string preference and pushes the
 * flag into the settings and quote view models when they exist.
 */
using MvvmHelpers.Commands;
using System.Windows.Input;
using GarmeNix.ViewModels;

namespace GarmeNix.ViewsModels
{
    public class OneClickTradingDisclaimerViewModel : BaseViewModel
    {
        private bool _isTermAndConditionsAccepted;

        public bool IsTermAndConditionsAccepted { get => _isTermAndConditionsAccepted; set => SetProperty(ref _isTermAndConditionsAccepted, value); }

        public ICommand OkayCommand { get; }

        public ICommand CancelCommand { get; }

        public OneClickTradingDisclaimerViewModel()
        {
            OkayCommand = new Command(ExecuteOkayButton);
            CancelCommand = new Command(ExecuteCancelButton);
        }

        private void ExecuteCancelButton(object obj)
        {
            // PopAsync is not awaited, so the preference and flag updates below run while
            // navigation is still under way.
            VertexAppManager.Instance.Navigation.PopAsync();
            App.SavePreferences("IsOneClickTradingEnabled", "false");

            // Each view model may be absent, so each is checked for null on its own.
            if (VertexAppManager.Instance.SettingViewModel != null)
                VertexAppManager.Instance.SettingViewModel.IsOneClickTradingEnabled = false;

            if (VertexAppManager.Instance.QuoteViewModel != null)
                VertexAppManager.Instance.QuoteViewModel.IsOneClickTradingEnabled = false;
        }

        private void ExecuteOkayButton(object obj)
        {
            VertexAppManager.Instance.Navigation.PopAsync();

            if (VertexAppManager.Instance.SettingViewModel != null)
                VertexAppManager.Instance.SettingViewModel.IsOneClickTradingEnabled = true;

            if (VertexAppManager.Instance.QuoteViewModel != null)
                VertexAppManager.Instance.QuoteViewModel.IsOneClickTradingEnabled = true;

            App.SavePreferences("IsOneClickTradingEnabled", "true");
            // Only Okay writes "false" under this key; Cancel leaves it as it was.
            App.SavePreferences("FirstTimeOneClickTradingDisclaimer", "false");
            // The amount is only copied when QuoteViewModel exists, like the flags above.
            if (VertexAppManager.Instance.QuoteViewModel != null)
                VertexAppManager.Instance.QuoteViewModel.OneClickTradingAmount = App.ReadPreferences("OneClickTradingAmount");
        }

        #region CallBack handling
        public override void OnCallBack()
        {
        }
        #endregion
    }
}
