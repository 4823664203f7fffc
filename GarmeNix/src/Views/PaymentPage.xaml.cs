/*
 * Loads an order's payment link in an embedded web view and titles the page with the account being
 * charged.
 */
using GarmeNix.Responses;

using Xamarin.Forms;
using Xamarin.CommunityToolkit.Extensions;

namespace GarmeNix.Views
{
    public partial class PaymentPage : ContentPage
    {
        public PaymentPage(OrderResponse order, Account account)
        {
            InitializeComponent();

            // The link's Href is implicitly converted into the web view's URL source.
            webview.Source = order.Links.Payment.Href;

            Title = string.Format("Charge Account {0}", account.AccountId);
        }
	}
}
