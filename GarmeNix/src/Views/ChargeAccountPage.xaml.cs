/*
 * Code-behind for a page that charges one account. The constructor titles the page with the
 * account id, pushes the account and its email into the view model taken from BindingContext, and
 * gives that model a reference back to this page. Submit starts disabled, and both change handlers
 * re-enable it only while the view model reports neither an amount error nor an email error.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChargeAccountPage : ContentPage
    {
        public ChargeAccountPage(Responses.Account account)
        {
            InitializeComponent();
            Title = string.Format("Charge Account {0}", account.AccountId);
            this.btnsubmit.IsEnabled = false;
            ChargeAccountViewModel.Mail = account.Email;
            ChargeAccountViewModel.account = account;
            ChargeAccountViewModel.chargeaccountpage = this;
        }
        /// <summary>
        /// The as cast yields null when BindingContext is not this view model type.
        /// </summary>
        public ViewsModels.ChargeAccountViewModel ChargeAccountViewModel => BindingContext as ViewsModels.ChargeAccountViewModel;

        private void mail_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.btnsubmit.IsEnabled = !ChargeAccountViewModel.HasAmountError && !ChargeAccountViewModel.HasEmailError;
        }

        private void numericTextBox_ValueChanged(object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            // Uses the same rule as the email handler.
            btnsubmit.IsEnabled = !ChargeAccountViewModel.HasAmountError && !ChargeAccountViewModel.HasEmailError;
        }
    }
}
