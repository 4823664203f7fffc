/*
 * Backs the server picker. The constructor sorts each server into recent brokers or plain results,
 * using recent-server records from the local database. ExecuteSearch stores the query and
 * reapplies FilterSearch on the page's data source. SelectServer saves the login user list,
 * records the chosen server on the app manager and the linked view models, then returns to the
 * previous page. SelectServerPage and LoginViewModel must be set before those methods run.
 */
using Acr.UserDialogs;
using MvvmHelpers;
using static GarmeNix.SqliteDB;
using GarmeNix.Responses;
using GarmeNix.Views;
using Xamarin.CommunityToolkit.Helpers;
using GarmeNix.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using static System.Net.Mime.MediaTypeNames;
using Server = GarmeNix.Responses.Server;

namespace GarmeNix.ViewModels
{
    public class SelectServerViewModel : BaseViewModel
    {
        #region Private Members 

        bool _isListEmpty;
        string searchText;

        #endregion
        #region Public Members

        public bool IsListEmpty
        {
            get { return _isListEmpty; }
            set { SetProperty(ref _isListEmpty, value); }
        }

        public SelectServerPage SelectServerPage { get; internal set; }

        public List<Server> Servers
        {
            get
            {
                return VertexAppManager.Instance.Servers.ServersList;
            }
        }
        #endregion


        public string Version
        {
            get
            {
                // On iOS the text carries only the build number; every other platform gets both
                // version and build, each with a localized label.
                switch (Device.RuntimePlatform)
                {
                    case "iOS":
                        return LocalizationResourceManager.Current.GetValue("Version") + " : " +  VersionTracking.CurrentBuild;

                    case "Android":
                        return LocalizationResourceManager.Current.GetValue("Version") + " : " + VersionTracking.CurrentVersion + " ," + LocalizationResourceManager.Current.GetValue("Build") + " : " + VersionTracking.CurrentBuild + ")";

                    default:
                        return LocalizationResourceManager.Current.GetValue("Version") + " : " + VersionTracking.CurrentVersion + " ," + LocalizationResourceManager.Current.GetValue("Build") + " : " + VersionTracking.CurrentBuild + ")";
                }
            }
        }

        public ICommand SearchCommand { get; }

        public SelectServerViewModel()
        {
            SearchCommand = new Command<string>((query) => {
                this.ExecuteSearch(query);
            });
            // A server whose company name contains the recorded ServerName, ignoring case, goes
            // under the localized RecentBrokers header, with Index taken from the record's ID.
            // With no record it goes under Results. A record that does not match leaves
            // HeaderTitle as it was.
            foreach (var item in Servers)
            {
                SqliteDB.Server item1 = VertexAppManager.Instance.DBConn.SelectRecentServers(item.CompanyName);
                if (item1 != null)
                {
                    if (item.CompanyName.ToLower().Contains(item1.ServerName.ToLower()))
                    {
                        item.HeaderTitle = LocalizationResourceManager.Current.GetValue("RecentBrokers");
                        item.Index = item1.ID;
                    }
                }
                else
                {
                    item.HeaderTitle = LocalizationResourceManager.Current.GetValue("Results");
                }
            }


        }

        public void ExecuteSearch(string query)
        {
            // FilterSearch reads searchText, so it must be stored before the filter is refreshed.
            searchText = query;
            SelectServerPage.DataSource.Filter = FilterSearch;
            SelectServerPage.DataSource.RefreshFilter();
            // The empty flag is raised only when a query of three or more characters finds
            // nothing. For example, "ab" with no matches keeps IsListEmpty false, because short
            // queries list recent brokers rather than search results.
            if (SelectServerPage.DataSource.DisplayItems.Count == 0)
            {
                if (searchText == null || searchText.Length < 3)
                    IsListEmpty = false;
                else
                    IsListEmpty = true;
            }
            else
                IsListEmpty = false;
        }
        private bool FilterSearch(object obj)
        {
            var item = obj as Server;
            // Null and one- or two-character queries show only servers whose header holds the
            // RecentBrokers text. Longer queries match on company name case-insensitively,
            // whatever the header.
            if (searchText == null)
            {
                if (item.HeaderTitle.Contains(LocalizationResourceManager.Current.GetValue("RecentBrokers")))
                    return true;
                else
                    return false;
            }
            else if (searchText.Length < 3)
            {
                if (item.HeaderTitle.Contains(LocalizationResourceManager.Current.GetValue("RecentBrokers")))
                    return true;
                else
                    return false;
            }
            else if (item.CompanyName.ToLower().Contains(searchText.ToLower()))
                return true;
            else
                return false;
        }


        internal async void SelectServer(string Server)
        {
            // Replaces every stored UserInfo row with LoginViewModel's full list and commits
            // before the server changes.
            VertexAppManager.Instance.DBConn.db.DeleteAll<UserInfo>();
            VertexAppManager.Instance.DBConn.db.InsertAll(LoginViewModel.AllUsersInfoList, typeof(UserInfo));
            VertexAppManager.Instance.DBConn.db.Commit();

            // This is an exact, case-sensitive company-name match, so an unknown name gives null.
            // Credentials are cleared so the login form starts blank.
            LoginViewModel.SelectedServer = Servers.FirstOrDefault(x => x.CompanyName == Server);
            LoginViewModel.UsernameString = "";
            LoginViewModel.PasswordString = "";

            // The app manager is updated first because the demo and add-client view models copy
            // their server from it. Either may be unset and is then skipped.
            VertexAppManager.Instance.SelectedServer = LoginViewModel.SelectedServer;

            if (CreateDemoViewModel != null)
                CreateDemoViewModel.SelectedServer = VertexAppManager.Instance.SelectedServer;

            if (AddClientViewModel != null)
                AddClientViewModel.SelectedServer = VertexAppManager.Instance.SelectedServer;

            await VertexAppManager.Instance.Navigation.PopAsync();

        }

        public LoginViewModel LoginViewModel { get; internal set; }
        public CreateDemoViewModel CreateDemoViewModel { get; internal set; }

        public AddUserViewModel AddClientViewModel { get; set; }

        public override void OnCallBack()
        {
        }

    }
}
