using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GarmeNix.Views;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace GarmeNix
{
    /// <summary>
    /// Binding context of the side menu (FlyoutPage1Flyout): the menu entries, the unread-mail
    /// badge and the header's manage-users and logout commands.
    /// </summary>
    public class FlyoutPage1FlyoutViewModel : ViewModels.BaseViewModel
    {
        /// <summary>
        /// The resource key of each menu entry's text, by the entry's Index.
        /// </summary>
        private static readonly Dictionary<int, string> MenuKeys = new Dictionary<int, string>
        {
            { 1, "MenuQuotes" }, { 2, "MenuAccountsTree" }, { 3, "MenuNetTrade" }, { 4, "MenuChart" },
            { 5, "MenuAnalytics" }, { 6, "MenuJournal" }, { 7, "MenuDeposit" }, { 8, "MenuMails" },
            { 9, "MenuNews" }, { 10, "MenuAlerts" }, { 11, "MenuOpenDemoAccount" }, { 12, "MenuOpenLiveAccount" },
            { 13, "MenuSettings" }, { 14, "MenuAbout" }, { 15, "StatementReport" }
        };

        private ObservableCollection<FlyoutPage1FlyoutMenuItem> menuItems = new ObservableCollection<FlyoutPage1FlyoutMenuItem>();
        private string mailBadge = "";

        /// <summary>
        /// The menu entries; the symbols handler replaces them with the set the broker allows.
        /// </summary>
        public ObservableCollection<FlyoutPage1FlyoutMenuItem> MenuItems
        {
            get { return menuItems; }
            set { SetProperty(ref menuItems, value); }
        }

        /// <summary>
        /// The unread-mail count shown on the Mails entry; empty when there is none.
        /// </summary>
        public string MailBadge
        {
            get { return mailBadge; }
            set { SetProperty(ref mailBadge, value); }
        }

        /// <summary>
        /// The broker of the current session.
        /// </summary>
        public Responses.Server SelectedServer => VertexAppManager.Instance.SelectedServer;

        /// <summary>
        /// The login view model of the current session; when the start logs a saved user straight in
        /// (no login page made one), one for that user on the selected broker.
        /// </summary>
        public ViewModels.LoginViewModel LoginViewModel => VertexAppManager.Instance.LoginViewModel
            ?? (VertexAppManager.Instance.LoginViewModel = new ViewModels.LoginViewModel { SelectedServer = SelectedServer, UserInfo = VertexAppManager.Instance.CurrentUserData });

        /// <summary>
        /// Opens the menu entry whose Index is the parameter, as a pick in the flyout's list would.
        /// </summary>
        public ICommand NavigateCommand { get; }

        public ICommand ManageUserCommand { get; }

        public ICommand LogoutCommand { get; }

        public FlyoutPage1FlyoutViewModel()
        {
            NavigateCommand = new Command<int>(index =>
            {
                var item = MenuItems.FirstOrDefault(x => x.Index == index);
                if (item != null)
                {
                    VertexAppManager.Instance.FlyoutPage1.ListView_SelectionChanged(this, new ItemSelectionChangedEventArgs { AddedItems = new List<object> { item } });
                }
            });
            ManageUserCommand = new Command(() =>
            {
                VertexAppManager.Instance.FlyoutPage1.IsPresented = false;
                VertexAppManager.Instance.Navigation.PushAsync(new UsersPage(), true);
            });
            LogoutCommand = new Command(() => App.NavigateToHomePage(true));
        }

        /// <summary>
        /// Rebuilds the entries with their texts in the current language, keeping their order,
        /// images and badges.
        /// </summary>
        public void SetFlyoutItems()
        {
            MenuItems = new ObservableCollection<FlyoutPage1FlyoutMenuItem>(MenuItems.Select(x => new FlyoutPage1FlyoutMenuItem
            {
                Name = MenuKeys.ContainsKey(x.Index) ? LocalizationResourceManager.Current.GetValue(MenuKeys[x.Index]) : x.Name,
                Index = x.Index,
                Image = x.Image,
                Badge = x.Badge
            }));
        }

        public override void OnCallBack()
        {
        }
    }
}
