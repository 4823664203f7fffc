/*
 * Drives the app's flyout menu. The constructor registers this instance with the VertexAppManager
 * singleton. The selection handler then matches the chosen item's name against localized menu
 * strings. Quote, chart and net-trade entries switch tabs on the shared MainPage, first restoring
 * it as Detail if a pushed page was chosen last. Other entries push a page onto the shared
 * Navigation stack. The mainselectd flag carries this state between selections, and each change of
 * the flyout's presented state collapses the quote page's expander.
 */
using System;
using Xamarin.Forms;
using GarmeNix.Views;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix
{
    public partial class FlyoutPage1 : FlyoutPage
    {
        /// <summary>
        /// Some page fields are created once and reused on later selections (charge account,
        /// analytics, mail, news, alerts, journal). Others are replaced by a new instance on every
        /// selection (tree, live and demo account, settings).
        /// </summary>
        private AboutPage aboutpage;
        private TreePage treePage;
        private ChargeAccountPage chargeAccountPage;
        private VertexAnalytics vertexAnalytics;
        private CreateAccountPage createAccountPage;
        private RequestCreateAccountPage requestCreateAccountPage;
        private AlertsPage alertsPage;
        private CreateDemoPage createDemoPage;
        private SettingPage settingPage;
        private JournalPage JournalPage;
        private NewsPage NewsPage;
        private MailPage MailPage;

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        /// <summary>
        /// Starts true and is set false by each branch that pushes a page. The next tab branch then
        /// reassigns Detail before it switches tabs.
        /// </summary>
        private bool mainselectd = true;

        public FlyoutPage1()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the XAML-built members already exist once other
            // code reaches the flyout through the singleton.
            VertexAppManager.Instance.FlyoutPage1 = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        internal void ListView_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            // Only the first added item is read. If it is not a FlyoutPage1FlyoutMenuItem, the
            // cast yields null and the handler returns without closing the flyout.
            var item = e.AddedItems[0] as FlyoutPage1FlyoutMenuItem;

            if (item == null)
                return;


            // Each name is compared with the resource value for the current culture, so menu items
            // must carry the same localized strings. A name matching no branch skips straight to
            // closing the flyout.
            if (item.Name.Equals(LocalizationResourceManager.Current.GetValue("MenuQuotes")))
            {
                if (!mainselectd)
                {
                    // Detail is only reassigned when a pushed page was selected last. Repeated tab
                    // selections just change CurrentPage.
                    Detail = VertexAppManager.Instance.MainPage;
                }

                // The tab is chosen by child index: 0 here, 4 for net trade and 1 for chart. These
                // indices depend on the order in which MainPage adds its children.
                VertexAppManager.Instance.MainPage.CurrentPage = VertexAppManager.Instance.MainPage.Children[0];


                mainselectd = true;
            }
            else if (item.Name.Equals(LocalizationResourceManager.Current.GetValue("MenuAccountsTree")))
            {
                treePage = new TreePage();

                VertexAppManager.Instance.Navigation.PushAsync(treePage, true);

                mainselectd = false;
            }
            else if (item.Name.Equals(LocalizationResourceManager.Current.GetValue("MenuNetTrade")))
            {
                if (!mainselectd)
                {
                    Detail = VertexAppManager.Instance.MainPage;
                }

                VertexAppManager.Instance.MainPage.CurrentPage = VertexAppManager.Instance.MainPage.Children[4];

                mainselectd = true;
            }
            else if (item.Name.Equals(LocalizationResourceManager.Current.GetValue("MenuChart")))
            {
                if (!mainselectd)
                {
                    Detail = VertexAppManager.Instance.MainPage;
                }

                VertexAppManager.Instance.MainPage.CurrentPage = VertexAppManager.Instance.MainPage.Children[1];

                mainselectd = true;
            }
            else if (item.Name.Equals(LocalizationResourceManager.Current.GetValue("MenuDeposit")))
            {
                if (chargeAccountPage == null)
                {
                    // The account is captured when the page is first created. Later selections
                    // reuse this instance, so they do not pass a changed CurrentAccount.
                    chargeAccountPage = new ChargeAccountPage(VertexAppManager.Instance.DataBuffer.CurrentAccount);
                }

                VertexAppManager.Instance.Navigation.PushAsync(chargeAccountPage, true);

                mainselectd = false;
            }
            else if (item.Name.Equals(LocalizationResourceManager.Current.GetValue("MenuAnalytics")))
            {
                if (vertexAnalytics == null)
                {
                    vertexAnalytics = new VertexAnalytics();
                }

                VertexAppManager.Instance.Navigation.PushAsync(vertexAnalytics, true);

                mainselectd = false;
            }
            else if (item.Name.Equals(LocalizationResourceManager.Current.GetValue("MenuMails")))
            {
                if (MailPage == null)
                {
                    MailPage = new MailPage();
                }

                VertexAppManager.Instance.Navigation.PushAsync(MailPage, true);

                mainselectd = false;
            }
            else if (item.Name.Equals(LocalizationResourceManager.Current.GetValue("MenuOpenLiveAccount")))
            {
                // A non-empty URL on the selected server opens CreateAccountPage with that URL. A
                // null or empty one falls back to RequestCreateAccountPage instead.
                if (!string.IsNullOrEmpty(VertexAppManager.Instance.SelectedServer.CreateRealAccountURL))
                {
                    createAccountPage = new CreateAccountPage(VertexAppManager.Instance.SelectedServer.CreateRealAccountURL);
                    VertexAppManager.Instance.Navigation.PushAsync(createAccountPage, true);
                    mainselectd = false;
                }
                else
                {
                    requestCreateAccountPage = new RequestCreateAccountPage();
                    VertexAppManager.Instance.Navigation.PushAsync(requestCreateAccountPage, true);
                    mainselectd = false;
                }


            }
            else if (item.Name.Equals(LocalizationResourceManager.Current.GetValue("MenuNews")))
            {
                if (NewsPage == null)
                {
                    NewsPage = new NewsPage();
                }

                VertexAppManager.Instance.Navigation.PushAsync(NewsPage, true);

                mainselectd = false;
            }
            else if (item.Name.Equals(LocalizationResourceManager.Current.GetValue("MenuAlerts")))
            {
                if (alertsPage == null)
                {
                    alertsPage = new AlertsPage();
                }

                VertexAppManager.Instance.Navigation.PushAsync(alertsPage, true);

                mainselectd = false;
            }
            else if (item.Name.Equals(LocalizationResourceManager.Current.GetValue("MenuOpenDemoAccount")))
            {

                // A fresh demo page is built for the currently selected server on every selection,
                // with false as the second argument.
                createDemoPage = new CreateDemoPage(VertexAppManager.Instance.SelectedServer, false);
                VertexAppManager.Instance.Navigation.PushAsync(createDemoPage, true);

                mainselectd = false;
            }
            else if (item.Name.Equals(LocalizationResourceManager.Current.GetValue("MenuSettings")))
            {
                settingPage = new SettingPage();
                // This push uses the overload without the animation flag, unlike the other
                // branches.
                VertexAppManager.Instance.Navigation.PushAsync(settingPage);

                mainselectd = false;
            }

            else if (item.Name.Equals(LocalizationResourceManager.Current.GetValue("MenuAbout")))
            {
                // A new AboutPage is pushed whenever the aboutpage field is null. The flag is
                // cleared either way.
                if (aboutpage == null)
                {
                    VertexAppManager.Instance.Navigation.PushAsync(new AboutPage(), true);
                }

                mainselectd = false;
            }
            else if (item.Name.Equals(LocalizationResourceManager.Current.GetValue("StatementReport")))
            {
                // Each selection pushes a new StatementPage instance; no field keeps it.
                VertexAppManager.Instance.Navigation.PushAsync(new StatementPage(), true);

                mainselectd = false;
            }
            else if (item.Name.Equals(LocalizationResourceManager.Current.GetValue("MenuJournal")))
            {
                if (JournalPage == null)
                {
                    // Qualified with the Views namespace because the field shares the type's name.
                    JournalPage = new Views.JournalPage();

                }

                VertexAppManager.Instance.Navigation.PushAsync(JournalPage, true);

                mainselectd = false;
            }



            // Reached for matched and unmatched names alike. Hiding the flyout can raise
            // IsPresentedChanged, which collapses the quote page's expander.
            IsPresented = false;
        }

        private void FlyoutPage_IsPresentedChanged(object sender, EventArgs e)
        {
            // The expander is collapsed only when both the quote page and its information box
            // exist. Otherwise the event does nothing.
            if (VertexAppManager.Instance.QuotePage != null && VertexAppManager.Instance.QuotePage.informationBox != null)
            {
                VertexAppManager.Instance.QuotePage.informationBox.MainExpander.IsExpanded = false;
            }
        }
    }
}
