/*
 * Shows a fixed disclaimer in a popup and reports whether the user accepted or rejected it. The
 * choice is passed to isRefresh subscribers as the event's sender, true for accept and false for
 * reject, and the popup then removes itself from the popup navigation stack.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views.NewNews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DesclaimerPopup : PopupPage
    {
        /// <summary>
        /// Subscribers must cast the sender argument to bool to read the choice, since it is not
        /// this page.
        /// </summary>
        public event EventHandler isRefresh;
        public DesclaimerPopup()
        {
            InitializeComponent();
            // Tapping outside the popup does not dismiss it, so the buttons close it and raise the
            // event.
            CloseWhenBackgroundIsClicked = false;
            lblDesclaimer.Text = "Contoso Trading isn't an investment advisor. It offers references and links to selected economic and market information sources, such as blogs, as an educational service to clients and prospects. It doesn't endorse the opinions or recommendations of these sources. Clients and prospects should carefully consider the opinions and analyses provided in the blogs or other sources within the context of their individual analysis and decision-making. They should also remember that these analyses reflect the author's opinions and not the recommendations of Contoso Trading or its employees. The blogs and other information sources should not be regarded as a track record. Past performance doesn't guarantee future results, so clients and prospects are strongly advised to thoroughly review all claims and representations made by advisors, bloggers, money managers, and system vendors before investing or opening an account with any Forex dealer. The news, opinions, research, data, and other information presented on this website are general market commentary and should not be considered as investment or trading advice. Contoso Trading explicitly disclaims any liability for any loss of principal or profits, directly or indirectly, resulting from the use of or reliance on such information. Like all advisory services, previous results can't guarantee future results.";
        }

        private void Btn_AcceptClicked(object sender, EventArgs e)
        {
            // The event fires before the popup is popped, and PopAsync is not awaited.
            isRefresh?.Invoke(true, EventArgs.Empty);
            PopupNavigation.Instance.PopAsync(true);

        }
        private void Btn_RejectClicked(object sender, EventArgs e)
        {
            // Reject follows the same order as accept, passing false instead.
            isRefresh?.Invoke(false, EventArgs.Empty);
            PopupNavigation.Instance.PopAsync(true);
        }

    }
}
